using System;

namespace GyroSensorAPI_CS_Space
{
    //! Struct holding the processed data for a generic frame.
    internal struct  ProcessedFrameData
    {
        #region Variables

        //! Frame time
        public double m_time;
        //! Quaternion rotation from accel to earth
        public Quaternion m_quaternion;
        //! Quaternion rotation from accel + mag to earth
        public Quaternion m_quaternion_AM; 

        //! Orientation(From Accelerometer<-Gyroscope)
        public Vect3 m_gyroAccConv; 
        //! Accelerations(Global coordinates)
        public Vect3 m_globalAcc; 
        //! Velocity(Global coordinates)
        public Vect3 m_globalVel; 
        //! Position(Global coordinates)
        public Vect3 m_globalPos; 


        //! Unique identificator
        public UInt64 m_uniqueID;

        #endregion

        //! Zeros the converted data
        public void MakeZero()
        {
            m_time = 0.0;
            // For quaternions MakeZero sets the identity rotation (w = 1), not all zeros, so a
            // reset frame holds a valid orientation.
            m_quaternion.MakeZero();
            m_quaternion_AM.MakeZero();
            m_gyroAccConv.MakeZero();
            m_globalAcc.MakeZero();
            m_globalVel.MakeZero();
            m_globalPos.MakeZero();
            m_uniqueID = 0;
        }
    }
}
