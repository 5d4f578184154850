/*
 * Property bag for a sensor's T and N firmware versions, its hardware version and an availability
 * flag.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    internal class SensorInfoData : ISensorInfoData
    {
        public IVersion FirmwareVersion_T { get; set; }
        public IVersion FirmwareVersion_N { get; set; }
        public IVersion HardwareVersion { get; set; }
        public bool InfoAvailable { get; set; }
    }
}
