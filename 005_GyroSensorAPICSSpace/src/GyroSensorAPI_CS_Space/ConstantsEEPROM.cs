using System;

namespace GyroSensorAPI_CS_Space
{
    //! %Class that holds the constants used to assign calibration parameters in memory.
    class ConstantsEEPROM
    {
        #region Calibration values format
        //! The first position in the EEPROM memory
        public const int	EEPROM_FIRST_POSITION = 50; 

        //! The position of the EEPROM memory in which the next value defines the calibration format in memory.
        public const int   EEPROM_CAL_FORMAT = 50; 
        //! Define constant that corresponds to a chip that contains no calibration information.
        public const byte   NO_CAL_IN_MEMORY = 0;
        //! Define constant that corresponds to a chip that contains calibration information with format version 1, i.e. containing 81 bytes.
        public const byte   CAL_FORMAT_VERSION_1 = 1;
        //! Define constant that corresponds to a chip that contains a calibration information with format version 2 containing 141 bytes.
        public const byte   CAL_FORMAT_VERSION_2 = 2; 
        //! Define constant that corresponds to a chip that contains a calibration information with format version 3 containing 179 bytes.
        public const byte   CAL_FORMAT_VERSION_3 = 3; 
        //! Define constant that corresponds to a chip that contains a calibration information with format version 4 containing 187 bytes.
        public const byte   CAL_FORMAT_VERSION_4 = 4; 
        //! Define constant that corresponds to a chip that contains a calibration information with format version 5 containing 203 bytes.
        public const byte   CAL_FORMAT_VERSION_5 = 5; 
        //! Define constant that corresponds to a chip that contains a calibration information with format version 6 containing 215 bytes.
        public const byte   CAL_FORMAT_VERSION_6 = 6; 


        #endregion

        ///////////////////////////////////////////
        // CALIBRATION FORMAT VERSION 1 - 81 bytes (50 - 130 EEPROM's bytes)
        ///////////////////////////////////////////
        #region Calibration format 1

        //! Position in the eeprom on which the kAx is stored in the eeprom.		
		public const int   EEPROM_CAL_KA_X = 51;

        //! Position in the eeprom on which the kAy is stored in the eeprom.		
        public const int   EEPROM_CAL_KA_Y = 55;

        //! Position in the eeprom on which the kAz is stored in the eeprom.		
        public const int   EEPROM_CAL_KA_Z = 59;

        //! Position in the eeprom on which the bAx is stored in the eeprom.
        public const int   EEPROM_CAL_BA_X = 63;

        //! Position in the eeprom on which the bAy is stored in the eeprom.	
        public const int   EEPROM_CAL_BA_Y = 67;

        //! Position in the eeprom on which the bAz is stored in the eeprom.		
        public const int   EEPROM_CAL_BA_Z = 71;



        //! Position in the eeprom on which the kMx is stored in the eeprom.
        public const int   EEPROM_CAL_KM_X = 75;

        //! Position in the eeprom on which the kMy is stored in the eeprom.
        public const int   EEPROM_CAL_KM_Y = 79;

        //! Position in the eeprom on which the kMz is stored in the eeprom.
        public const int   EEPROM_CAL_KM_Z = 83;

        //! Position in the eeprom on which the bMx is stored in the eeprom.
        public const int   EEPROM_CAL_BM_X = 87;

        //! Position in the eeprom on which the bMy is stored in the eeprom.
        public const int   EEPROM_CAL_BM_Y = 91;

        //! Position in the eeprom on which the bMz is stored in the eeprom.
        public const int   EEPROM_CAL_BM_Z = 95;


        //! Position in the eeprom on which the kgx is stored in the eeprom.
        public const int   EEPROM_CAL_KG_X = 99;

        //! Position in the eeprom on which the kgy is stored in the eeprom.
        public const int   EEPROM_CAL_KG_Y = 103;

        //! Position in the eeprom on which the kgz is stored in the eeprom.
        public const int   EEPROM_CAL_KG_Z = 107;

        //! Position in the eeprom on which the bgx is stored in the eeprom.
        public const int   EEPROM_CAL_BG_X = 111;

        //! Position in the eeprom on which the bgy is stored in the eeprom.
        public const int   EEPROM_CAL_BG_Y = 115;

        //! Position in the eeprom on which the bgz is stored in the eeprom.
        public const int   EEPROM_CAL_BG_Z = 119;


        //! Position in the eeprom on which the slope coefficient kt is stored in the eeprom.
        public const int   EEPROM_CAL_KT = 123;

        //! Position in the eeprom on which the bias bt is stored in the eeprom.
        public const int   EEPROM_CAL_BT = 127;



        //! Data Length for the format version 1
        public const byte   EEPROM_DATA_LENGTH_FORMAT_1 = 81; 
        #endregion

        ///////////////////////////////////////////
        // CALIBRATION FORMAT VERSION 2 - 141 bytes (50 - 190 EEPROM's bytes)
        ///////////////////////////////////////////
        #region Calibration format 2

        //! Position in the eeprom on which the Raa_00 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_00 = 51;

        //! Position in the eeprom on which the Raa_01 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_01 = 55;

        //! Position in the eeprom on which the Raa_02 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_02 = 59;

        //! Position in the eeprom on which the Raa_11 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_11 = 63;

        //! Position in the eeprom on which the Raa_12 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_12 = 67;

        //! Position in the eeprom on which the Raa_22 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RA_22 = 71;

        //! Position in the eeprom on which the bias corresponding to the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_BA_X_ALIN = 75;

        //! Position in the eeprom on which the bias corresponding to the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_BA_Y_ALIN = 79;

        //! Position in the eeprom on which the bias corresponding to the Z axis is stored in the eeprom.
        public const int   EEPROM_CAL_BA_Z_ALIN = 83;


        //! Position in the eeprom on which the Rmm_00 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_00 = 87;

        //! Position in the eeprom on which the Rmm_01 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_01 = 91;

        //! Position in the eeprom on which the Rmm_02 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_02 = 95;

        //! Position in the eeprom on which the Rmm_10 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_10 = 99;

        //! Position in the eeprom on which the Rmm_11 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_11 = 103;

        //! Position in the eeprom on which the Rmm_12 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_12 = 107;

        //! Position in the eeprom on which the Rmm_20 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_20 = 111;

        //! Position in the eeprom on which the Rmm_21 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_21 = 115;

        //! Position in the eeprom on which the Rmm_22 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RM_22 = 119;

        //! Position in the eeprom on which the bias corresponding to the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_BM_X_ALIN = 123;

        //! Position in the eeprom on which the bias corresponding to the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_BM_Y_ALIN = 127;

        //! Position in the eeprom on which the bias corresponding to the Z axis is stored in the eeprom.
        public const int   EEPROM_CAL_BM_Z_ALIN = 131;


        //! Position in the eeprom on which the Rgg_00 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_00 = 135;

        //! Position in the eeprom on which the Rgg_01 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_01 = 139;

        //! Position in the eeprom on which the Rgg_02 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_02 = 143;

        //! Position in the eeprom on which the Rgg_10 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_10 = 147;

        //! Position in the eeprom on which the Rgg_11 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_11 = 151;

        //! Position in the eeprom on which the Rgg_12 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_12 = 155;

        //! Position in the eeprom on which the Rgg_20 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_20 = 159;

        //! Position in the eeprom on which the Rgg_21 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_21 = 163;

        //! Position in the eeprom on which the Rgg_22 matrix coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_RG_22 = 167;

        //! Position in the eeprom on which the bias corresponding to the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_BG_X_ALIN = 171;

        //! Position in the eeprom on which the bias corresponding to the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_BG_Y_ALIN = 175;

        //! Position in the eeprom on which the bias corresponding to the Z axis is stored in the eeprom.
        public const int   EEPROM_CAL_BG_Z_ALIN = 179;

        //! Position in the eeprom on which the slope coefficient is stored in the eeprom.
        public const int   EEPROM_CAL_KT_ALIN = 183;

        //! Position in the eeprom on which the bias is stored in the eeprom.
        public const int   EEPROM_CAL_BT_ALIN = 187;


        //! Data Length for the format version 2
        public const byte   EEPROM_DATA_LENGTH_FORMAT_2 = 141; 
        #endregion

        ///////////////////////////////////////////
        // CALIBRATION FORMAT VERSION 3 - 179 bytes (50 - 228 EEPROM's bytes)
        ///////////////////////////////////////////
        #region Calibration format 3

        //! Position in the eeprom on which the DeltaT corresponding to the Acceleration in the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_ACC_X = 191;

        //! Position in the eeprom on which the DeltaT corresponding to the Acceleration in the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_ACC_Y = 195;

        //! Position in the eeprom on which the DeltaT corresponding to the Acceleration in the Z axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_ACC_Z = 199;


        //! Position in the eeprom on which the DeltaT corresponding to the magnetic data in the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_MAG_X = 203;

        //! Position in the eeprom on which the DeltaT corresponding to the magnetic data in the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_MAG_Y = 207;

        //! Position in the eeprom on which the DeltaT corresponding to the magnetic data in the Z axis is stored in the eeprom.
        public const int    EEPROM_CAL_DELTA_T_MAG_Z = 211;


        //! Position in the eeprom on which the DeltaT corresponding to the gyroscope data in the X axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_GYRO_X = 215;

        //! Position in the eeprom on which the DeltaT corresponding to the gyroscope data in the Y axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_GYRO_Y = 219;

        //! Position in the eeprom on which the DeltaT corresponding to the gyroscope data in the Z axis is stored in the eeprom.
        public const int   EEPROM_CAL_DELTA_T_GYRO_Z = 223;

        //! Position in the eeprom on which the Reference Temperature (float 2-Bytes) is stored in the eeprom.
        public const int   EEPROM_CAL_REF_TEMPERATURE = 227;


        //! Define the data length in bytes for a CAL_FORMAT_VERSION_3.
        public const byte   EEPROM_DATA_LENGTH_FORMAT_3 = 179;
        #endregion

        ///////////////////////////////////////////
		// New entries included in Version 4
        ///////////////////////////////////////////
        #region Calibration Format 4

        //! Position in the eeprom on which the m_coef calibration parameter is stored in the eeprom.
        public const int   EEPROM_FREQ_CAL_M = 229;
        //! Position in the eeprom on which the b_coef calibration parameter is stored in the eeprom.
        public const int   EEPROM_FREQ_CAL_B = 233;


        //! Define the data length in bytes for a CAL_FORMAT_VERSION_4.
        public const byte   EEPROM_DATA_LENGTH_FORMAT_4 = 187;


        #endregion

        ///////////////////////////////////////////
		// New entries included in Version 5
        ///////////////////////////////////////////
        #region Calibration Format 5

        //! Position in the eeprom on which the Qw calibration parameter (float 4 - Bytes) is stored in the eeprom.
        public const int   EEPROM_QUAT_W = 237;
        //! Position in the eeprom on which the Qx calibration parameter (float 4 - Bytes) is stored in the eeprom.
        public const int   EEPROM_QUAT_X = 241;
        //! Position in the eeprom on which the Qy calibration parameter (float 4 - Bytes) is stored in the eeprom.
        public const int   EEPROM_QUAT_Y = 245;
        //! Position in the eeprom on which the Qz calibration parameter (float 4 - Bytes) is stored in the eeprom.
        public const int   EEPROM_QUAT_Z = 249;


        //! Define the data length in bytes for a CAL_FORMAT_VERSION_5.
        public const byte   EEPROM_DATA_LENGTH_FORMAT_5 = 203;
        #endregion

        ///////////////////////////////////////////
		// New entries included in Version 6
        ///////////////////////////////////////////
        #region Calibration Format 6

        //! Position in the eeprom on which the bM axis bias is stored in the eeprom.
        public const int   EEPROM_NEW_BM_X_ALIN = 253;
        //! Position in the eeprom on which the bM axis bias  is stored in the eeprom.
        public const int   EEPROM_NEW_BM_Y_ALIN = 257;
        //! Position in the eeprom on which the bM axis bias  is stored in the eeprom.
        public const int   EEPROM_NEW_BM_Z_ALIN = 261;

        //! Define the data length in bytes for a CAL_FORMAT_VERSION_6.
        public const byte   EEPROM_DATA_LENGTH_FORMAT_6 = 215;

        #endregion
    }
}
