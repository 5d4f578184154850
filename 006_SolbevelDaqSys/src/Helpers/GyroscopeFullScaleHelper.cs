using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
    /// <summary>
    /// Maps between the numeric gyroscope range in degrees per second and the interface enum; only
    /// 250, 500, 1000 and 2000 are accepted, and the two methods are exact inverses over that set.
    /// </summary>
    public static class GyroscopeFullScaleHelper
    {
        #region Public functions

        /// <summary>
        /// Converts the unsigned short value to the GyroscopeFullScale enum used in
        /// the DaqSysInterface classes.
        /// </summary>
        /// <param name="value">The UShort value to convert.</param>
        /// <returns>The GyroscopeFullScale enum value.</returns>
        public static Solbevel.DaqSysInterface.GyroscopeFullScale ConvertUShortToEnum(ushort value)
        {
            // Values are matched exactly, so 300 is not rounded to 250 or 500.
            switch (value)
            {
                case 250:
                    return Solbevel.DaqSysInterface.GyroscopeFullScale.dps_250;

                case 500:
                    return Solbevel.DaqSysInterface.GyroscopeFullScale.dps_500;

                case 1000:
                    return Solbevel.DaqSysInterface.GyroscopeFullScale.dps_1000;

                case 2000:
                    return Solbevel.DaqSysInterface.GyroscopeFullScale.dps_2000;

                // Any other value, including 0, throws rather than falling back to a default
                // range.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }
        }

        /// <summary>
        /// Converts a GyroscopeFullScale enum value to an unsigned short value.
        /// </summary>
        /// <param name="value">The GyroscopeFullScale value to convert.</param>
        /// <returns>The ushort enum value.</returns>
        public static ushort ConvertEnumToUShort(Solbevel.DaqSysInterface.GyroscopeFullScale value)
        {
            switch (value)
            {
                case GyroscopeFullScale.dps_250:
                    return 250;

                case GyroscopeFullScale.dps_500:
                    return 500;

                case GyroscopeFullScale.dps_1000:
                    return 1000;

                case GyroscopeFullScale.dps_2000:
                    return 2000;

                // Reached by enum values outside the four named ranges, for example an integer
                // cast to GyroscopeFullScale.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }
        }

        #endregion
    }
}
