/*
 * Calculator that skips all processing and returns a zeroed result for every frame.
 */
namespace GyroSensorAPI_CS_Space {
internal class GyroCalculator_NoCalculation:GyroCalculator_Base
{
	
	public GyroCalculator_NoCalculation()
	{
	
	}
	

	public override void ProcessConvData(ref ConvertedFrameData convData, ref ProcessedFrameData newProcessedFrameData)
	{
		newProcessedFrameData.MakeZero();
		

		return;
		
	}
	
	
}
}
