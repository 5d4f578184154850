/*
 * Holds the capture settings passed to ConfigureCapture and returned by CaptureConfiguration:
 * sampling rate, external trigger, IMU acquisition type, foot-switch protocol, and foot-switch
 * enables and thresholds kept separately for sides A and B.
 */
namespace Solbevel.DaqSysInterface
{
	public interface ICaptureConfiguration
	{
		SamplingRate SamplingRate { get; set; }

		bool ExternalTriggerEnabled { get; set; }
		int ExternalTriggerActiveLevel { get; set; }
		
		IFootSwTransducerEnabled FootSwATransducerEnabled { get; set; }
		IFootSwTransducerEnabled FootSwBTransducerEnabled { get; set; }
		
		IFootSwTransducerThreshold FootSwATransducerThreshold { get; set; }
		IFootSwTransducerThreshold FootSwBTransducerThreshold { get; set; }

		FootSwProtocol FootSwProtocol { get; set; }

		ImuAcqType IMU_AcqType { get; set; }
	}
}
