/*
 * Holds one raw frame as eleven ushort fields and a 64-bit unique ID, matching the m_raw_ group of
 * AllData field for field.
 */
using System;

namespace GyroSensorAPI_space
{
    //! %Struct storing the raw data.
    public struct RawData
    {
        public ushort m_count;
        public ushort m_cycle;
        public ushort m_accX;
        public ushort m_accY;
        public ushort m_accZ;
        public ushort m_magX;
        public ushort m_magY;
        public ushort m_magZ;
        public ushort m_gyroX;
        public ushort m_gyroY;
        public ushort m_gyroZ;
        public ushort m_temp;
        public UInt64 m_uniqueID;
    }
}
