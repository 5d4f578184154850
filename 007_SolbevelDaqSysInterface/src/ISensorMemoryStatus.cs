/*
 * Sensor memory summary: trial count, per-trial durations in seconds, used space, remaining
 * recording time and selective-reading support.
 */
namespace Solbevel.DaqSysInterface
{
	public interface ISensorMemoryStatus
	{
		int SavedTrialsNumber { get; set; }
		int UsedMemorySpaceInPercent { get; set; }
		int ResidualRecTime_sec { get; set; }
		float[] SavedTrialsDuration_sec { get; set; }
		bool SensorSupportsSelectiveMemoryReading { get; set; }
	}
}
