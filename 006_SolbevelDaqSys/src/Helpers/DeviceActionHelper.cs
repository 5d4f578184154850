/*
 * Maps each DeviceAction to a fixed 16-bit code from 0 through 35, one case per action, so the
 * codes stay the same whatever order or values the enum itself has.
 */
using System;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
	internal static class DeviceActionHelper
	{
		/// <summary>
		/// Reads and writes no state, so the result depends only on the argument.
		/// </summary>
		internal static UInt16 ConvertEnumToUShort(DeviceAction value)
		{
			// Each code is unique and the codes run from 0 to 35 with no gaps; a new action needs
			// its own case here, or its conversion fails at the default below.
			switch (value)
			{
				case DeviceAction.StartCapturing:                   return 0;
				case DeviceAction.StopCapturing:                    return 1;
				case DeviceAction.ConfigureCapture:                 return 2;
				case DeviceAction.GetCaptureConfiguration:          return 3;
				case DeviceAction.ChangeSensorLedStatus:            return 4;
				case DeviceAction.CheckSensorElectrodeImpedance:    return 5;
				case DeviceAction.EnableDisableSensor:              return 6;
				case DeviceAction.EnableDisableAccelerometerOffsetDetection: return 7;
				case DeviceAction.ConfigureSensor:                  return 8;
				case DeviceAction.GetSensorConfiguration:           return 9;

				case DeviceAction.GetDeviceFirmwareVersion:         return 10;
				case DeviceAction.GetDeviceHardwareVersion:         return 11;

				case DeviceAction.AccessDeviceEEPROM:               return 12;
				case DeviceAction.ConfigureDeviceAudio:             return 13;
				case DeviceAction.GetDeviceAudioConfiguration:      return 14;
				case DeviceAction.GetDeviceInstalledSensors:        return 15;
				case DeviceAction.UpDateDeviceFirmware:             return 16;

				// Codes 17 to 26 cover the trigger, sensor-memory and IMU offset actions; for
				// example StopSensorMemoryRecording gives 19.
				case DeviceAction.ChangeInternalTriggerStatus:      return 17;
				case DeviceAction.StartSensorMemoryRecording:       return 18;
				case DeviceAction.StopSensorMemoryRecording:        return 19;
				case DeviceAction.ClearSensorMemory:                return 20;
				case DeviceAction.StartReadingSensorMemory:         return 21;
				case DeviceAction.StopReadingSensorMemory:          return 22;
				case DeviceAction.EnableSensorMemory:               return 23;
				case DeviceAction.DisableSensorMemory:              return 24;
				case DeviceAction.FormatSensorMemory:               return 25;
				case DeviceAction.CalibrateImuOffset:               return 26;

				case DeviceAction.WriteSyncData:					return 27;
				case DeviceAction.GetDeviceType:					return 28;
				case DeviceAction.ChangeDeviceRFChannel:			return 29;
				case DeviceAction.ChangeSensorRFChannel:            return 30;
				case DeviceAction.GetDeviceRFChannel:               return 31;
				case DeviceAction.SetFirstImuCalibrationStep:       return 32;
				case DeviceAction.SetNextImuCalibrationStep:        return 33;
				case DeviceAction.SaveMPStatus:						return 34;
				case DeviceAction.GetDeviceDependentFunctAvailability: return 35;

				// Any action without a case, including an undefined integer cast to DeviceAction,
				// raises DaqDeviceException typed unableToConvertParameter with UnspecifiedError
				// rather than returning a default code.
				default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.UnspecifiedError);
			}
		}
	}
}
