/*
 * Holds three audio settings (mixing source, speaker volume percentage and speaker on/off) as a
 * plain mutable object, with each property reading and writing its own field.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class AudioConfiguration : IAudioConfiguration
    {
        ChannelAudioMixing _audioSource;
        public ChannelAudioMixing AudioSource { get { return this._audioSource; } set { this._audioSource = value; } }

        int _speakerVolumeLevelInPercent;
        /// <summary>
        /// The setter stores any int as given; this class does not limit it to a 0–100 range.
        /// </summary>
        public int SpeakerVolumeLevelInPercent { get { return this._speakerVolumeLevelInPercent; } set { this._speakerVolumeLevelInPercent = value; } }

        bool _speakerEnabled;
        public bool SpeakerEnabled { get { return this._speakerEnabled; } set { this._speakerEnabled = value; } }
    }
}
