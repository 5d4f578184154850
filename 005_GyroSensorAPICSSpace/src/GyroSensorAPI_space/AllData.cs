/*
 * Defines three public structs made only of fields, with no methods or shared state. AllData
 * flattens one frame into one record with three prefixed groups: m_raw_ for the ushort readings,
 * m_conv_ for converted doubles and m_proc_ for processed doubles. ConvertedData and ProcessedData
 * repeat the conv and proc groups without the prefix, so each value has the same name suffix in
 * both places.
 */
using System;

namespace GyroSensorAPI_space
{
    //! %Struct storing all the information from each data frame.
    public struct AllData
    {
        /// <summary>
        /// m_count comes before m_cycle here, while RawFrameData lists m_cycle first, so copy these
        /// fields by name, not by position.
        /// </summary>
        public ushort m_raw_count;
        public ushort m_raw_cycle;
        public ushort m_raw_accX;
        public ushort m_raw_accY;
        public ushort m_raw_accZ;
        public ushort m_raw_magX;
        public ushort m_raw_magY;
        public ushort m_raw_magZ;
        public ushort m_raw_gyroX;
        public ushort m_raw_gyroY;
        public ushort m_raw_gyroZ;
        public ushort m_raw_temp;
        /// <summary>
        /// Same 64-bit width as RawFrameData.m_uniqueID, so the stamp copies across without
        /// narrowing.
        /// </summary>
        public UInt64 m_raw_uniqueID;

        /// <summary>
        /// Each Vect3 in ConvertedFrameData appears here as three doubles with X, Y and Z suffixes.
        /// </summary>
        public double m_conv_freq;
        public double m_conv_accX;
        public double m_conv_accY;
        public double m_conv_accZ;
        public double m_conv_magX;
        public double m_conv_magY;
        public double m_conv_magZ;
        public double m_conv_gyroX;
        public double m_conv_gyroY;
        public double m_conv_gyroZ;
        public double m_conv_temp;

        public double m_proc_time;
        public double m_proc_quatW;
        public double m_proc_quatX;
        public double m_proc_quatY;
        public double m_proc_quatZ;
        /// <summary>
        /// The nine entries form a 3x3 matrix, and the two digits index it as [row, column] as used
        /// by Mat33.
        /// </summary>
        public double m_proc_rotMat00;
        public double m_proc_rotMat01;
        public double m_proc_rotMat02;
        public double m_proc_rotMat10;
        public double m_proc_rotMat11;
        public double m_proc_rotMat12;
        public double m_proc_rotMat20;
        public double m_proc_rotMat21;
        public double m_proc_rotMat22;
        public double m_proc_gyroConvAccX;
        public double m_proc_gyroConvAccY;
        public double m_proc_gyroConvAccZ;
        /// <summary>
        /// The order here is velocity, position, acceleration, while ProcessedFrameData declares
        /// acceleration first.
        /// </summary>
        public double m_proc_globalVelX;
        public double m_proc_globalVelY;
        public double m_proc_globalVelZ;
        public double m_proc_globalPosX;
        public double m_proc_globalPosY;
        public double m_proc_globalPosZ;
        public double m_proc_globalAccX;
        public double m_proc_globalAccY;
        public double m_proc_globalAccZ;
    }

    //! %Struct storing the converted information for a data frame.
    public struct ConvertedData
    {
        /// <summary>
        /// Same eleven values as the m_conv_ group in AllData, with no unique ID field.
        /// </summary>
        public double m_freq;
        public double m_accX;
        public double m_accY;
        public double m_accZ;
        public double m_magX;
        public double m_magY;
        public double m_magZ;
        public double m_gyroX;
        public double m_gyroY;
        public double m_gyroZ;
        public double m_temp;
    }

    //! %Struct storing the processed information for a data frame.
    public struct ProcessedData
    {
        /// <summary>
        /// Same twenty-six values as the m_proc_ group in AllData, in the same order.
        /// </summary>
        public double m_time;
        public double m_quatW;
        public double m_quatX;
        public double m_quatY;
        public double m_quatZ;
        public double m_rotMat00;
        public double m_rotMat01;
        public double m_rotMat02;
        public double m_rotMat10;
        public double m_rotMat11;
        public double m_rotMat12;
        public double m_rotMat20;
        public double m_rotMat21;
        public double m_rotMat22;
        public double m_gyroConvAccX;
        public double m_gyroConvAccY;
        public double m_gyroConvAccZ;
        public double m_globalVelX;
        public double m_globalVelY;
        public double m_globalVelZ;
        public double m_globalPosX;
        public double m_globalPosY;
        public double m_globalPosZ;
        public double m_globalAccX;
        public double m_globalAccY;
        public double m_globalAccZ;
    }
}
