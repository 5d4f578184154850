/*
 * Foot-switch protocols chosen through ICaptureConfiguration.FootSwProtocol, valued 0 to 2.
 */
namespace Solbevel.DaqSysInterface
{
	public enum FootSwProtocol : int { FullFoot = 0, HalfFoot, QuarterFoot };
}
