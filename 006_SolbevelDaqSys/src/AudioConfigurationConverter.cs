using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    internal class AudioConfigurationConverter
    {
        /// <summary>
        /// Encode audio configuration parameters to the configration array, that can be transferred via USB.
        /// </summary>
        /// <param name="audioConfig">parameters to encode.</param>
        /// <param name="deviceAudioConfig">buffer, where the encoded configuration will be stored.</param>
        /// <returns>DeviceError.Success if OK, any another value in case of error conversion occured.</returns>
        internal static DeviceError EncodeParameters(IAudioConfiguration audioConfig, byte[] deviceAudioConfig)
        {		
            // The first 38 bytes are cleared before validation, so on any error return the buffer
            // holds zeros rather than stale settings; the buffer must be at least 38 bytes long.
            for (int i = 0; i < 38; i++)
            {	
                deviceAudioConfig[i]= 0;
            }

            // Validate the parameters
            if (audioConfig.SpeakerVolumeLevelInPercent > 100 || audioConfig.SpeakerVolumeLevelInPercent < 0)
            {
                return DeviceError.WrongAudioConfigurationSpeakerLevel;
            }
		
            switch (audioConfig.AudioSource)
            {
                case ChannelAudioMixing.UsbInput:
                    // Bits 2-3 hold the source code: 0x04 USB input, 0x08 channel 1, 0x0C channel
                    // 2; 0x00 is never written.
                    deviceAudioConfig[0] |= 0x04;
                    break;
                case ChannelAudioMixing.Channel_1:
                    deviceAudioConfig[0] |= 0x08;
                    break;
                case ChannelAudioMixing.Channel_2:
                    deviceAudioConfig[0] |= 0x0C;
                    break;
                default:
                    return DeviceError.WrongAudioConfigurationSource;
            }

            if (audioConfig.SpeakerEnabled)
            {
                // Bit 4 is the speaker-enable flag, independent of the source bits.
                deviceAudioConfig[0] |= 0x10;
            }
		
            // Validation above keeps this within 0..100, so the cast to byte loses nothing; for
            // example 75 percent is stored as 0x4B.
            deviceAudioConfig[1] = (byte)audioConfig.SpeakerVolumeLevelInPercent;
		
            return DeviceError.Success;
        }

        /// <summary>
        /// Decode the configurations array to the audio configuration parameters.
        /// </summary>
        /// <param name="audioConfig">parsed the parameters in this class.</param>
        /// <param name="deviceAudioConfig">array with encoded audio configuration parameters, trasfererred from device.</param>
        /// <returns>DeviceError.Success if OK, any another value in case of error conversion occured.</returns>
        internal static DeviceError DecodeParameters(IAudioConfiguration audioConfig, byte[] deviceAudioConfig)
        {
            byte config = deviceAudioConfig[0];

            // Only bits 2-3 select the source; a value of 0x00 there is rejected, so a zeroed
            // buffer does not decode.
            switch ((config & 0x0C))
            {
                case 0x04:
                    audioConfig.AudioSource = ChannelAudioMixing.UsbInput;
                    break;
                case 0x08:
                    audioConfig.AudioSource = ChannelAudioMixing.Channel_1;
                    break;
                case 0x0C:
                    audioConfig.AudioSource = ChannelAudioMixing.Channel_2;
                    break;
                default:
                    return DeviceError.WrongAudioConfigurationSourceFromDevice;
            }
		
            audioConfig.SpeakerEnabled = ((config & 0x10) != 0);
		
            // The volume byte is taken as sent and is not range-checked here, so values above 100
            // pass through.
            audioConfig.SpeakerVolumeLevelInPercent = deviceAudioConfig[1];
		
            return DeviceError.Success;
        }
    }
}
