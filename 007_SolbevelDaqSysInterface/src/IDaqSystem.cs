/*
 * Defines the top-level acquisition API an application uses: state and version information,
 * capture control, per-sensor setup and checks, sensor memory recording and reading, and RF
 * channel selection. Type, mode, version and functionality properties are lists, while sensor
 * calls take a sensor index and RF calls a device index. Progress, state changes, live data and
 * memory data are reported through the four events.
 */
using System;
using System.Collections.Generic;

namespace Solbevel.DaqSysInterface
{
	public interface IDaqSystem : IDisposable
	{
		DeviceState State { get; }
		DeviceError InitialError { get; }
		List<DeviceType> Type { get; }
		List<IDeviceDependentFunctionalities> DeviceDependentFunctionalities { get; }

		void ConfigureCapture(ICaptureConfiguration captureConfiguration);
		ICaptureConfiguration CaptureConfiguration();
		/// <summary>
		/// Takes the same period enum as ICapture.StartFromSensorADC; the sampling rate comes from
		/// ConfigureCapture instead.
		/// </summary>
		void StartCapturing(DataAvailableEventPeriod dataAvailableEventPeriod);
		void StopCapturing();
		void GenerateInternalStartTrigger();
		void GenerateInternalStopTrigger();

		List<IVersion> FirmwareVersion { get; }
		List<IVersion> HardwareVersion { get; }
		List<DeviceMode> Mode { get; }
		IExtVersion SoftwareVersion { get; }

		int InstalledSensors { get; }
		int InstalledFootSwSensors { get; }
		void EnableSensor(int sensor);
		void DisableSensor(int sensor);
		void EnableFootSwSensors();
		void DisableFootSwSensors();
		void ConfigureSensor(ISensorConfiguration sensorConfiguration, int sensor);
		ISensorConfiguration SensorConfiguration(int sensor);
		void DetectAccelerometerOffset(int sensor);
		/// <summary>
		/// Returns SensorCheckReport values, each Failed, Passed or NotExecuted.
		/// </summary>
		SensorCheckReport[] CheckElectrodeImpedance(int sensor);
		void TurnSensorLedOn(int sensor);
		void TurnAllSensorLedsOn();
		void TurnAllSensorLedsOff();

		void StartSensorMemoryRecording(int timeOut_sec);
		void StopSensorMemoryRecording();
		void ClearSensorMemory(int sensor);
		void FormatSensorMemory(int sensor);
		void StartSensorMemoryReading();
		/// <summary>
		/// Support is reported by SelectiveMemoryReadingSupported and by ISensorMemoryStatus, and
		/// DeviceError has codes for an unsupported sensor and a wrong trial number.
		/// </summary>
		void StartSensorSelectiveMemoryReading(int trial);
		void StopSensorMemoryReading();

		ISensorMemoryStatus SensorsMemoryStatus();

		void EnableSensorMemoryMode();
		void DisableSensorMemoryMode();

		ISensorInfoData[] SensorsInfoData();

		void CalibrateSensorImuOffset(int sensor);
		void CalibrateGyroscopeOffset(int sensor);

		void SaveMPStatus(int sensor);

		/// <summary>
		/// Takes a device index, unlike ISensor.DeviceRFChannel, which is a property of one device.
		/// </summary>
		RFChannel DeviceRFChannel(int device);
		void ChangeDeviceRFChannel(RFChannel rfChannel, int device);
		void ChangeSensorsRFChannel(RFChannel rfChannel, int device);

		void WriteSyncData(double data, bool absoluteValue);

		event EventHandler<ProcProgressEventArgs>                 ProcessProgressChanged;
		event EventHandler<DeviceStateChangedEventArgs>           StateChanged;
		event EventHandler<DataAvailableEventArgs>                DataAvailable;
		event EventHandler<SensorMemoryDataAvailableEventArgs>    SensorMemoryDataAvailable;
	}
}
