using System;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    /// <summary>
    /// Static lookup from DaqDeviceExceptionType to the text shown to users. It is built once and
    /// only read afterwards.
    /// </summary>
    internal static class ExceptionHelper
    {
        #region Members

        /// <summary>
        /// One slot per enum member, indexed by the member's integer value. This assumes the enum
        /// values run from zero with no gaps. An enum with explicit or sparse values would map
        /// messages to the wrong slots or overflow the array.
        /// </summary>
        private static readonly string[] _exeptionStringTable = new string[Enum.GetValues(typeof(DaqDeviceExceptionType)).Length];
        
        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before the first call to ExeptionToString. If any assignment below throws,
        /// the type initializer fails and every later use of this class throws
        /// TypeInitializationException.
        /// </summary>
        static ExceptionHelper()
        {
            // set default values (empty) to table
            for (var i = 0; i < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length; i++)
            {
                // Pre-filling with empty strings means a member with no message below yields ""
                // rather than null. Callers can then concatenate or display the result without a
                // null check.
                _exeptionStringTable[i] = "";
            }

            // set string value for each field
            _exeptionStringTable[(int)DaqDeviceExceptionType.deviceNotConnected] = "Device not connected";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartCaptureDataProcess] = "Unable to start capture data-transfer process";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartImpedanceDataProcess] = "Unable to start impedance data-transfer process";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartStreaming] = "Unable to start capturing";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopStreaming] = "Unable to stop capturing";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToReadSensorMemoryStatus] = "Unable to read sensor memory status";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetCaptureConfiguration] = "Unable to get capture configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetCaptureConfiguration] = "Unable to set capture configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetInstalledSensors] = "Unable to get installed sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceType] = "Unable to get device type";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToConfigureSensor] = "Unable to configure sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetSensorConfiguration] = "Unable to get sensor configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetInternalTriggerOff] = "Unable to turn internal trigger OFF";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetInternalTriggerOn] = "Unable to turn internal trigger ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToEnableSensor] = "Unable to enable sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableSensor] = "Unable to disable sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToEnableFootSwitchSensors] = "Unable to enable foot-switch sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableFootSwitchSensors] = "Unable to disable foot-switch sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDetectAccelerometerOffset] = "Unable to detect accelerometer offset";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCheckElectrodeImpedance] = "Unable to check electrode impedance";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetElectrodeImpedanceReport] = "Unable to get electrode impedance report";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnSensorIndicatorOn] = "Unable to turn sensor LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnFootSwitchIndicatorOn] = "Unable to turn foot-switch LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnAllSensorIndicatorsOn] = "Unable to turn all sensors LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnAllSensorIndicatorsOff] = "Unable to turn all sensors LED OFF";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorMemoryRecording] = "Unable to start sensor memory recording";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopSensorMemoryRecording] = "Unable to stop sensor memory recording";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToClearSensorMemory] = "Unable to clear sensor memory";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToFormatSensorMemory] = "Unable to format sensor memory";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorMemoryReading] = "Unable to start sensor memory reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorMemorySelectiveReading] = "Unable to start sensor memory selective reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopSensorMemoryReading] = "Unable to stop sensor memory reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToenableSensorMemoryMode] = "Unable to enable sensor memory mode";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableSensorMemoryMode] = "Unable to disable sensor memory mode";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCalibrateIMU] = "Unable to calibrate sensor IMU";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCalibrateGyroscope] = "Unable to calibrate sensor gyroscope";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSaveMotionProcessStatus] = "Unable to save motion-process status";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetFirmwareVersion] = "Unable to get firmware version";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetHardwareVersion] = "Unable to get hardware version";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetAudioAmplifierConfiguration] = "Unable to set audio-amplifier configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetAudioAmplifierConfiguration] = "Unable to get audio-amplifier configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToConvertParameter] = "Unable to convert parameter";
            // The unableToUpdateFirmware and unableToGetFirmwareStatus messages refer to FPGA
            // configuration, not general firmware. Keep the wording in line with
            // UpdateFPGAFirmware in Utils.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToUpdateFirmware] = "Unable to update FPGA configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetFirmwareStatus] = "Unable to get FPGA configured flag";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo] = "Unable to update EEPROM data";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo] = "Unable to read EEPROM data";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSyncData] = "Unable to synchronize the data";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetDeviceRFChannel] = "Unable to change device RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetSensorRFChannel] = "Unable to change sensor RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceRFChannel] = "Unable to get device RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetIMUCalibrationFirstStep] = "Unable to set first IMU calibration step";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetNextIMUCalibrationStep] = "Unable to set next IMU calibration step";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetIMUAcquisitionType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceFunctionalitiesAvailability] = "Unable to get device-dependent-functionalities availability";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetInfoData] = "Unable to get info-data from the sensor";
        }

        #endregion


        #region Methods

        /// <summary>Converts exception type to string</summary>
        /// <param name="exeptionType">exeption type enumeration</param>
        /// <returns>Corresponding string</returns>
        internal static string ExeptionToString(DaqDeviceExceptionType exeptionType)
        {
            // Values outside the enum's count return an empty string instead of throwing. Only the
            // upper bound is checked, so a negative cast value would index below zero and throw
            // IndexOutOfRangeException.
            return (int)exeptionType < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length ? _exeptionStringTable[(int)exeptionType] : "";
        }

        #endregion
    }
}
