using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    /// <summary>
    /// Maps between the wire ushort codes and ImuAcqType, accepting only the six listed members;
    /// any other value in either direction raises DaqDeviceException instead of passing through.
    /// </summary>
    public static class ImuAcqTypeHelper
    {
        /// <summary>
        /// A plain cast would accept any ushort; the switch rejects codes that name no listed
        /// member.
        /// </summary>
        public static ImuAcqType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case (ushort)ImuAcqType.None:
                    return ImuAcqType.None;
                case (ushort)ImuAcqType.Acc:
                    return ImuAcqType.Acc;
                case (ushort)ImuAcqType.Gyro:
                    return ImuAcqType.Gyro;
                case (ushort)ImuAcqType.Mag:
                    return ImuAcqType.Mag;
                case (ushort)ImuAcqType.Quaternion:
                    return ImuAcqType.Quaternion;
                case (ushort)ImuAcqType.Euler3:
                    return ImuAcqType.Euler3;

                // Adding a member to ImuAcqType needs a case here and below, or it throws.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.UnableToConvertData);
            }
        }

        /// <summary>
        /// An ImuAcqType can hold an undefined value from a cast, so the default branch still
        /// matters here.
        /// </summary>
        public static ushort ConvertEnumToUShort(ImuAcqType value)
        {
            switch (value)
            {
                case ImuAcqType.None:
                    return (ushort)ImuAcqType.None;
                case ImuAcqType.Acc:
                    return (ushort)ImuAcqType.Acc;
                case ImuAcqType.Gyro:
                    return (ushort)ImuAcqType.Gyro;
                case ImuAcqType.Mag:
                    return (ushort)ImuAcqType.Mag;
                case ImuAcqType.Quaternion:
                    return (ushort)ImuAcqType.Quaternion;
                case ImuAcqType.Euler3:
                    return (ushort)ImuAcqType.Euler3;

                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.UnableToConvertData);
            }
        }

    }
}
