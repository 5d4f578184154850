using System;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Native
{
    [Collection("Native")]
    public class IWS2Tests
    {
        const string Recording = @"sensor S1 wifi
sensor S2 wifi
sensor U1 usb
S1 quat 100000 0.7071068 0 0 0.7071068
S1 quat 110000 1 0 0 0
S1 quat 120000 0 0 0 1
S2 quat 100000 0 1 0 0
S1 acc 100000 0.1 0.2 9.8
S1 acc 120000 0.2 0.3 9.7
S1 mag 100000 30 0 -20
S1 temp 100000 31.5
S1 batt 100000 88
S1 rssi 100000 -40
";
        static readonly Type[] Types = { typeof(QuaternionData), typeof(LocalAccelerometerData), typeof(LocalMagnetometerData), typeof(TemperatureData), typeof(BatteryData), typeof(RssiData) };

        static Sensor Connect(string name, ConnectionInfo.CommunicationSystem link = ConnectionInfo.CommunicationSystem.WiFi)
        {
            NativeInput.Use("XIO_IWS2_INPUT", Recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, link, 0);
            Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2);
            Assert.True(sensor.Connect(discoverer.GetConnectionInfo(name)));
            return sensor;
        }

        static T[] Acquire<T>(Sensor sensor, DataStorage storage, int count) where T : SensorData, new()
        {
            Assert.True(sensor.StartAcquisition(storage));
            bool arrived = NativeInput.WaitFor(() => storage.GetLastDataIndex(typeof(T)) + 1 >= count && storage.HasDataFromEachType());
            Assert.True(sensor.StopAcquisition());
            Assert.True(arrived);
            return Enumerable.Range(0, storage.GetLastDataIndex(typeof(T)) + 1).Select(i => { T d = new T(); storage.GetData(i, d); return d; }).ToArray();
        }

        [Fact]
        public void Discover_ListsTheSensorsOfTheLinkByName()
        {
            NativeInput.Use("XIO_IWS2_INPUT", Recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            Assert.Equal(2, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, 0));
            Assert.Equal(new[] { "S1", "S2" }, new[] { discoverer.GetConnectionInfo(0).GetStringID(), discoverer.GetConnectionInfo(1).GetStringID() });
            Assert.Equal(1, discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.USB, 0));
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

            Assert.Equal(new[] { 0.1m, 0.11m, 0.12m }, q.Select(d => d.time));
            Assert.Equal(new[] { 0.7071068f, 1, 0 }, q.Select(d => d.w));
            LocalAccelerometerData acc = new LocalAccelerometerData();
            storage.GetData(1, acc);
            Assert.Equal((0.12m, 0.3f), (acc.time, acc.y));
            TemperatureData temp = new TemperatureData();
            storage.GetLastData(temp);
            Assert.Equal((0.1m, 31.5f), (temp.time, temp.value));
            Assert.True(sensor.Disconnect());
            Assert.False(sensor.IsConnected());
            Assert.Equal(-1, sensor.GetAcquisitionFreq(typeof(QuaternionData)));
        }

        [Fact]
        public void SetAcquisitionFreq_KeepsTheRateTheLibraryApplies()
        {
            Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS2);
            Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(QuaternionData), 100));
            sensor = Connect("S1");
            Assert.Equal(50, sensor.SetAcquisitionFreq(typeof(QuaternionData), 60));
            Assert.Equal(200, sensor.SetAcquisitionFreq(typeof(RssiData), 2));
            Assert.Equal(50, sensor.GetAcquisitionFreq(typeof(QuaternionData)));
            Assert.Equal(-1, sensor.SetAcquisitionFreq(typeof(EMGData), 100));
            Assert.Equal(4, Sensor.GetNumberOfFrequencies(Sensor.SensorModel.IXVATO_IWS2));
            sensor.Disconnect();
        }

        [Fact]
        public void OrientationCalibration_NeedsTheMagnetometerIgnoredAndGivesQuaternionsRelativeToIt()
        {
            Sensor sensor = Connect("S1");
            Assert.False(sensor.Calibrate(Sensor.CalibrationType.AlignmentCalibration));
            Assert.True(sensor.SetProperty(Sensor.SensorProperties.IgnoreMagnetometer, true));
            Assert.True(sensor.Calibrate(Sensor.CalibrationType.AlignmentCalibration));
            Assert.True(sensor.HasBeenCalibrated());
            foreach (Type type in Types)
                sensor.SetAcquisitionFreq(type, 400);

            QuaternionData[] q = Acquire<QuaternionData>(sensor, new DataStorage(2), 3);

            Assert.Equal(1, q[0].w, 5);
            Assert.Equal(0.7071068, q[1].w, 5);
            Assert.Equal(-0.7071068, q[1].z, 5);
            Assert.True(sensor.SetProperty(Sensor.SensorProperties.IgnoreMagnetometer, false));
            Assert.False(sensor.HasBeenCalibrated());
            sensor.Disconnect();
        }
    }
}
