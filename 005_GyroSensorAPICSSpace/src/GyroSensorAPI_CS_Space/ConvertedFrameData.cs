using System;

namespace GyroSensorAPI_CS_Space
{
    //! Converted data struct.
    internal struct ConvertedFrameData
    {
        #region Variables

        //! Frequency
        public double m_freq;
        //! Acceleration
        public Vect3 m_acc;
        //! Magnetic 
        public Vect3 m_mag;
        //! Gyroscope
        public Vect3 m_gyro;
        //! Temperature
        public double m_temp;
        //! Unique identificator
        public UInt64 m_uniqueID;
        #endregion

        //! Zeros the converted data
        public void MakeZero()
        {
            // Components are zeroed in place, so the embedded vectors are reused rather than
            // replaced.
            m_uniqueID = 0;
            m_freq = 0.0;
            m_acc.MakeZero();
            m_mag.MakeZero();
            m_gyro.MakeZero();
            m_temp = 0.0;
        }
    }
}
