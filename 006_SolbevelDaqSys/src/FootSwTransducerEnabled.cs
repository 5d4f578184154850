/*
 * Holds four independent, settable on/off flags, one per foot-switch transducer.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
	public class FootSwTransducerEnabled : IFootSwTransducerEnabled
	{
		public bool T_A { get; set; }
		public bool T_1 { get; set; }
		public bool T_5 { get; set; }
		public bool T_T { get; set; }
	}
}
