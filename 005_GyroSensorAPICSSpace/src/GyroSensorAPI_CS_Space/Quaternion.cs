using System;

namespace GyroSensorAPI_CS_Space
{

    //! Quaternion implementation.
    /*! This struct provides some members for extracting information
     * about the generic quaternion. Also it provides some utilitary methods
     * such as operator overloading, direct value manipulation so as to allow
     * a fast use.
     */
    internal struct Quaternion
    {
        #region Variables

        //! The four components.
        public double m_w, m_x, m_y, m_z;

        #endregion

        //! Initialites a new instance of the Quaternion class
        /*! Initializes a new quaternion instance.
         * 
         *  This constructor initializes the quaternion components with given input values.
         * 
         *  @param    w               w component of the Quaternion.
         *  @param    x               x component of the Quaternion.
         *  @param    y               y component of the Quaternion.
         *  @param    z               z component of the Quaternion.
         */
        public Quaternion(double w, double x, double y, double z)
        {
            m_w = w;
            m_x = x;
            m_y = y;
            m_z = z;
        }
        //! Initialites a new instance of the Quaternion class
        /*! Initializes a new quaternion instance cloning the given input. 
         * 
         *  This constructor initializes the quaternion with the input's values.
         * 
         *  @param    otherQuat               Already existing Quaternion variable.
         */
        public Quaternion(ref Quaternion otherQuat)
        {
            m_w = otherQuat.m_w;
            m_x = otherQuat.m_x;
            m_y = otherQuat.m_y;
            m_z = otherQuat.m_z;
        }

        //! Resets the quaternion.
        /*! Set the quaternion to the identity rotation: w at 1, the other components at 0.
         */
        public void MakeZero()
        {
            m_w = 1.0;
            m_x = m_y = m_z = 0.0;
        }

        //! Zeroes the quaternion.
        /*! Set the quaternion to be a full zero value: all components at 0.
         */
        public void MakeFullZero()
        {
            m_w = m_x = m_y = m_z = 0.0;
        }

        //! Normalizes the quaternion
        /*! Normalizes the quaternion values so as to have a 1 norm
         * @return Returns the value of the norm before normalizing.
         */
        public double Normalize()
        {
            // A zero quaternion gives a norm of 0, and the divisions then set every component to
            // NaN. Callers must check the returned norm if that can happen.
            double norm = Math.Sqrt(m_w * m_w + m_x * m_x + m_y * m_y + m_z * m_z);

            m_w /= norm;
            m_x /= norm;
            m_y /= norm;
            m_z /= norm;

            return norm;
        }

        //! Quaternion inverse.
        /*! Sets the current quaternion to its inverse.
         */
        public void Inverse()
        {
            // Negating only the vector part gives the conjugate. This equals the inverse only for
            // a unit quaternion, so normalize first if the norm may have drifted.
            m_x = -m_x;
            m_y = -m_y;
            m_z = -m_z;
        }

        //! Premultiply a quaternion by its inverse
        /*! Given this quaternion object and a another input quaternion,
         * this method computes the inverse of the input quaternion and premultiplies
         * it with the specified quaternion object.
         * 
         * @return  Resulting quaternion from the product.
         */
        public Quaternion PremultByInverse(ref Quaternion otherQuaternion)
        {
            // The copy is inverted, so the caller's quaternion is left unchanged even though it is
            // passed by ref.
            Quaternion revOtherQuat = new Quaternion(ref otherQuaternion);
            revOtherQuat.Inverse();

            // This is this * conj(other). For unit quaternions it is the rotation from other to
            // this.
            Quaternion retQuat = this * revOtherQuat;
            return retQuat;
        }

        //! Performs a post multiplication of this quaternion with another
        /*! Performs the post multiplication of this quaternion object with the specified input quaternion. 
         * @param    postMultiplyQuat  Quaternion to postmutliply
         */
        public void PostMultiply(Quaternion postMultiplyQuat)
        {
            // The old components are copied first because every new component reads all four old
            // ones. Updating the fields in place would mix new and old values.
            double w = m_w, x = m_x, y = m_y, z = m_z;

            m_w = w * postMultiplyQuat.m_w - x * postMultiplyQuat.m_x - y * postMultiplyQuat.m_y - z * postMultiplyQuat.m_z;
            m_x = w * postMultiplyQuat.m_x + x * postMultiplyQuat.m_w + y * postMultiplyQuat.m_z - z * postMultiplyQuat.m_y;
            m_y = w * postMultiplyQuat.m_y - x * postMultiplyQuat.m_z + y * postMultiplyQuat.m_w + z * postMultiplyQuat.m_x;
            m_z = w * postMultiplyQuat.m_z + x * postMultiplyQuat.m_y - y * postMultiplyQuat.m_x + z * postMultiplyQuat.m_w;
        }

        /// <summary>
        /// Flips this quaternion into the same hemisphere as otherQuat. q and -q are the same
        /// rotation, so the sign can be chosen freely. Keeping the 4D dot product non-negative
        /// avoids sign jumps between successive orientations. When the dot product is exactly 0 the
        /// sign is left unchanged.
        /// </summary>
        public void AdaptSens(ref Quaternion otherQuat)
        {
            double dotProd = m_x * otherQuat.m_x + m_y * otherQuat.m_y + m_z * otherQuat.m_z + m_w * otherQuat.m_w;

            if (dotProd < 0)
            {
                m_x *= -1;
                m_y *= -1;
                m_z *= -1;
                m_w *= -1;
            }
        }

        //! Adition overloading
        /*! Overloading of the operator + for the Quaternion class. Given two quaternions performs the and returns the sum.
         *  @param  a Quaternion input corresponding to the Left member of the operator.
         *  @param  b Quaternion input corresponding to the Right member of the operator.
         *  
         *  @return The quaternion resulting from the sum.
         */
        public static Quaternion operator +(Quaternion a, Quaternion b)
        {
            Quaternion s = new Quaternion();
            s.m_w = a.m_w + b.m_w;
            s.m_x = a.m_x + b.m_x;
            s.m_y = a.m_y + b.m_y;
            s.m_z = a.m_z + b.m_z;
            return s;
        }
        //! Subtraction overloading.
        /*! Overloading of the operator - for the Quaternion class. Given two quaternions 
         * performs the subtraction and returns the result.
         *  @param  a Quaternion input corresponding to the Left member of the operator.
         *  @param  b Quaternion input corresponding to the Right member of the operator.
         *  
         *  @return The quaternion resulting from the substraction.
         */
        public static Quaternion operator -(Quaternion a, Quaternion b)
        {
            Quaternion s = new Quaternion();
            s.m_w = a.m_w - b.m_w;
            s.m_x = a.m_x - b.m_x;
            s.m_y = a.m_y - b.m_y;
            s.m_z = a.m_z - b.m_z;
            return s;
        }
        //! Product overloading.
        /*! Overloading of the operator * for the Quaternion class. 
         * Given two quaternions performs the multiplication operation returning 
         * the quaternion result.
         * 
         *  @param  a Quaternion input corresponding to the Left member of the operator.
         *  @param  b Quaternion input corresponding to the Right member of the operator.
         *  
         *  @return The quaternion resulting from the multiplication.
         */
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            Quaternion p = new Quaternion();
            // Hamilton product. Order matters, a*b is not b*a: for example i*j = k, but j*i = -k.
            p.m_w = a.m_w * b.m_w - a.m_x * b.m_x - a.m_y * b.m_y - a.m_z * b.m_z;
            p.m_x = a.m_w * b.m_x + a.m_x * b.m_w + a.m_y * b.m_z - a.m_z * b.m_y;
            p.m_y = a.m_w * b.m_y - a.m_x * b.m_z + a.m_y * b.m_w + a.m_z * b.m_x;
            p.m_z = a.m_w * b.m_z + a.m_x * b.m_y - a.m_y * b.m_x + a.m_z * b.m_w;
            return p;
        }
        //! Product by a scalar overloading.
        /*! Overloading of the operator * for the Quaternion class.
         * Multiplies a input quaternion by the scalar also specified
         * in the method arguments. 
         * 
         *  @param  a Scalar output corresponding to the Left member of the operator.
         *  @param  b Quaternion input corresponding to the Right member of the operator.
         *  
         *  @return The quaternion resulting from the product.
         */
        public static Quaternion operator *(double a, Quaternion b)
        {
            Quaternion p = new Quaternion();
            p.m_w = a * b.m_w;
            p.m_x = a * b.m_x;
            p.m_y = a * b.m_y;
            p.m_z = a * b.m_z;
            return p;
        }
        //! Product by a scalar operator
        /*! Overloading of the operator * for the Quaternion class.
         * Multiplies a input quaternion by the scalar also specified
         * in the method arguments. 
         * 
         *  @param  a Quaternion input corresponding to the Left member of the operator.
         *  @param  b Scalar corresponding to the Right member of the operator.
         *  
         *  @return The quaternion resulting from the product.
         */
        public static Quaternion operator *(Quaternion a, double b)
        {
            // Scalar multiplication commutes, so this reuses the scalar-first overload.
            return b * a;
        }
        //! Copies the information from another Quaternion
        /*! Copies all the information from a other Quaternion passed 
         * as argument. The other quaternion is left intact (it is not altered).
         * @param   other   The quaternion to copy
         */
        public void Copy(ref Quaternion other)
        {
            m_w = other.m_w;
            m_x = other.m_x;
            m_y = other.m_y;
            m_z = other.m_z;
        }
        //! Quaternion addition.
        /*! Adds the input quaternion to this quaternion object. This method is faster than
         * using the operator +.
         * 
         * @param   a  A given quaternion to add.
         */
        public void Add(ref Quaternion a)
        {
            m_w += a.m_w;
            m_x += a.m_x;
            m_y += a.m_y;
            m_z += a.m_z;
        }
        //! Adds the specified quaternion
        /*! Adds the predefined factor to the specified quaternion and adds the result
         * to this quaternion object directly. Faster than using opreators + and *.
         * @param   factor  Factor for the operation.
         * @param   a       Given quaternion for the operation.
         */
        public void AddPreFactor(double factor, ref Quaternion a)
        {
            m_w += factor * a.m_w;
            m_x += factor * a.m_x;
            m_y += factor * a.m_y;
            m_z += factor * a.m_z;
        }
        //! Sets the this instance quaternion to adding a predefined factor to a.
        /*! Computes the weighted sum of a given quaternion plus a specified factor for 
         * the specified quaternion. The result is directly set out in this instance quaternion.
         * Faster than using opreators + and *.
         * @param   a   The first quaternion
         * @param   factor  The factor for the second quaternion
         * @param   b   The second quaternion
         */
        public void AddPreFactor(ref Quaternion a, double factor, ref Quaternion b)
        {
            m_w = a.m_w + factor * b.m_w;
            m_x = a.m_x + factor * b.m_x;
            m_y = a.m_y + factor * b.m_y;
            m_z = a.m_z + factor * b.m_z;
        }
        //! Performs the given product.
        /*! Performs the product of the quaternion with a given factor.
         * @param factor    Factor to multiply the quanternion for.
         */
        public void Prod(double factor)
        {
            m_w *= factor;
            m_x *= factor;
            m_y *= factor;
            m_z *= factor;
        }
        //! Performs the given quaternion product.
        /*! Performs the product of the quaternions given as input and writes the
         * result in this quaternion object. Quaternions product.
         * @param   a   First quaternion
         * @param   b   Second quaternion
         * 
         */
        public void Prod(ref Quaternion a, ref Quaternion b)
        {
            // a or b may be this same instance passed by ref. The later lines would then read
            // components already overwritten, so pass distinct quaternions.
            m_w = a.m_w * b.m_w - a.m_x * b.m_x - a.m_y * b.m_y - a.m_z * b.m_z;
            m_x = a.m_w * b.m_x + a.m_x * b.m_w + a.m_y * b.m_z - a.m_z * b.m_y;
            m_y = a.m_w * b.m_y - a.m_x * b.m_z + a.m_y * b.m_w + a.m_z * b.m_x;
            m_z = a.m_w * b.m_z + a.m_x * b.m_y - a.m_y * b.m_x + a.m_z * b.m_w;
        }

        //! Calculates the result quaternion from Runge-Kutta.
        /*! Performs the operations for the Runge-Kutta algorithm
         * given 4 quaternions.
         */
        public void Operation_Integ(ref Quaternion prevQ, double deltaT, ref Quaternion k1,
                                                        ref Quaternion k2, ref Quaternion k3,
                                                        ref Quaternion k4)
        {
            // The classic RK4 update, q = prevQ + dt/6 * (k1 + 2k2 + 2k3 + k4). The order matters:
            // Copy must come first to discard the old value, and Prod must run before prevQ is
            // added so that prevQ is not scaled. Example: all k = (1,0,0,0), dt = 0.006, prevQ =
            // identity gives w = 1 + 0.006 = 1.006. The result is not normalized.
            Copy(ref k1);
            AddPreFactor(2.0, ref k2);
            AddPreFactor(2.0, ref k3);
            Add(ref k4);
            Prod(deltaT / 6.0);
            Add(ref prevQ);
        }

    }
}
