/*
 * Device utilities that read and write board EEPROM info and update FPGA firmware.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public interface IUtils : IDisposable
	{
		void UpdateDeviceBoardEEPROMInfo(IDeviceBoardEEpromInfo eepromInfo);
		IDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo();

		void UpdateFPGAFirmware();
	}
}
