/*
 * Eight RF channels, RFChannel_0 through RFChannel_7, with values 0 to 7.
 */
namespace Solbevel.DaqSysInterface
{
	public enum RFChannel : int
	{
		RFChannel_0 = 0,
		RFChannel_1,
		RFChannel_2,
		RFChannel_3,
		RFChannel_4,
		RFChannel_5,
		RFChannel_6,
		RFChannel_7
	}
}
