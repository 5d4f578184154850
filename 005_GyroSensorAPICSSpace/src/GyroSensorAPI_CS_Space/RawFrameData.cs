namespace GyroSensorAPI_CS_Space
{
    //! Structure containing the Raw data.
    internal struct RawFrameData
    {
        /// <summary>
        /// Raw sensor values are unsigned 16-bit words, and conversion to physical units happens
        /// elsewhere.
        /// </summary>
        public ushort m_cycle;                 //!<Generator Sequence number

        //Data
        public ushort m_count;
        public ushort m_accX;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_accY;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_accZ;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_magX;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_magY;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_magZ;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_gyroX;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_gyroY;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_gyroZ;		  //!<GYROSCOPE_MODULE_ADC
        public ushort m_temp;		  //!<GYROSCOPE_MODULE_ADC

        /// <summary>
        /// Carried through to ConvertedFrameData and ProcessedFrameData to match frames.
        /// </summary>
        public ulong m_uniqueID;          //!<Unique data stamp
    }
}
