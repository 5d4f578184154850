/*
 * Settable record of a sensor memory's saved trials, usage percentage, remaining recording time
 * and per-trial durations.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
	class SensorMemoryStatus : ISensorMemoryStatus
	{
		public int SavedTrialsNumber { get; set; }
		public int UsedMemorySpaceInPercent { get; set; }
		public int ResidualRecTime_sec { get; set; }
		public float[] SavedTrialsDuration_sec { get; set; }
		public bool SensorSupportsSelectiveMemoryReading { get; set; } 
	}
}
