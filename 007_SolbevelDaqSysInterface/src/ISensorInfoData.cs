/*
 * Per-sensor firmware and hardware versions with an InfoAvailable flag, returned as an array.
 */
namespace Solbevel.DaqSysInterface
{
	public interface ISensorInfoData
	{
		IVersion FirmwareVersion_T { get; set; }
		IVersion FirmwareVersion_N { get; set; }
		IVersion HardwareVersion { get; set; }
		bool InfoAvailable { get; set; }
	}
}
