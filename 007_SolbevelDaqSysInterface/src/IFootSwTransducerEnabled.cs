/*
 * One enable flag per foot-switch transducer; the capture configuration holds an A and a B set.
 */
namespace Solbevel.DaqSysInterface
{
	public interface IFootSwTransducerEnabled
	{
		bool T_A { get; set; }
		bool T_1 { get; set; }
		bool T_5 { get; set; }
		bool T_T { get; set; }
	}
}
