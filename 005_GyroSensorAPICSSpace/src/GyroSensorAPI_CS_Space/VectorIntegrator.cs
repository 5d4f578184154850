using System;

namespace GyroSensorAPI_CS_Space
{
    //! Linear vector integrator.
    /*! Integrates a vector from its derivative, interpolating the derivative
     * linearly between the previous and the current step.
     */
    internal class VectorIntegrator
    {
        #region Variables

        //! Boolean variable that determines if a previous step has been stored.
        public bool m_hasPreviousStep;
        //! Previous frame time
        public double m_prevTime;
        //! Current time frame
        public double m_currTime;
        //! Previous derivative vector.
        public Vect3 m_prevDeriv;
        //! Current derivative vector.
        public Vect3 m_currentDeriv;
        //! Previous vector
        public Vect3 m_prevVect;
        //! Calculated vector.
        public Vect3 m_calculatedVect;

        /// <summary>
        /// Fallback step length, used only until a previous step exists.
        /// </summary>
        protected double m_deltaT;

        #endregion

        //! Initialites a new instance of the VectorIntegrator class.
        /*! Creates and initializes the vectors and times.
         * 
         * @param   deltaT  Initializes the class's elapsed time.
         * 
         */
        public VectorIntegrator(double deltaT)
        {
            m_prevVect = new Vect3();
            m_calculatedVect = new Vect3();
            m_prevDeriv = new Vect3();
            m_currentDeriv = new Vect3();
            m_prevVect.MakeZero();
            m_calculatedVect.MakeZero();
            m_prevDeriv.MakeZero();
            m_currentDeriv.MakeZero();

            // The value -1 marks the time as unset. It is replaced by the first IntegrationStep.
            m_currTime = -1.0;
            m_prevTime = -1.0;

            m_hasPreviousStep = false;

            m_deltaT = deltaT;
        }

        //! VectorIntegrator destructor
        ~VectorIntegrator()
        {
        }

        //! Resets the integration frame steps.
        public void ResetIntegration()
        {
            // Clears only the stored vector and derivative. m_hasPreviousStep and m_prevTime are
            // kept, so the next step still uses the real elapsed time.
            m_prevVect.MakeZero();
            m_prevDeriv.MakeZero();
        }

        //! Determines if there is a previous step.
        /*! Returns the parameter m_hasPreviousStep that determines if a
         * previous integration step has been stored.
         * 
         * @return    Returns the the value of the parameter " m_hasPreviousStep "
         */
        public bool HasPreviousStep()
        {
            return m_hasPreviousStep;
        }

        //! Evaluates the interpolation factor.
        /*! Interpolates over the previous and existing differential vector.
         *  @param  delta   Factor for interpolation.
         *  
         *  @return Returns the vector resulting from the interpolation
         */
        protected Vect3 EvalInterpValue(double delta)
        {
            // delta = 0 gives the current derivative and delta = -1 gives the previous one. Values
            // in between interpolate linearly, for example -0.5 gives the average.
            return ( (1.0 + delta) * m_currentDeriv ) + ( (-1.0 * delta) * m_prevDeriv );
        }

        //! Updates the internal values for the integrator.
        /*! Sets the Previous internal variables with the values calculated for the current step.
         * Preparing it for a better evaluation of the next step.
         */
        public void UpdateHistoric()
        {
            m_prevTime = m_currTime;
            // Vect3 is a struct, so these assignments copy values and do not alias.
            m_prevDeriv = m_currentDeriv;
            m_prevVect = m_calculatedVect;
            m_hasPreviousStep = true;
        }

        //! Performs the integration step.
        /*! Weighted sum of the interpolated derivatives over the step.
         * @param   time    Current time in the integration.
         * @param   deriv   Current derivative vector.
         * 
         * @return Returns the retrieved vector from the integration step.
         */
        public Vect3 IntegrationStep(double time, ref Vect3 deriv)
        {
            m_currentDeriv = deriv;
            m_currTime = time;

            double deltaT = m_deltaT;

            if (HasPreviousStep() == true)
            {
                // After the first step the measured time difference replaces m_deltaT.
                // Non-monotonic times make it zero or negative.
                deltaT = m_currTime - m_prevTime;
            }

            Vect3 interpValIniPoint = EvalInterpValue(-1.0);
            Vect3 interpValMidPoint = EvalInterpValue(-0.5);
            Vect3 interpValMidPoint2 = EvalInterpValue(-0.5);
            Vect3 interpValEndPoint = EvalInterpValue(0.0);

            // Simpson-style weighting of the interpolated derivative. Example: prev = (0,0,0),
            // derivative constant at (1,0,0), and dt = 0.004 give (0.004,0,0). The call does not
            // update history, so UpdateHistoric must follow before the next step.
            m_calculatedVect = m_prevVect + (deltaT / 6.0) * ( interpValIniPoint + 2.0 * interpValMidPoint +  2.0 * interpValMidPoint2 + interpValEndPoint);

            return m_calculatedVect;
        }
    }//End Class VectorIntegrator

}
