/*
 * Drives the IWS2 library from one text recording that declares sensors by name and link, then
 * lists timestamped readings per sensor and kind. Connect writes the recording, discovers the WiFi
 * sensors and connects one by name. Acquire starts streaming into a DataStorage and waits for
 * enough readings of one type plus data of each type. It then stops and returns every stored
 * reading of that type. The tests cover discovery per link, per-sensor storage, the rates the
 * library applies and alignment calibration.
 */
using System;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Native
{
    [Collection("Native")]
    public class IWS2Tests
    {
        // Frames start at 0.3 s, well after the manager's worker has taken its starting point.
        const string Recording = @"sensor S1 wifi
sensor S2 wifi
sensor U1 usb
S1 quat 300000 0.7071068 0 0 0.7071068
S1 quat 310000 1 0 0 0
S1 quat 320000 0 0 0 1
S2 quat 300000 0 1 0 0
S2 quat 310000 0 1 0 0
S2 quat 320000 0 1 0 0
S1 acc 300000 0.1 0.2 9.8
S1 acc 320000 0.2 0.3 9.7
S1 mag 300000 30 0 -20
S1 temp 300000 31.5
S1 batt 300000 88
S1 rssi 300000 -40
";
        /// <summary>
        /// Holds one type per kind of reading in the recording: quat, acc, mag, temp, batt and
        /// rssi.
        /// </summary>
        static readonly Type[] Types = { typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalMagnetometerData), typeof(TemperatureData), typeof(BatteryData), typeof(RssiData) };

        static Sensor Connect(string name)
        {
            NativeInput.Use("XIO_IWS2_INPUT", Recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, 0);
            Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2);
            Assert.True(sensor.Connect(discoverer.GetConnectionInfo(name)));
            return sensor;
        }

        static T[] Acquire<T>(Sensor sensor, DataStorage storage, int count) where T : SensorData, new()
        {
            Assert.True(sensor.StartAcquisition(storage));
            // GetLastDataIndex is zero-based, hence the +1. Waiting also for HasDataFromEachType
            // puts the other types in storage before tests read them. The sensor is stopped before
            // arrived is checked, so a timed-out wait does not leave it streaming.
            bool arrived = Poll.Until(() => storage.GetLastDataIndex(typeof(T)) + 1 >= count && storage.HasDataFromEachType(), 3000);
            Assert.True(sensor.StopAcquisition());
            Assert.True(arrived);
            // Reads every stored entry of T, which may be more than count.
            return Enumerable.Range(0, storage.GetLastDataIndex(typeof(T)) + 1).Select(i => { T d = new T(); storage.GetData(i, d); return d; }).ToArray();
        }

        [Fact]
        public void Discover_ListsTheSensorsOfTheLinkByName()
        {
            NativeInput.Use("XIO_IWS2_INPUT", Recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            // Only sensors on the given link are counted, in recording order.
            Assert.Equal(2, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, 0));
            Assert.Equal(new[] { "S1", "S2" }, new[] { discoverer.GetConnectionInfo(0).GetStringID(), discoverer.GetConnectionInfo(1).GetStringID() });
            Assert.Equal(1, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.USB, 0));
            // U1 at index 0 shows the USB lookup's list does not keep S1 and S2 ahead of it.
            Assert.Equal(0, discoverer.GetConnectionInfoIndex("U1"));
        }

        [Fact]
        public void Discover_FindsNoSensorWithoutARecording()
        {
            NativeInput.Use("XIO_IWS2_INPUT", "");
            Assert.Equal(0, new SensorDiscoverer().LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, 0));
        }

        [Fact]
        public void Acquire_StoresEveryTypeOfTheConnectedSensorWithTheLibraryTimestamps()
        {
            Sensor sensor = Connect("S1");
            foreach (Type type in Types)
                Assert.Equal(400, sensor.SetAcquisitionFreq(type, 400));
            DataStorage storage = new DataStorage(2);

            QuaternionData[] q = Acquire<QuaternionData>(sensor, storage, 3);

            Assert.Equal(new[] { 0.3m, 0.31m, 0.32m }, q.Select(d => d.time));
            // These are S1's three quaternions in order, and w is the first value of each.
            Assert.Equal(new[] { 0.7071068f, 1, 0 }, q.Select(d => d.w));
            LocalAccelerometerData acc = new LocalAccelerometerData();
            storage.GetData(1, acc);
            // Index 1 is S1's second acc line, at 320000.
            Assert.Equal((0.32m, 0.3f), (acc.time, acc.y));
            TemperatureData temp = new TemperatureData();
            storage.GetLastData(temp);
            // Temperature has one reading, so the last one is at 0.3.
            Assert.Equal((0.3m, 31.5f), (temp.time, temp.value));
            Assert.True(sensor.Disconnect());
            Assert.False(sensor.IsConnected());
            // After disconnecting, the rate query answers -1.
            Assert.Equal(-1, sensor.GetAcquisitionFreq(typeof(QuaternionData)));
        }

        [Fact]
        public void Acquire_TwoSensorsEachKeepOnlyTheirOwnReadings()
        {
            NativeInput.Use("XIO_IWS2_INPUT", Recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, 0);
            Sensor[] sensors = { Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2), Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2) };
            DataStorage[] storages = { new DataStorage(2), new DataStorage(2) };
            for (int i = 0; i < 2; i++)
            {
                // Discovery order puts S1 at index 0 and S2 at index 1.
                sensors[i].Connect(discoverer.GetConnectionInfo(i));
                sensors[i].SetAcquisitionFreq(typeof(QuaternionData), 400);
                Assert.True(sensors[i].StartAcquisition(storages[i]));
            }
            bool arrived = Poll.Until(() => storages.All(s => s.GetLastDataIndex(typeof(QuaternionData)) == 2), 3000);
            sensors[0].StopAcquisition();
            sensors[1].StopAcquisition();
            Assert.True(arrived);

            QuaternionData q = new QuaternionData();
            for (int i = 0; i < 3; i++)
            {
                storages[1].GetData(i, q);
                // Every S2 quaternion is 0 1 0 0, so x is 1, while x is 0 in all of S1's. One
                // object is reused to read both storages.
                Assert.Equal(1, q.x);
                storages[0].GetData(i, q);
                Assert.Equal(0, q.x);
            }
        }

        [Fact]
        public void SetAcquisitionFreq_KeepsTheRateTheLibraryApplies()
        {
            Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2);
            // An unconnected sensor answers -1, and Disconnect on it still returns true.
            Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(QuaternionData), 100));
            Assert.True(sensor.Disconnect());
            sensor = Connect("S1");
            // The library applies 50 for a request of 60 and 200 for a request of 2, and the
            // getter returns the applied rate. EMG is not a type of this model, so it gets -1.
            Assert.Equal(50, sensor.SetAcquisitionFreq(typeof(QuaternionData), 60));
            Assert.Equal(200, sensor.SetAcquisitionFreq(typeof(RssiData), 2));
            Assert.Equal(50, sensor.GetAcquisitionFreq(typeof(QuaternionData)));
            Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(EMGData), 100));
            sensor.Disconnect();
        }

        [Fact]
        public void OrientationCalibration_NeedsTheMagnetometerIgnoredAndGivesQuaternionsRelativeToIt()
        {
            Sensor sensor = Connect("S1");
            // Alignment calibration fails while the magnetometer is still in use.
            Assert.False(sensor.Calibrate(Sensor.CalibrationType.AlignmentCalibration));
            Assert.True(sensor.SetProperty(Sensor.SensorProperties.IgnoreMagnetometer, true));
            Assert.True(sensor.Calibrate(Sensor.CalibrationType.AlignmentCalibration));
            Assert.True(sensor.HasBeenCalibrated());
            foreach (Type type in Types)
                sensor.SetAcquisitionFreq(type, 400);

            QuaternionData[] q = Acquire<QuaternionData>(sensor, new DataStorage(2), 3);

            // The expected values are each reading taken relative to the first, w and z 0.7071068.
            // The first becomes identity, and the identity reading becomes its inverse, w
            // 0.7071068 and z -0.7071068, checked to five decimals.
            Assert.Equal(1, q[0].w, 5);
            Assert.Equal(0.7071068, q[1].w, 5);
            Assert.Equal(-0.7071068, q[1].z, 5);
            Assert.True(sensor.SetProperty(Sensor.SensorProperties.IgnoreMagnetometer, false));
            // Using the magnetometer again clears the calibration.
            Assert.False(sensor.HasBeenCalibrated());
            sensor.Disconnect();
        }
    }
}
