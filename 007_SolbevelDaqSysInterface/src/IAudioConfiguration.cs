/*
 * Groups the audio source, speaker volume percentage and speaker on/off settings.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IAudioConfiguration
	{
		ChannelAudioMixing AudioSource { get; set; }
		int SpeakerVolumeLevelInPercent { get; set; }
		bool SpeakerEnabled { get; set; }
	}
}
