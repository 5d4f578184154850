using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    internal static class CaptureConfigurationConverter
    {
        /// <summary>
        /// Clears the first 38 bytes of deviceConfig and sets the sampling rate bits. deviceConfig
        /// must hold at least 38 bytes. The buffer is already cleared when an unsupported rate
        /// returns an error.
        /// </summary>
        internal static DeviceError EncodeParameters(ICaptureConfiguration captureConfiguration, byte[] deviceConfig)
        {
            for (int i = 0; i < 38; i++)
            {
                deviceConfig[i] = 0;
            }

            switch (captureConfiguration.SamplingRate)
            {
                case SamplingRate.Hz_2000:
                    {
                        // Hz_2000 is stored as value 2 in the low two bits of byte 2, the
                        // same bits DecodeParameters masks with 3.
                        deviceConfig[2] |= 2;
                        break;
                    }
                default:
                    {
                        return DeviceError.WrongCaptureConfigurationSamplingRate;
                    }
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Reads only the sampling rate from byte 2. On an unknown value the configuration is left
        /// unchanged and WrongCaptureConfigurationSamplingRateFromDevice is returned.
        /// </summary>
        internal static DeviceError DecodeParameters(ICaptureConfiguration captureConfiguration, byte[] deviceConfig)
        {
            byte configByte = deviceConfig[2];
            // Only bits 0 and 1 carry the rate. For example, byte 0x06 gives 6 & 3 = 2, which is
            // Hz_2000.
            int settingVal = configByte & 3;

            switch (settingVal)
            {
                case 2:
                    {
                        captureConfiguration.SamplingRate = SamplingRate.Hz_2000;
                        break;
                    }
                default:
                    {
                        return DeviceError.WrongCaptureConfigurationSamplingRateFromDevice;
                    }
            }
            return DeviceError.Success;
        }
    }
}
