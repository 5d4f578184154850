/*
 * Turns a DeviceState value into the ushort code used for it; a state with no code surfaces as a
 * DaqDeviceException rather than a default number.
 */
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    static public class DeviceStateHelper
    {
        /// <summary>
        /// Maps each state to its fixed device code 0..7; an unlisted state throws with
        /// WrongDeviceState.
        /// </summary>
        public static ushort ConvertEnumToUShort(DeviceState value)
        {
            // The codes come from this switch, not from the enum's underlying values, so
            // reordering DeviceState leaves them unchanged.
            switch (value)
            {
                case DeviceState.CommunicationError:
                    return 0;
                case DeviceState.Initializing:
                    return 1;
                case DeviceState.NotConnected:
                    return 2;
                case DeviceState.ReadingSensorMemory:
                    return 3;
                case DeviceState.InitializingError:
                    return 4;
                case DeviceState.Capturing:
                    return 5;

                case DeviceState.UpdatingFirmware:
                    return 6;
                case DeviceState.Idle:
                    return 7;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongDeviceState);
            }
        }
    }
}
