/*
 * Has the same six byte properties as IDeviceBoardEEpromInfo without sharing a base interface.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IDeviceInfo
	{
		byte HwVersionMajor { get; set; }
		byte HwVersionMinor { get; set; }

		byte FwVersionMajor { get; set; }
		byte FwVersionMinor { get; set; }

		byte Mode { get; set; }

		byte Type { get; set; }
	}
}
