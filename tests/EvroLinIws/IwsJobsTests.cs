using System;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinIws
{
	// IXVATO_IWS sensors through EvroLin on the stand-in IMU (OSC over UDP on loopback).
	[Collection("Udp9000")]
	public class IwsJobsTests : IDisposable
	{
		readonly IwsStandIns m_standIns = new IwsStandIns();

		public void Dispose()
		{
			m_standIns.Dispose();
		}

		/// <summary>
		/// Fills a new instance with the latest stored sample of T's type; the new() constraint
		/// lets it create the instance.
		/// </summary>
		static T Last<T>(DataStorage storage) where T : SensorData, new()
		{
			T data = new T();
			storage.GetLastData(data);
			return data;
		}

		[Fact]
		public void DiscoveryFindsEachStandInOverUdpAndNothingOverUsb()
		{
			// IDs come back in Start's "name - serial" form, for example "IWS-B - S9202".
			string a = m_standIns.Start(21, 9201, "IWS-A");
			string b = m_standIns.Start(22, 9202, "IWS-B");
			SensorDiscoverer discoverer = new SensorDiscoverer();

			Assert.True(discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.WiFi, 1000) >= 2);
			ConnectionInfo info = discoverer.GetConnectionInfo(b);
			Assert.Equal(b, info.GetFriendlyNameOfDevice());
			Assert.Equal(ConnectionInfo.CommunicationSystem.WiFi, info.GetCommunicationSystem());
			Assert.True(discoverer.GetConnectionInfoIndex(a) >= 0);
			Assert.Equal(0, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.USB, 300));
			discoverer.QuitSearch();
			Assert.Equal(0, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.Bluetooth));
		}

		[Fact]
		public void ConnectReadsAndWritesNameAndWifiPropertiesThenDisconnects()
		{
			string id = m_standIns.Start(23, 9203, "IWS-C");
			Sensor sensor = m_standIns.Connect(id);
			string value;
			bool client;

			Assert.True(sensor.IsConnection(id));
			Assert.True(sensor.GetProperty(Sensor.SensorProperties.SerialNumber, out value));
			// The serial is "S" followed by the port that Start was given.
			Assert.Equal("S9203", value);
			Assert.True(sensor.SetProperty(Sensor.SensorProperties.FriendlyName, "Left wrist"));
			sensor.GetProperty(Sensor.SensorProperties.FriendlyName, out value);
			Assert.Equal("Left wrist", value);
			Assert.True(sensor.SetProperty(Sensor.SensorProperties.WiFi_SSID, "lab"));
			Assert.True(sensor.SetProperty(Sensor.SensorProperties.WiFi_Key, "secret"));
			sensor.GetProperty(Sensor.SensorProperties.WiFi_SSID, out value);
			Assert.Equal("lab", value);
			Assert.True(sensor.GetProperty(Sensor.SensorProperties.WiFi_ModeClient, out client) && client);
			Assert.True(sensor.SetProperty(Sensor.SensorProperties.WiFi_ModeClient, false));
			Assert.True(sensor.GetProperty(Sensor.SensorProperties.WiFi_ModeClient, out client) && !client);
			Assert.True(sensor.SetProperty(Sensor.SensorProperties.IgnoreMagnetometer, true));
			Assert.True(sensor.GetProperty(Sensor.SensorProperties.IgnoreMagnetometer, out client) && client);

			Assert.True(sensor.Disconnect(sensor.GetConnectionInfo()));
			Assert.False(sensor.IsConnected());
			// Once disconnected, property reads fail.
			Assert.False(sensor.GetProperty(Sensor.SensorProperties.FriendlyName, out value));
		}

		[Fact]
		public void EveryTypeStreamsAtItsSendRateIntoTheStorage()
		{
			Sensor sensor = m_standIns.Connect(m_standIns.Start(24, 9204, "IWS-D"));
			Type[] types = { typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalGyroscopeData), typeof(LocalMagnetometerData),
				typeof(BarometerData), typeof(HumidityData), typeof(BatteryData), typeof(RssiData), typeof(AnalogueInput8Data) };
			foreach (Type type in types)
				Assert.Equal(50, sensor.SetAcquisitionFreq(type, 50));
			DataStorage storage = new DataStorage(5);

			Assert.True(sensor.StartAcquisition(storage));
			// The poll's result is not asserted; the range check below catches a timeout, and 200
			// bounds the count at 50 Hz.
			Poll.Until(() => types.All(t => storage.HasData(t) && storage.GetLastDataIndex(t) >= 20), 3000);
			Assert.True(sensor.StopAcquisition());
			Assert.All(types, t => Assert.InRange(storage.GetLastDataIndex(t), 20, 200));
			QuaternionData q = new QuaternionData();
			storage.GetData(1, q);
			// The input's second quaternion (0.7071, 0.7071, 0, 0) is expected with x negated.
			Assert.Equal(new[] { 0.7071f, -0.7071f, 0f, 0f }, new[] { q.w, q.x, q.y, q.z });
			LocalAccelerometerData acc = new LocalAccelerometerData();
			storage.GetData(1, acc);
			// The input's second sensors row gives 0.5 g on x and 1 g on z; with 9.81 per g this
			// becomes x = -4.905 and y = -9.81.
			Assert.Equal(new[] { -4.905f, -9.81f, 0f }, new[] { acc.x, acc.y, acc.z });
			LocalMagnetometerData mag = Last<LocalMagnetometerData>(storage);
			// The magnetometer input (10, 20, 30) is expected as (-10, -30, 20).
			Assert.Equal(new[] { -10f, -30f, 20f }, new[] { mag.x, mag.y, mag.z });
			Assert.Equal(0.8f, Last<AnalogueInput8Data>(storage).values[7]);
			Assert.Equal(90f, Last<BatteryData>(storage).value);
			Assert.True(Last<QuaternionData>(storage).time > 3.8e9m);
			Assert.False(sensor.HasAcquisitionAutoStopped());
		}

		[Fact]
		public void InertialKindsShareTheFastestRateAskedAndEmgIsRefused()
		{
			Sensor sensor = m_standIns.Connect(m_standIns.Start(21, 9210, "IWS-G"));

			Assert.Equal(50, sensor.SetAcquisitionFreq(typeof(LocalAccelerometerData), 50));
			// The accelerometer and gyroscope share the fastest rate asked for, so asking 25 for
			// the gyroscope leaves both at 50.
			Assert.Equal(25, sensor.SetAcquisitionFreq(typeof(LocalGyroscopeData), 25));
			Assert.Equal(50, sensor.GetAcquisitionFreq(typeof(LocalGyroscopeData)));
			Assert.Equal(0, sensor.SetAcquisitionFreq(typeof(LocalAccelerometerData), 0));
			// With the accelerometer set to 0, only the gyroscope's 25 is left, and the barometer
			// reports 25 too.
			Assert.Equal(25, sensor.GetAcquisitionFreq(typeof(BarometerData)));
			Assert.False(sensor.CanAcquire(typeof(EMGData)));
			Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(EMGData), 50));
		}

		[Fact]
		public void GpsLinesComeThroughTheAuxiliarySerialAtOneHz()
		{
			Sensor sensor = m_standIns.Connect(m_standIns.Start(25, 9205, "IWS-E"));
			// GPS is refused at 50 Hz and is accepted only at 1 Hz.
			Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(GPSData), 50));
			Assert.Equal(1, sensor.SetAcquisitionFreq(typeof(GPSData), 1));
			Assert.Equal(1, sensor.GetAcquisitionFreq(typeof(GPSData)));
			DataStorage storage = new DataStorage(5);

			Assert.True(sensor.StartAcquisition(storage));
			Poll.Until(() => storage.HasData(typeof(GPSData)), 3000);
			sensor.StopAcquisition();
			GPSData gps = Last<GPSData>(storage);
			// GPGGA 4807.038,N gives 48 + 7.038/60 degrees; 01131.000,W gives -(11 + 31/60); the
			// altitude is 545.4 + 46.9 = 592.3.
			Assert.Equal(48 + 7.038 / 60, gps.x, 4);
			Assert.Equal(-(11 + 31.0 / 60), gps.y, 4);
			Assert.Equal(592.3, gps.z, 3);
		}

		[Fact]
		public void CalibrationAndHeartbeatAnswerUntilTheDeviceIsGone()
		{
			Sensor sensor = m_standIns.Connect(m_standIns.Start(26, 9206, "IWS-F"));

			Assert.False(sensor.RequiresCalibration());
			// Gyro offset compensation is refused and marks nothing as calibrated; magnetometer
			// calibration is accepted.
			Assert.False(sensor.Calibrate(Sensor.CalibrationType.GyroOffsetCompensation));
			Assert.False(sensor.HasBeenCalibrated());
			Assert.True(sensor.Calibrate(Sensor.CalibrationType.MagnetometerCalibration));
			Assert.True(sensor.HasBeenCalibrated());
			Assert.True(sensor.CheckConnection());

			m_standIns.Stop(0);
			Assert.False(sensor.CheckConnection());
		}
	}
}
