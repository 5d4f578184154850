/*
 * Enumerates the kinds of device driver failure as plain members with no explicit values, so each
 * one takes its declaration index starting at zero.
 */
namespace Solbevel.DaqSys.Exceptions
{
    /// <summary> Contains a list of all possible failures occurred in device driver.</summary>
    public enum DaqDeviceExceptionType
    {
        /// <summary>
        /// Being first, deviceNotConnected has value 0, which is also what an unassigned field or
        /// default(DaqDeviceExceptionType) holds.
        /// </summary>
        deviceNotConnected,

        /// <summary>
        /// Values are positional, so inserting or reordering a member shifts the number of every
        /// later member wherever these values are stored or compared as integers.
        /// </summary>
        unableToStartCaptureDataTransfer,
        unableToStartImpedanceDataTransfer,
        unableToStartCapturing,
        unableToStopCapturing,
        unableToReadSensorMemoryStatus,

        unableToGetCaptureConfiguration,
        unableToSetCaptureConfiguration,
        unableToGetInstalledSensors,
        unableToGetDeviceType,
        

        /// <summary>
        /// Blank lines only group members visually; numbering carries on unbroken, so
        /// unableToConfigureSensor is 10.
        /// </summary>
        unableToConfigureSensor,
        unableToGetSensorConfiguration,
        unableToTurnInternalTrigger_OFF,
        unableToTurnInternalTrigger_ON,
        unableToEnableSensor,
        unableToDisableSensor,
        unableToEnableFootSwSensor,
        unableToDisableFootSwSensor,
        unableToDetectAccelerometerOffset,
        unableToCheckElectrodeImpedance,
        unableToGetElectrodeImpedanceReport,
        unableToTurnSensorLedOn,
        unableToTurnFootSwSensorLedOn,
        unableToTurnAllSensorLedsOn,
        unableToTurnAllSensorLedsOff,

        unableToStartSensorMemoryRecording,
        unableToStopSensorMemoryRecording,
        unableToClearSensorMemory,
        unableToFormatSensorMemory,
        unableToStartSensorMemoryReading,
        unableToStartSensorSelectiveMemoryReading,
        unableToStopSensorMemoryReading,
        unableToEnableSensorMemoryMode,
        unableToDisableSensorMemoryMode,
        unableToCalibrateSensorImu,
        unableToCalibrateSensorGyroscope,
        unableToSaveMPStatus,
        unableToGetFirmwareVersion,
        unableToGetHardwareVersion,
        unableToSetAudioConfiguration,
        unableToGetAudioConfiguration,
        unableToConvertParameter,
        unableToUpdateFirmware,
        unableToGetFPGAConfigFlag,
        unableToUpdateDeviceBoardEEPROMInfo,
        unableToGetDeviceBoardEEPROMInfo,
        unableToSynchronizeData,
        unableToChangeDeviceRFChannel,
        unableToChangeSensorRFChannel,
        unableToGetDeviceRFChannel,
        unableToSetFirstImuCalibrationStep,
        unableToSetNextImuCalibrationStep,
        unableToSetIMUAcqType,
        unableToGetDeviceDependentFunctAvailability,
        /// <summary>
        /// As the 55th member, unableToReadSensorInfo has value 54; new members appended after it
        /// keep all existing values.
        /// </summary>
        unableToReadSensorInfo

    }


}
