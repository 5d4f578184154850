/*
 * Per-sensor type and full-scale settings used by ConfigureSensor and SensorConfiguration.
 */
using IxviRo.Shared.Definitions;

namespace Solbevel.DaqSysInterface
{
	public interface ISensorConfiguration
	{
		SensorType SensorType { get; set; }
		AccelerometerFullScale AccelerometerFullScale { get; set; }
		GyroscopeFullScale GyroscopeFullScale { get; set; }
	}
}
