/*
 * Lists the gyroscope full-scale choices, valued 0 to 3 in declared order.
 */
namespace Solbevel.DaqSysInterface
{
	public enum GyroscopeFullScale : int { dps_250 = 0, dps_500, dps_1000, dps_2000 };
}
