/*
 * Defines one connected device: state, last error, mode, type and sensor counts, its capture,
 * sensor and utility subsystems, and versions. DeviceRemoved and DeviceAttached take the CyUSB
 * device list and a device index, and report through a ref flag.
 */
using System;
using CyUSB;

namespace Solbevel.DaqSysInterface
{
	public interface IDevice : IDisposable
	{
		DeviceState State { get; }
		DeviceError Error { get; }
		DeviceMode Mode { get; }
		DeviceType Type { get; }

		int InstalledSensors { get; }
		int InstalledFootSwSensors { get; }

		ICapture   Capture   { get; }		
		ISensor    Sensor    { get; }		
		IUtils     Utils     { get; }
		IVersion   FirmwareVersion { get; }
		IVersion   HardwareVersion { get; }

		void DeviceRemoved  (USBDeviceList usbDevice, int deviceReq, ref bool deviceEnabled);
		void DeviceAttached (USBDeviceList usbDevice, int deviceReq, ref bool deviceEnabled);

		event EventHandler<DeviceStateChangedEventArgs> StateChanged;
	}
}
