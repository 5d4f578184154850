/*
 * Enumerates the error codes of the acquisition interfaces: IDaqSystem exposes one as
 * InitialError, IDevice as Error, and SensorMemoryDataAvailableEventArgs carries one as ErrorCode.
 */
namespace Solbevel.DaqSysInterface
{
	public enum DeviceError : int
	{
		/// <summary>
		/// Success is 0, the default of any DeviceError field, so a field never set reads as
		/// success.
		/// </summary>
		Success = 0,
		/// <summary>
		/// Members after Success take consecutive values 1, 2, 3 and onward in declared order, so
		/// inserting or reordering a member renumbers every later code.
		/// </summary>
		UnspecifiedError,
		DeviceNotConnected,
		SendingCommand,
		ReceivingCommandReply,
		DeviceErrorExecutingCommand,
		ConfiguringCapture,
		ConfiguringAudio,
		/// <summary>
		/// These WrongCaptureConfiguration codes name the same settings as ICaptureConfiguration
		/// and the DataAvailableEventPeriod passed to StartCapturing.
		/// </summary>
		WrongCaptureConfigurationImuAcqType,
		WrongCaptureConfigurationSamplingRate,
		WrongCaptureConfigurationSamplingRateFromDevice,
		WrongCaptureConfigurationDataAvailableEventPeriod,
		WrongAudioConfigurationSpeakerLevel,
		WrongAudioConfigurationSource,
		WrongAudioConfigurationSourceFromDevice,
		WrongSensorConfigurationAccelerometerFullScale,
		WrongSensorConfigurationGyroscopeFullScale,
		WrongSensorConfigurationSensorType,
		WrongFootSwProtocol,
		WrongDeviceTypeFromDevice,
		WrongDeviceMode,
		WrongSensorNumber,
		WrongFootSwSensorNumber,
		FootSwSensorNotInstalled,
		ReadingBackCaptureConfigurationSamplingRate,
		ReadingBackAudioConfigurationAudioSource,
		ReadingBackAudioConfigurationSpeakerVolumeLevel,
		ReadingBackAudioConfigurationSpeakerEnabled,
		ReadingBackCommunicationTestData,
		ReadingBackSensorCommandBuffer,
		ParsingFpgaConfigurationFile,
		SendingFpgaConfigurationImage,
		ReceivingUpdateFpgaConfigurationCommandReply,
		DeviceErrorExecutingUpdateFpgaConfigurationCommand,
		FpgaConfiguredFlagNotAsserted,
		ReadingFpgaConfiguredFlag,
		DataTransferThreadStartingTimeout,
		ActionNotAllowedInTheCurrentDeviceState,
		FeatureNotSupportedByTheDevice,
		ActionNotAllowedInTheCurrentDataTransferState,
		/// <summary>
		/// Relates to the trial argument of StartSensorSelectiveMemoryReading and
		/// ICapture.StartFromSensorMemory.
		/// </summary>
		WrongTrialNumber,
		WrongDeviceState,
		WrongDeviceAction,
		TimeoutExecutingSensorCommand,
		CommandNotExecutedByAllTheSensors,
		TimeoutReadingSensorMemoryStatus,
		SensorMemoryHeaderCorrupted,
		SensorMemoryWrongTrialAddressFormat,
		SensorMemoryTrialAddressOutOfRange,
		WrongDaqTimeOutValue,
		BadSensorCommunication,
		SyncBuffer1Overrun,
		SyncBuffer2Overrun,
		ImuCalibrationNotAvailable,
		SaveMPStatusNotAvailable,
		FunctionNotAvailable,
		WrongDeviceRFChannelFromDevice,
		/// <summary>
		/// A distinct value from WrongCaptureConfigurationImuAcqType, so handlers that test for one
		/// do not catch the other.
		/// </summary>
		WrongImuAcqType,
		SensorDoesNotProvideSelectiveMemoryReading,
		/// <summary>
		/// With 60 members numbered from 0, this last one has value 59.
		/// </summary>
		ConflictingDeviceModeFromEEPROMandFromMicro
	}
}
