/*
 * Internal enumerations: optional device functions, the data transfer state and the actions that
 * can be asked of the device. No values are given, so members count from 0 in declaration order.
 */
namespace Solbevel.DaqSys
{
    #region Internal Enumerations
    /// <summary>
    /// The five members are numbered 0 to 4. Inserting one shifts the numbers of every member after
    /// it.
    /// </summary>
    internal enum ConditionedFunctionalities
    {
        RF_FrequencySetting,
        SelectiveMemoryReading,
        GyroscopeOffsetCalibration,
        MPLStatusSaving,
        FromSensorInfoReading
    };

    /// <summary>
    /// Idle is 0 and so is the default value of an unset field of this type.
    /// </summary>
    internal enum DataTransferState
    {
        Idle,
        Transfering
    }

    /// <summary>
    /// The 36 actions are numbered 0 to 35 by position. Reordering them changes any stored or
    /// compared numeric value.
    /// </summary>
    internal enum DeviceAction
    {
        StartCapturing,
        StopCapturing,
        ConfigureCapture,
        GetCaptureConfiguration,
        ChangeSensorLedStatus,
        CheckSensorElectrodeImpedance,
        EnableDisableSensor,
        EnableDisableAccelerometerOffsetDetection,
        ConfigureSensor,
        GetSensorConfiguration,
        GetDeviceFirmwareVersion,
        GetDeviceHardwareVersion,
        AccessDeviceEEPROM,
        ConfigureDeviceAudio,
        GetDeviceAudioConfiguration,
        GetDeviceInstalledSensors,
        UpDateDeviceFirmware,
        ChangeInternalTriggerStatus,
        StartSensorMemoryRecording,
        StopSensorMemoryRecording,
        ClearSensorMemory,
        FormatSensorMemory,
        StartReadingSensorMemory,
        StopReadingSensorMemory,
        EnableSensorMemory,
        DisableSensorMemory,
        CalibrateImuOffset,
        SaveMPStatus,
        WriteSyncData,
        GetDeviceType,
        ChangeDeviceRFChannel,
        ChangeSensorRFChannel,
        GetDeviceRFChannel,
        SetFirstImuCalibrationStep,
        SetNextImuCalibrationStep,
        GetDeviceDependentFunctAvailability
    }
    #endregion
}
