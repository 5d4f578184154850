/*
 * Enumerates states reported by State and StateChanged; NotConnected is 0.
 */
namespace Solbevel.DaqSysInterface
{
	public enum DeviceState : int
	{
		NotConnected = 0,
		Initializing,
		CommunicationError,
		InitializingError,
		UpdatingFirmware,
		Idle,
		Capturing ,
		ReadingSensorMemory
	}
}
