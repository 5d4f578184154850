/*
 * Enumerates audio mixing sources, valued 0 to 3 in declared order.
 */
namespace Solbevel.DaqSysInterface
{
	public enum ChannelAudioMixing : int { Channel_1 = 0, Channel_2, Channels_1_2, UsbInput };
}
