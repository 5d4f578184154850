/*
 * Lists the accelerometer full-scale choices, valued 0 to 3 in declared order.
 */
namespace Solbevel.DaqSysInterface
{
	public enum AccelerometerFullScale : int { g_2 = 0, g_4, g_8, g_16 };
}
