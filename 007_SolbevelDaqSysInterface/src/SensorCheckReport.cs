/*
 * Results of impedance checks; Failed is 0, so array entries never set read as Failed.
 */
namespace Solbevel.DaqSysInterface
{
	public enum SensorCheckReport : int { Failed = 0, Passed, NotExecuted };
}
