using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    static public class DataAvailableEventPeriodHelper
    {
        /// <summary>
        /// Only the exact values 100, 50, 25 and 10 are accepted; any other period, such as 20,
        /// throws rather than rounding to the closest one.
        /// </summary>
        public static DataAvailableEventPeriod ConvertUShortToEnum(ushort period)
        {
            switch (period)
            {
                case 100:
                    return DataAvailableEventPeriod.Close100ms;
                case 50:
                    return DataAvailableEventPeriod.Close50ms;
                case 25:
                    return DataAvailableEventPeriod.Close25ms;
                case 10:
                    return DataAvailableEventPeriod.Close10ms;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.ErrorParameterOutOfRange);
            }
            
        }

        /// <summary>
        /// Inverse of ConvertUShortToEnum; the two switches must stay in step when a period is
        /// added.
        /// </summary>
        public static ushort ConvertEnumToUShort(DataAvailableEventPeriod period)
        {
            switch (period)
            {
                case DataAvailableEventPeriod.Close100ms:
                    return 100;
                case DataAvailableEventPeriod.Close50ms:
                    return 50;
                case DataAvailableEventPeriod.Close25ms:
                    return 25;
                case DataAvailableEventPeriod.Close10ms:
                    return 10;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.ErrorParameterOutOfRange);
            }
        }
    }
}
