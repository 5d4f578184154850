/*
 * Sensor kinds in a separate shared namespace; UNKNOWN_SENSOR is last, so inserting a kind before
 * it shifts its value.
 */
namespace IxviRo.Shared.Definitions
{
	public enum SensorType : int
	{
		EMG_SENSOR = 0,                       // 0
		INERTIAL_SENSOR,     	    		  // 1
		ANALOG_GP_SENSOR,                     // 2
		FSW_SENSOR,                           // 3
		UNKNOWN_SENSOR                        // 4
	};
}
