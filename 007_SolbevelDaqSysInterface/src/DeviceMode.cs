/*
 * Enumerates device roles; Undefined is 0, the default of an unset field.
 */
namespace Solbevel.DaqSysInterface
{
	public enum DeviceMode : int { Undefined = 0, Master, Slave, MasterSlave };

}
