/*
 * Maps the foot switch protocol between its enum and a ushort code: 0 is FullFoot, 1 is HalfFoot
 * and 2 is QuarterFoot. The two methods are inverses for these three values. Any other input in
 * either direction throws DaqDeviceException with WrongFootSwProtocol.
 */
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
    public static class FootSwProtocolHelper
    {
        /// <summary>
        /// Codes of 3 or higher match no case and reach the throw.
        /// </summary>
        public static FootSwProtocol ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return FootSwProtocol.FullFoot;
                case 1:
                    return FootSwProtocol.HalfFoot;
                case 2:
                    return FootSwProtocol.QuarterFoot;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongFootSwProtocol);
        }

        public static ushort ConvertEnumToUShort(FootSwProtocol value)
        {
            switch (value)
            {
                case FootSwProtocol.FullFoot:
                    return 0;
                case FootSwProtocol.HalfFoot:
                    return 1;
                case FootSwProtocol.QuarterFoot:
                    return 2;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongFootSwProtocol);
        }
    }
}
