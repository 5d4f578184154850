using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
    public static class FootSwProtocolHelper
    {
        /// <summary>
        /// The codes 0, 1 and 2 must stay in step with ConvertEnumToUShort so that a value converts
        /// back to what it came from.
        /// </summary>
        public static FootSwProtocol ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return FootSwProtocol.PODO;
                case 1:
                    return FootSwProtocol.PODOBAR;
                case 2:
                    return FootSwProtocol.TIPTOE_HEELS;
            }
            // Any other code throws instead of falling back to a default protocol.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.CmdParameterWrongFootSwProtocol);
        }

        public static ushort ConvertEnumToUShort(FootSwProtocol value)
        {
            switch (value)
            {
                case FootSwProtocol.PODO:
                    return 0;
                case FootSwProtocol.PODOBAR:
                    return 1;
                case FootSwProtocol.TIPTOE_HEELS:
                    return 2;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.CmdParameterWrongFootSwProtocol);
        }
    }
}
