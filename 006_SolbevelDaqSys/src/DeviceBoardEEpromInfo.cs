/*
 * Plain holder for six bytes of device-board EEPROM data: hardware and firmware major and minor
 * versions, a mode byte and a type byte, filled or written by Utils.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    /// <summary>
    /// DeviceBoardEEpromInfo belonging to Device Sensor data class
    /// </summary>
    public class DeviceBoardEEpromInfo : IDeviceBoardEEpromInfo
    {
        #region public methods

        public byte HwVersionMajor { get; set; }

        public byte HwVersionMinor { get; set; }

        public byte FwVersionMajor { get; set; }

        public byte FwVersionMinor { get; set; }

        public byte Mode { get; set; }

        public byte Type { get; set; }

        #endregion
    }
}
