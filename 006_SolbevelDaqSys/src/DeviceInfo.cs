/*
 * Property bag for the device's hardware and firmware version numbers plus mode and type, each a
 * single byte.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    internal class DeviceInfo : IDeviceInfo
    {
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
    }
}
