/*
 * Converts IMU acquisition-type codes between a raw ushort and the ImuAcqType enum in both
 * directions. It accepts only the six members listed in each switch; anything else raises
 * DaqDeviceException with WrongImuAcqType.
 */
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;

namespace Solbevel.DaqSys.Helpers
{
    public static class ImuAcqTypeHelper
    {
        /// <summary>
        /// Each case compares against a member's value cast to ushort, so a value equal to
        /// RawData's number returns RawData. A plain cast would accept any number, whereas this
        /// switch rejects unlisted ones.
        /// </summary>
        public static ImuAcqType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case (ushort)ImuAcqType.RawData:
                    return ImuAcqType.RawData;
                case (ushort)ImuAcqType.Fused9xData_142Hz:
                    return ImuAcqType.Fused9xData_142Hz;
                case (ushort)ImuAcqType.Fused6xData_284Hz:
                    return ImuAcqType.Fused6xData_284Hz;
                case (ushort)ImuAcqType.Fused9xData_71Hz:
                    return ImuAcqType.Fused9xData_71Hz;
                case (ushort)ImuAcqType.Fused6xData_142Hz:
                    return ImuAcqType.Fused6xData_142Hz;
                case (ushort)ImuAcqType.Mixed6xData_142Hz:
                    return ImuAcqType.Mixed6xData_142Hz;

                // A new enum member must be added here and in ConvertEnumToUShort, or both
                // conversions throw for it.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongImuAcqType);
            }
        }

        /// <summary>
        /// An enum variable can hold an unnamed value through a cast, so this switch still checks
        /// the value before it leaves as a ushort.
        /// </summary>
        public static ushort ConvertEnumToUShort(ImuAcqType value)
        {
            switch (value)
            {
                case ImuAcqType.RawData:
                    return (ushort)ImuAcqType.RawData;
                case ImuAcqType.Fused9xData_142Hz:
                    return (ushort)ImuAcqType.Fused9xData_142Hz;
                case ImuAcqType.Fused6xData_284Hz:
                    return (ushort)ImuAcqType.Fused6xData_284Hz;
                case ImuAcqType.Fused9xData_71Hz:
                    return (ushort)ImuAcqType.Fused9xData_71Hz;
                case ImuAcqType.Fused6xData_142Hz:
                    return (ushort)ImuAcqType.Fused6xData_142Hz;
                case ImuAcqType.Mixed6xData_142Hz:
                    return (ushort)ImuAcqType.Mixed6xData_142Hz;

                // This throws the same error as the ushort-to-enum direction, so callers catch one
                // failure type either way.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongImuAcqType);
            }
        }

    }
}
