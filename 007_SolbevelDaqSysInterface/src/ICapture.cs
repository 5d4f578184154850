/*
 * Defines a device's capture subsystem: live acquisition from sensor ADCs and readback of sensor
 * memory, each with its own start and stop calls, plus configuration, memory status, sensor info,
 * sync-data writes and internal trigger control. Live batches arrive through DataAvailable and
 * memory readback through SensorMemoryDataAvailable, and owners must dispose it.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public interface ICapture : IDisposable
	{
		void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod, bool changeDeviceState);
		void StopFromSensorADC(bool changeDeviceState);
		void StartFromSensorMemory(bool isFromRestartCall, bool isMemorySelectiveReading, int memorySelectiveTrial);
		void StopFromSensorMemory(bool isFromRestartCall);

		ISensorMemoryStatus SensorsMemoryStatus();
		ISensorInfoData[] SensorsInfoData();

		void Configure(ICaptureConfiguration captureConfiguration);
		ICaptureConfiguration Configuration();

		void TurnInternalTrigger_ON();
		void TurnInternalTrigger_OFF();

		void WriteSyncData(double data, bool absoluteValue);

		event EventHandler<DataAvailableEventArgs> DataAvailable;
		event EventHandler<SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
	}
}
