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
				case 2: return AccelerometerFullScale.fullScale2g;
				case 4: return AccelerometerFullScale.fullScale4g;
				case 8: return AccelerometerFullScale.fullScale8g;
				case 16: return AccelerometerFullScale.fullScale16g;
				// Any other number, such as 3 or 0, throws DaqDeviceException with
				// accelerometerFsNotFound instead of picking the nearest range.
				default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.accelerometerFsNotFound);
			}
		}

		public static UInt16 ConvertEnumToUShort(AccelerometerFullScale value)
		{
			switch (value)
			{
				case AccelerometerFullScale.fullScale2g: return 2;
				case AccelerometerFullScale.fullScale4g: return 4;
				case AccelerometerFullScale.fullScale8g: return 8;
				case AccelerometerFullScale.fullScale16g: return 16;
				default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.accelerometerFsNotFound);
			}
		}
	}
}
