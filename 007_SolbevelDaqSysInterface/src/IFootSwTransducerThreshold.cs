/*
 * Per-transducer thresholds as doubles, named like IFootSwTransducerEnabled.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IFootSwTransducerThreshold
	{
		double T_A { get; set; }
		double T_1 { get; set; }
		double T_5 { get; set; }
		double T_T { get; set; }
	}
}
