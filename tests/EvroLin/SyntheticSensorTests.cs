using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinTests
{
	/// <summary>
	/// The synthetic settings are static in EvroLin, so every class that reads them shares this
	/// collection.
	/// </summary>
	[CollectionDefinition("EvroLinStatics")]
	public class EvroLinStaticsCollection { }

	[Collection("EvroLinStatics")]
	public class SyntheticSensorTests : IDisposable
	{
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "evrolin-" + Guid.NewGuid().ToString("N"));

		public SyntheticSensorTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		void WriteSettings(string producer, params string[] units)
		{
			File.WriteAllText(Path.Combine(m_folder, "SyntheticSensors.xml"),
				"<SensorSettings><GlobalSettings><IMUFriendlyName name=\"Sensor\"/><DataProducer name=\"" + producer + "\"/></GlobalSettings><Channels>"
				+ string.Join("", units) + "</Channels></SensorSettings>");
		}

		SensorDiscoverer Discover(int expected)
		{
			SensorDiscoverer discoverer = new SensorDiscoverer();
			Assert.Equal(expected, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_Synthetic, ConnectionInfo.CommunicationSystem.Synthetic, 0, m_folder));
			return discoverer;
		}

		Sensor Connect(ConnectionInfo info)
		{
			Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_Synthetic);
			Assert.True(sensor.Connect(info));
			return sensor;
		}

		[Fact]
		public void DiscoveryWritesTheDefaultSettingsWhenTheFileIsMissing()
		{
			SensorDiscoverer discoverer = Discover(32);

			Assert.True(File.Exists(Path.Combine(m_folder, "SyntheticSensors.xml")));
			ConnectionInfo first = discoverer.GetConnectionInfo(0);
			Assert.Equal("Sensor 01", first.GetStringID());
			Assert.Equal(Sensor.SensorModel.IXVATO_Synthetic, first.GetSensorModelType());
			Assert.Equal(ConnectionInfo.CommunicationSystem.Synthetic, first.GetCommunicationSystem());
			Assert.True(first.CheckSensorType(ConnectionInfo.SensorType.IMU));
			Assert.False(first.CheckSensorType(ConnectionInfo.SensorType.EMG));
			Assert.Equal(4, discoverer.GetConnectionInfoIndex("Sensor 05"));
			Assert.Equal(-1, discoverer.GetConnectionInfoIndex("Sensor 33"));
			Assert.Null(discoverer.GetConnectionInfo("Sensor 33"));

			// The written defaults read back as the same 32 IMU channels.
			Assert.True(Discover(32).GetConnectionInfo(31).CheckSensorType(ConnectionInfo.SensorType.IMU));
		}

		[Fact]
		public void DiscoveryTakesChannelsNamesAndTypesFromTheFile()
		{
			WriteSettings("constant",
				"<Unit channel=\"3\" available=\"yes\" friendlyName=\"Left wrist\" type=\"imu,emg\"/>",
				"<Unit channel=\"4\" available=\"no\" friendlyName=\"\" type=\"IMU\"/>",
				"<IMUUnit channel=\"7\" available=\"yes\" friendlyName=\"\" type=\"EMG\"/>",
				"<Unit channel=\"9\" available=\"yes\"/>");
			SensorDiscoverer discoverer = Discover(3);

			ConnectionInfo wrist = discoverer.GetConnectionInfo("Sensor 03");
			Assert.Equal("Left wrist", wrist.GetFriendlyNameOfDevice());
			Assert.True(wrist.CheckSensorType(ConnectionInfo.SensorType.IMU) && wrist.CheckSensorType(ConnectionInfo.SensorType.EMG));
			ConnectionInfo emg = discoverer.GetConnectionInfo(1);
			Assert.Equal("Sensor 07", emg.GetFriendlyNameOfDevice());
			Assert.False(emg.CheckSensorType(ConnectionInfo.SensorType.IMU));
			Assert.True(emg.CheckSensorType(ConnectionInfo.SensorType.EMG));
			Assert.True(discoverer.GetConnectionInfo(2).CheckSensorType(ConnectionInfo.SensorType.IMU));
			Assert.False(discoverer.GetConnectionInfo(2).CheckSensorType(ConnectionInfo.SensorType.EMG));
		}

		[Fact]
		public void AnUnreadableFileIsReplacedByTheDefaults()
		{
			WriteSettings("constant", "<Unit channel=\"1\" friendlyName=\"no availability\"/>");

			Discover(32);
			Assert.Contains("<Unit channel=\"32\" available=\"yes\"", File.ReadAllText(Path.Combine(m_folder, "SyntheticSensors.xml")));
		}

		[Fact]
		public void DiscoveryOverAnotherSystemFindsNothing()
		{
			SensorDiscoverer discoverer = new SensorDiscoverer();
			Assert.Equal(0, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_Synthetic, ConnectionInfo.CommunicationSystem.WiFi, 0, m_folder));
			Assert.Equal(0, discoverer.LookForDevices(Sensor.SensorModel.NONE, ConnectionInfo.CommunicationSystem.Synthetic, 0, m_folder));
			Assert.Equal(0, discoverer.GetNumberOfDiscoveredDevices());
		}

		[Fact]
		public void OnlyTheSensorsOwnConnectionDisconnectsIt()
		{
			WriteSettings("constant",
				"<Unit channel=\"2\" available=\"yes\" friendlyName=\"Back\" type=\"EMG\"/>",
				"<Unit channel=\"5\" available=\"yes\" friendlyName=\"\" type=\"IMU\"/>");
			SensorDiscoverer discoverer = Discover(2);
			Sensor sensor = Connect(discoverer.GetConnectionInfo(0));

			Assert.False(sensor.Disconnect(discoverer.GetConnectionInfo(1)));
			Assert.True(sensor.Disconnect(discoverer.GetConnectionInfo(0)));
			Assert.False(sensor.IsConnected());
			Assert.False(sensor.StartAcquisition(new DataStorage(1)));
		}

		[Fact]
		public void AcquisitionFillsOneBufferPerTypeOnTheSampleGrid()
		{
			WriteSettings("constant", "<Unit channel=\"1\" available=\"yes\" friendlyName=\"\" type=\"IMU\"/>");
			Sensor sensor = Connect(Discover(1).GetConnectionInfo(0));
			sensor.SetAcquisitionFreq(typeof(QuaternionData), 50);
			sensor.SetAcquisitionFreq(typeof(LocalAccelerometerData), 100);
			sensor.SetAcquisitionFreq(typeof(TemperatureData), 0);
			DataStorage storage = new DataStorage(2);
			int arrived = 0;
			storage.NewDataArrived += (s, e) => Interlocked.Increment(ref arrived);

			Assert.True(sensor.StartAcquisition(storage));
			Assert.True(Poll.Until(() => storage.HasDataFromEachType() && storage.GetLastDataIndex(typeof(QuaternionData)) >= 5, 5000));
			Assert.True(sensor.StopAcquisition());

			Assert.True(storage.HasType(typeof(LocalAccelerometerData)));
			Assert.False(storage.HasType(typeof(TemperatureData)));
			Assert.False(storage.HasType(typeof(EMGData)));
			Assert.True(storage.HasData(typeof(QuaternionData)));
			int lastQuat = storage.GetLastDataIndex(typeof(QuaternionData));
			int lastAcc = storage.GetLastDataIndex(typeof(LocalAccelerometerData));
			Assert.Equal(lastQuat + lastAcc + 2, arrived);

			QuaternionData quat = new QuaternionData();
			Assert.Equal(lastQuat, storage.GetLastData(quat));
			Assert.Equal((lastQuat + 1) * 0.02m, quat.time);
			Assert.Equal(1f, quat.w);
			LocalAccelerometerData acc = new LocalAccelerometerData();
			storage.GetData(2, acc);
			Assert.Equal(0.03m, acc.time);
			Assert.Equal(0.02m, storage.GetMaxStartingTimeForAllTypes());

			// Nothing more arrives once stopped.
			Thread.Sleep(100);
			Assert.Equal(lastQuat, storage.GetLastDataIndex(typeof(QuaternionData)));
			sensor.Disconnect();
		}

		[Theory]
		[InlineData("constant")]
		[InlineData("smooth")]
		[InlineData("rotx")]
		public void EachDataProducerGivesItsOwnSignal(string producer)
		{
			WriteSettings(producer, "<Unit channel=\"1\" available=\"yes\" friendlyName=\"\" type=\"IMU,EMG\"/>");
			Sensor sensor = Connect(Discover(1).GetConnectionInfo(0));
			Type[] types = { typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalGyroscopeData), typeof(LocalMagnetometerData),
				typeof(TemperatureData), typeof(HumidityData), typeof(BarometerData), typeof(BatteryData), typeof(EMGData) };
			foreach (Type type in types)
				sensor.SetAcquisitionFreq(type, 100);
			DataStorage storage = new DataStorage(1);
			Assert.True(sensor.StartAcquisition(storage));
			Assert.True(Poll.Until(() => storage.HasDataFromEachType() && storage.GetLastDataIndex(typeof(QuaternionData)) >= 20, 5000));
			sensor.StopAcquisition();
			sensor.Disconnect();

			QuaternionData q = new QuaternionData();
			storage.GetLastData(q);
			double half = (double)q.time * Math.PI / 4.0;
			float[] axis = { producer == "rotx" ? 1f : 0f, producer == "smooth" ? 1f : 0f, producer == "smooth" ? 0.25f : 0f };
			double norm = producer == "smooth" ? Math.Sqrt(1.0625) : 1.0;
			double sin = producer == "constant" ? 0.0 : Math.Sin(half);
			Assert.Equal(producer == "constant" ? 1.0 : Math.Cos(half), q.w, 5);
			Assert.Equal(axis[0] * sin / norm, q.x, 5);
			Assert.Equal(axis[1] * sin / norm, q.y, 5);
			Assert.Equal(axis[2] * sin / norm, q.z, 5);

			LocalAccelerometerData acc = new LocalAccelerometerData();
			storage.GetLastData(acc);
			Assert.Equal(producer == "smooth" ? 9.8 * Math.Sin((double)acc.time * Math.PI / 2.0) : 0.0, acc.y, 4);
			EMGData emg = new EMGData();
			storage.GetLastData(emg);
			if (producer == "smooth")
				Assert.InRange(emg.value, -2000f, 2000f);
			else
				Assert.Equal(10f, emg.value);
			TemperatureData temperature = new TemperatureData();
			storage.GetLastData(temperature);
			Assert.Equal(30f, temperature.value);
			BarometerData barometer = new BarometerData();
			storage.GetLastData(barometer);
			Assert.Equal(1000f, barometer.value);
		}

		[Fact]
		public void StorageKeepsTheNewestSamplesAndRefusesUnknownTypes()
		{
			DataStorage storage = new DataStorage(1);
			storage.AddBuffer(typeof(TemperatureData), 3);
			storage.AddBuffer(typeof(GPSData), 3);
			TemperatureData sample = new TemperatureData();
			for (int i = 1; i <= 6; ++i)
			{
				sample.SetTV(i, 20 + i);
				storage.AddData(sample);
			}

			// 1 s at 3 Hz keeps four slots, so index 1 now holds the sixth sample. GPS may stay empty.
			Assert.True(storage.HasDataFromEachType());
			TemperatureData read = new TemperatureData();
			storage.GetData(1, read);
			Assert.Equal(6m, read.time);
			Assert.Equal(5m, storage.GetMaxStartingTimeForAllTypes());
			Assert.Throws<ArgumentException>(() => storage.AddBuffer(typeof(TemperatureData), 3));
			Assert.Throws<KeyNotFoundException>(() => storage.AddData(new HumidityData()));
			storage.AddBuffer(typeof(HumidityData), 3);
			Assert.False(storage.HasDataFromEachType());
		}
	}
}
