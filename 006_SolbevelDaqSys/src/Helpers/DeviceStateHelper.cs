using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    static public class DeviceStateHelper
    {
        /// <summary>
        /// Maps each state to its fixed device code 0..7; an unlisted state throws with
        /// ErrorBadState.
        /// </summary>
        public static ushort ConvertEnumToUShort(DeviceState value)
        {
            switch (value)
            {
                case DeviceState.Closing:
                    return 0;
                case DeviceState.Opened:
                    return 1;
                case DeviceState.Closed:
                    return 2;
                case DeviceState.Starting:
                    return 3;
                case DeviceState.Stopping:
                    return 4;
                case DeviceState.Started:
                    return 5;

                case DeviceState.HardwareConfigured:
                    return 6;
                case DeviceState.AssociationConfigured:
                    return 7;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.ErrorBadState);
            }
        }
    }
}
