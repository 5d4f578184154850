/*
 * Translates between the millisecond count of the data-available event period and its
 * DataAvailableEventPeriod value. The two switches mirror each other, so a value converted one way
 * and back comes out unchanged, and 100, 50, 25 and 10 are the only accepted periods.
 */
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    static public class DataAvailableEventPeriodHelper
    {
        /// <summary>
        /// Needs the exact count, e.g. 50 gives ms_50; a nearby value such as 40 is not rounded but
        /// throws a DaqDeviceException.
        /// </summary>
        public static DataAvailableEventPeriod ConvertUShortToEnum(ushort period)
        {
            switch (period)
            {
                case 100:
                    return DataAvailableEventPeriod.ms_100;
                case 50:
                    return DataAvailableEventPeriod.ms_50;
                case 25:
                    return DataAvailableEventPeriod.ms_25;
                case 10:
                    return DataAvailableEventPeriod.ms_10;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationDataAvailableEventPeriod);
            }
            
        }

        /// <summary>
        /// Any value outside the four cases, such as an undefined integer cast to the enum, throws
        /// the same exception.
        /// </summary>
        public static ushort ConvertEnumToUShort(DataAvailableEventPeriod period)
        {
            switch (period)
            {
                case DataAvailableEventPeriod.ms_100:
                    return 100;
                case DataAvailableEventPeriod.ms_50:
                    return 50;
                case DataAvailableEventPeriod.ms_25:
                    return 25;
                case DataAvailableEventPeriod.ms_10:
                    return 10;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationDataAvailableEventPeriod);
            }
        }
    }
}
