/*
 * Maps each DaqDeviceExceptionType member to a short English message through a string array
 * indexed by the member's integer value. The static constructor sizes nothing itself: the field
 * initializer creates the array with one slot per enum member, then the constructor blanks every
 * slot and writes a message into each slot it names. ExeptionToString then reads the slot for a
 * given type, falling back to an empty string when the value lies past the table. Adding an enum
 * member without a matching assignment leaves its message empty rather than failing.
 */
using System;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    /// <summary>
    /// Static only, so the table is built once per application domain and shared by every caller.
    /// </summary>
    internal static class ExceptionHelper
    {
        #region Members

        /// <summary>
        /// Length is the count of enum members, so indexing by (int) value lines up only while the
        /// members are numbered 0 to count-1 with no gaps; for example 10 members give slots 0..9,
        /// and a member numbered 12 would fall outside. This initializer runs before the static
        /// constructor body, so the array already exists when the constructor fills it.
        /// </summary>
        private static readonly string[] _exeptionStringTable = new string[Enum.GetValues(typeof(DaqDeviceExceptionType)).Length];
        
        #endregion

        #region Constructors

        /// <summary>
        /// The runtime runs this once, before the first access to ExeptionToString, so lookups
        /// always see a fully built table.
        /// </summary>
        static ExceptionHelper()
        {
            // set default values (empty) to table
            for (var i = 0; i < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length; i++)
            {
                // Without this loop unassigned slots would stay null, since that is a new string
                // array's default; blanking them means ExeptionToString returns an empty string,
                // not null, for members with no message below.
                _exeptionStringTable[i] = "";
            }

            // set string value for each field
            _exeptionStringTable[(int)DaqDeviceExceptionType.deviceNotConnected] = "Device not connected";
            // Each assignment writes to the slot at the member's integer value, so the order of
            // these lines does not matter; if one member were assigned twice, the later line would
            // win.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartCaptureDataTransfer] = "Unable to start capture data-transfer process";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartImpedanceDataTransfer] = "Unable to start impedance data-transfer process";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartCapturing] = "Unable to start capturing";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopCapturing] = "Unable to stop capturing";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToReadSensorMemoryStatus] = "Unable to read sensor memory status";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetCaptureConfiguration] = "Unable to get capture configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetCaptureConfiguration] = "Unable to set capture configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetInstalledSensors] = "Unable to get installed sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceType] = "Unable to get device type";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToConfigureSensor] = "Unable to configure sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetSensorConfiguration] = "Unable to get sensor configuration";
            // OFF and ON are separate members with separate messages, so callers can tell which
            // trigger transition failed.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF] = "Unable to turn internal trigger OFF";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnInternalTrigger_ON] = "Unable to turn internal trigger ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToEnableSensor] = "Unable to enable sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableSensor] = "Unable to disable sensor";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToEnableFootSwSensor] = "Unable to enable foot-switch sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableFootSwSensor] = "Unable to disable foot-switch sensors";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDetectAccelerometerOffset] = "Unable to detect accelerometer offset";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCheckElectrodeImpedance] = "Unable to check electrode impedance";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetElectrodeImpedanceReport] = "Unable to get electrode impedance report";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnSensorLedOn] = "Unable to turn sensor LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn] = "Unable to turn foot-switch LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnAllSensorLedsOn] = "Unable to turn all sensors LED ON";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToTurnAllSensorLedsOff] = "Unable to turn all sensors LED OFF";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorMemoryRecording] = "Unable to start sensor memory recording";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopSensorMemoryRecording] = "Unable to stop sensor memory recording";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToClearSensorMemory] = "Unable to clear sensor memory";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToFormatSensorMemory] = "Unable to format sensor memory";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorMemoryReading] = "Unable to start sensor memory reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading] = "Unable to start sensor memory selective reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToStopSensorMemoryReading] = "Unable to stop sensor memory reading";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToEnableSensorMemoryMode] = "Unable to enable sensor memory mode";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToDisableSensorMemoryMode] = "Unable to disable sensor memory mode";
            // IMU and gyroscope calibration have distinct messages; the step-wise IMU calibration
            // members further down have their own as well.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCalibrateSensorImu] = "Unable to calibrate sensor IMU";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToCalibrateSensorGyroscope] = "Unable to calibrate sensor gyroscope";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSaveMPStatus] = "Unable to save motion-process status";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetFirmwareVersion] = "Unable to get firmware version";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetHardwareVersion] = "Unable to get hardware version";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetAudioConfiguration] = "Unable to set audio-amplifier configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetAudioConfiguration] = "Unable to get audio-amplifier configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToConvertParameter] = "Unable to convert parameter";
            // The unableToUpdateFirmware and unableToGetFPGAConfigFlag messages refer to FPGA
            // configuration, not general firmware. Keep the wording in line with
            // UpdateFPGAFirmware in Utils.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToUpdateFirmware] = "Unable to update FPGA configuration";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetFPGAConfigFlag] = "Unable to get FPGA configured flag";
            // Utils.UpdateDeviceBoardEEPROMInfo raises this type both when the write fails and
            // when the device state refuses EEPROM access, so the same text covers both cases.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo] = "Unable to update EEPROM data";
            // Likewise used by Utils.GetDeviceBoardEEPROMInfo for both a failed read and a refused
            // access.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo] = "Unable to read EEPROM data";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSynchronizeData] = "Unable to synchronize the data";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToChangeDeviceRFChannel] = "Unable to change device RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToChangeSensorRFChannel] = "Unable to change sensor RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceRFChannel] = "Unable to get device RF channel";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetFirstImuCalibrationStep] = "Unable to set first IMU calibration step";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetNextImuCalibrationStep] = "Unable to set next IMU calibration step";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToSetIMUAcqType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability] = "Unable to get device-dependent-functionalities availability";
            // The last assignment; any enum member not listed from here up keeps the empty default
            // set by the loop.
            _exeptionStringTable[(int)DaqDeviceExceptionType.unableToReadSensorInfo] = "Unable to get info-data from the sensor";
        }

        #endregion


        #region Methods

        /// <summary>Converts exception type to string</summary>
        /// <param name="exeptionType">exeption type enumeration</param>
        /// <returns>Corresponding string</returns>
        internal static string ExeptionToString(DaqDeviceExceptionType exeptionType)
        {
            // The bounds check compares the integer value against the member count; for example,
            // with 10 members a value of 9 reads its slot while a value of 10 or more returns an
            // empty string instead of throwing.
            return (int)exeptionType < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length ? _exeptionStringTable[(int)exeptionType] : "";
        }

        #endregion
    }
}
