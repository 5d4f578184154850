/*
 * Enumerates device types; Undefined is 0, the default of an unset field.
 */
namespace Solbevel.DaqSysInterface
{
	public enum DeviceType : int { Undefined = 0, Solbevel, SolbevelLight };

}
