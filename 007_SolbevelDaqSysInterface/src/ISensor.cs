/*
 * Defines sensor control for one device: enabling, configuring and calibrating sensors by index,
 * LEDs, memory recording and reading, and RF channels. Accelerometer offset detection and
 * electrode impedance checks are each split into Start, Check and Reset calls; Check returns a
 * bool for the offset and a report array for impedance.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public interface ISensor : IDisposable
	{
		void Enable(int sensor);
		void Disable(int sensor);
		void EnableFootSw();
		void DisableFootSw();
		void DisableAllDeviceSensors();
		void Configure(ISensorConfiguration sensorConfiguration, int sensor);
		ISensorConfiguration Configuration(int sensor);

		void DetectAccelerometerOffset_Start(int sensor);
		bool DetectAccelerometerOffset_Check(int sensor);
		void DetectAccelerometerOffset_Reset();

		void CheckElectrodeImpedance_Start(int sensor);
		SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor);
		void CheckElectrodeImpedance_Reset();

		void TurnLedOn(int sensor);
		void TurnFootSwLedOn(int footSwSensor);
		void TurnAllLedsOff();

		void StartMemoryRecording(int timeOut_sec);
		void StopMemoryRecording();
		void ClearMemory(int sensor);
		void FormatMemory(int sensor);
		void StartMemoryReading();
		void StartSelectiveMemoryReading(int trial);
		void StopMemoryReading();

		void EnableSensorMemoryMode();
		void DisableSensorMemoryMode();

		void CalibrateImuOffset(int sensor);
		void CalibrateGyroOffset(int sensor);

		void SaveMPStatus(int sensor);

		void ChangeDeviceRFChannel(RFChannel rfChannel);
		void ChangeSensorsRFChannel(RFChannel rfChannel);

		/// <summary>
		/// Read-only here; changes go through ChangeDeviceRFChannel, which, unlike the IDaqSystem
		/// version, takes no device index.
		/// </summary>
		RFChannel DeviceRFChannel { get; }
	}
}
