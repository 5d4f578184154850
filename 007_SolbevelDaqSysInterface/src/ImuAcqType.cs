/*
 * IMU acquisition modes chosen by ICaptureConfiguration.IMU_AcqType; RawData is 0, the default.
 */
namespace Solbevel.DaqSysInterface
{
	public enum ImuAcqType : int
	{
			RawData = 0,           // 0
			Fused9xData_142Hz,     // 1
			Fused6xData_284Hz,     // 2
			Fused9xData_71Hz,      // 3
			Fused6xData_142Hz,     // 4
			Mixed6xData_142Hz      // 5
	};
}
