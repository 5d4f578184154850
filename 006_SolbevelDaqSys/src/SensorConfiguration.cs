using Solbevel.DaqSysInterface;
using IxviRo.Shared.Definitions;

namespace Solbevel.DaqSys
{
    /// <summary>
    /// Sensor configuration data class
    /// </summary>
    public class SensorConfiguration : ISensorConfiguration
    {
        /// <summary>Sensor type</summary>
        public SensorType SensorType {get; set;}

        /// <summary>Accelerometer full scale</summary>
        public AccelerometerFullScale AccelerometerFullScale { get; set; }

        /// <summary>
        /// Gyroscope full scale
        /// </summary>
        public GyroscopeFullScale GyroscopeFullScale { get; set; }

    }

}
