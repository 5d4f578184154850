namespace Solbevel.DaqSysInterface
{
	/// <summary>
	/// Values of ICaptureConfiguration.ExternalTriggerActiveLevel: the trigger edge that counts.
	/// </summary>
	public enum ExternalTriggerActiveLevel : int { TriggerDown = 0, TriggerUp = 1 };
}
