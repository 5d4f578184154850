/*
 * Runs only the shared gyro and acc/mag fusion of the base class on each frame.
 */
namespace GyroSensorAPI_CS_Space {
internal class GyroCalculator_Basic:GyroCalculator_Base
{

	public  GyroCalculator_Basic():base()
		{}
		public override void ProcessConvData (ref ConvertedFrameData convData, ref ProcessedFrameData newProcessedFrameData)
		{
		this.ProcessConvData_GyroPart(ref convData, ref newProcessedFrameData);
		}

}
}
