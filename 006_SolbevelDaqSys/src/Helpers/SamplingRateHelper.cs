/*
 * Converts the sampling rate between its enum and its frequency in hertz as a ushort. Only 2000
 * and Hz_2000 are accepted, and any other value in either direction throws DaqDeviceException.
 */
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
    public static class SamplingRateHelper
    {
        public static SamplingRate ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                // The ushort is the rate itself, 2000, not the code 2 that
                // CaptureConfigurationConverter writes into the device bytes.
                case 2000:
                    return SamplingRate.Hz_2000;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationSamplingRate);
        }

        public static ushort ConvertEnumToUShort(SamplingRate value)
        {
            switch (value)
            {
                case SamplingRate.Hz_2000:
                    return 2000;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationSamplingRate);
        }
    }
}
