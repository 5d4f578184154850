/*
 * Enumerates the sampling rate and data-available event period choices, each starting at 0.
 */
namespace Solbevel.DaqSysInterface
{

	public enum SamplingRate : int { Hz_2000 = 0 };
	
	public enum DataAvailableEventPeriod : int { ms_100 = 0, ms_50, ms_25, ms_10 };

}
