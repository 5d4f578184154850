/*
 * Read-only flags for the optional features a device supports; IDaqSystem exposes one per device.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IDeviceDependentFunctionalities
	{
		bool RfFrequencySettingSupported { get; }
		bool SelectiveMemoryReadingSupported { get; }
		bool FromSensorInfoReadingSupported { get; }
		bool GyroscopeOffsetCalibSupported { get; }
		bool MPLStatusSavingSupported { get; }
	}
}
