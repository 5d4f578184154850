/*
 * Converts accelerometer full-scale settings both ways between the enum and its range in g (2, 4,
 * 8 or 16); the two switches must stay mirror images of each other.
 */
using System;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
	public static class AccelerometerFullScaleHelper
	{
		public static AccelerometerFullScale ConvertUShortToEnum(UInt16 value)
		{
			switch (value)
			{
				case 2: return AccelerometerFullScale.g_2;
				case 4: return AccelerometerFullScale.g_4;
				case 8: return AccelerometerFullScale.g_8;
				case 16: return AccelerometerFullScale.g_16;
				// Any other number, such as 3 or 0, throws DaqDeviceException with
				// WrongSensorConfigurationAccelerometerFullScale instead of picking the nearest range.
				default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
			}
		}

		public static UInt16 ConvertEnumToUShort(AccelerometerFullScale value)
		{
			switch (value)
			{
				case AccelerometerFullScale.g_2: return 2;
				case AccelerometerFullScale.g_4: return 4;
				case AccelerometerFullScale.g_8: return 8;
				case AccelerometerFullScale.g_16: return 16;
				default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
			}
		}
	}
}
