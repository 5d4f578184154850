using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvroLin;
using EmbeddedHardwareRobotics.Tests.Gyro;
using GyroSensorAPI_space;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinDevices
{
	// IXVATO_IBS sensors through EvroLin, over the relay stand-in (stubs/IsenHubRelay) on loopback.
	[Collection("Relay")]
	public class IbsTests : IDisposable
	{
		const string Address = GyroInput.Address;
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "evrolin-ibs-" + Guid.NewGuid().ToString("N"));
		Process m_relay;
		Sensor m_sensor;

		public IbsTests()
		{
			Directory.CreateDirectory(m_folder);
			Environment.SetEnvironmentVariable("GYROSENSOR_RELAY_ADDRESS", "127.0.0.1");
			// A sensor lying flat turning about z: counts around 32768, 1000 a g.
			string[] frames = Enumerable.Range(0, 1500).Select(i => string.Join(", ", i, 32768 + i % 20, 32768, 33768,
				32768 + (int)(250 * Math.Cos(i / 100.0)), 32768 - (int)(250 * Math.Sin(i / 100.0)), 32335, 32768, 32768, 32868, 250)).ToArray();
			m_relay = GyroInput.StartRelay(GyroInput.Write(m_folder, "frames.txt", frames), "STANDIN");
		}

		public void Dispose()
		{
			if (m_sensor != null)
			{
				m_sensor.StopAcquisition();
				m_sensor.Disconnect();
			}
			GyroInput.StopRelay(m_relay);
			Directory.Delete(m_folder, true);
		}

		// What a sensor out of the factory holds: its calibration in memory (counts around 32768, 1000 a g).
		void WriteCalibrationIntoTheSensor()
		{
			string cal = Path.Combine(m_folder, "s.cal");
			File.WriteAllText(cal, "<SensorData><Version> 3.0 </Version><Ra>0.001 0 0 0 0.001 0 0 0 0.001</Ra><Ka>1 1 1</Ka><ba>32768 32768 32768</ba>" +
				"<Rg>0.1 0 0 0 0.1 0 0 0 0.1</Rg><Kg>1 1 1</Kg><bg>32768 32768 32768</bg><Rm>0.001 0 0 0 0.001 0 0 0 0.001</Rm><Km>1 1 1</Km><bm>32768 32768 32768</bm>" +
				"<Kt> 0.1 </Kt><bt> 0 </bt><Acc_Temperature_Deltas>0 0 0</Acc_Temperature_Deltas><Mag_Temperature_Deltas>0 0 0</Mag_Temperature_Deltas>" +
				"<Gyro_Temperature_Deltas>0 0 0</Gyro_Temperature_Deltas><Reference_Temperature> 250 </Reference_Temperature><Freq_temp_cal_data>0 1</Freq_temp_cal_data></SensorData>");
			GyroSensorAPI api = GyroSensorAPI.CreateGyroSensorAPI();
			api.SetCommsType(CommsType.IiSenHub);
			api.SetConnectionPort(Address);
			Assert.Equal(1, api.Connect(2000));
			Assert.True(api.WriteCalibrationParametersToSensor(cal));
			GyroSensorAPI.DeleteGyroSensorAPI(api);
		}

		SensorDiscoverer Discover()
		{
			SensorDiscoverer discoverer = new SensorDiscoverer();
			Assert.Equal(1, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IBS, ConnectionInfo.CommunicationSystem.ISenHub, 0, m_folder));
			return discoverer;
		}

		void Connect()
		{
			m_sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IBS);
			Assert.True(m_sensor.Connect(Discover().GetConnectionInfo(Address)));
		}

		// Acquires until more than 100 quaternions, and samples of every type the sensor stores, have come.
		DataStorage Acquire()
		{
			DataStorage storage = new DataStorage(10);
			Assert.True(m_sensor.StartAcquisition(storage));
			Assert.True(Poll.Until(() => storage.HasDataFromEachType() && storage.GetLastDataIndex(typeof(QuaternionData)) > 100, 20000), "timed out");
			Assert.True(m_sensor.StopAcquisition());
			return storage;
		}

		[Fact]
		public void DiscoveryNamesTheRelaySensorWithItsAlias()
		{
			File.WriteAllText(Path.Combine(m_folder, "IBSAlias.txt"), "<AliasDataList><AliasNode><Alias>Left wrist</Alias><Parameter>" + Address + "</Parameter></AliasNode></AliasDataList>");

			ConnectionInfo info = Discover().GetConnectionInfo(0);

			Assert.Equal(Address, info.GetStringID());
			Assert.Equal("Left wrist - " + Address, info.GetFriendlyNameOfDevice());
		}

		[Fact]
		public void ConnectReadsTheSensorAndSetsTheNearestRate()
		{
			Connect();

			string serial, firmware;
			Assert.True(m_sensor.CheckConnection());
			Assert.True(m_sensor.GetProperty(Sensor.SensorProperties.SerialNumber, out serial));
			Assert.Equal("STANDIN", serial);
			Assert.True(m_sensor.GetProperty(Sensor.SensorProperties.FirmwareVersion, out firmware));
			Assert.StartsWith("Stand in sensor firmware 0.0.7", firmware);
			// The serial becomes the alias in the alias file.
			Assert.Contains("<Alias>STANDIN</Alias>", File.ReadAllText(Path.Combine(m_folder, "IBSAlias.txt")));
			// The rate is set for the default calculation on the sensor, 200 Hz over a counter: 60 Hz gives 200 / 3.
			Assert.Equal(200.0 / 3, m_sensor.SetAcquisitionFreq(typeof(LocalRawAccelerometerData), 60), 6);
			Assert.Equal(200.0 / 3, m_sensor.GetAcquisitionFreq(typeof(QuaternionData)), 6);

			Assert.True(m_sensor.Disconnect());
			Assert.False(m_sensor.IsConnected());
		}

		[Fact]
		public void StartWithoutCalibrationInTheSensorFails()
		{
			Connect();
			Assert.False(m_sensor.StartAcquisition(new DataStorage(5)));
		}

		[Fact]
		public void AcquiresOnTheSensorAtTheRateSetAndOnTheClientEveryType()
		{
			WriteCalibrationIntoTheSensor();
			Connect();
			// The default, calculation on the sensor: the rate is set for it, and only quaternions come.
			Assert.Equal(100, m_sensor.SetAcquisitionFreq(typeof(QuaternionData), 100));
			DataStorage storage = Acquire();
			Assert.Equal(100, m_sensor.GetAcquisitionFreq(typeof(QuaternionData)));
			QuaternionData q = new QuaternionData();
			storage.GetData(20, q);
			// The sensor lies flat, its accelerometer at most 19 counts off its Z axis.
			Assert.InRange(q.w, 0.9999f, 1f);
			Assert.InRange(q.y, -0.01f, 0.0001f);
			Assert.False(storage.HasType(typeof(LocalRawAccelerometerData)));

			Assert.True(m_sensor.SetProperty(Sensor.SensorProperties.PerformCalculationOnClient, true));
			storage = Acquire();
			LocalRawAccelerometerData raw = new LocalRawAccelerometerData();
			LocalAccelerometerData acc = new LocalAccelerometerData();
			LocalGyroscopeData gyro = new LocalGyroscopeData();
			storage.GetData(100, raw);
			storage.GetData(100, acc);
			storage.GetData(100, gyro);
			storage.GetData(100, q);
			Assert.Equal(33768f, raw.z);
			// Converted with the sensor's own calibration, so gravity, the turn rate in deg/s (100
			// counts at 10 a deg/s) and the orientation are there.
			Assert.True(acc.z > 0);
			Assert.Equal(10.0, gyro.z, 4);
			Assert.Equal(1.0, Math.Sqrt(q.w * q.w + q.x * q.x + q.y * q.y + q.z * q.z), 3);
			Assert.Equal(9, new[] { typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalGyroscopeData), typeof(LocalMagnetometerData),
				typeof(TemperatureData), typeof(LocalRawAccelerometerData), typeof(LocalRawGyroscopeData), typeof(LocalRawMagnetometerData),
				typeof(RawTemperatureData) }.Count(storage.HasData));
		}
	}
}
