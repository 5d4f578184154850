/*
 * Runs the same discovery and acquisition checks against both Delsys models from one text
 * recording. Discover writes the recording to the model's input variable, picks the matching link
 * and returns a fresh discoverer. The acquisition test then connects to the second sensor, streams
 * into a DataStorage and reads back only that sensor's EMG column and IMU group.
 */
using System.IO;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Native
{
    /// <summary>
    /// Both Delsys models, each through its own native library: sensors are numbered channels, and
    /// each sensor takes its own EMG column and IMU group from every frame.
    /// </summary>
    [Collection("Native")]
    public class DelsysTests
    {
        /// <summary>
        /// Each emg line holds a time and one value per sensor, and each imu line holds a time and
        /// four values per sensor, so the three value columns give three sensors.
        /// </summary>
        const string Recording = @"# three sensors
emg 0.1000 0.11 0.21 0.31
emg 0.1005 0.12 0.22 0.32
emg 0.1010 0.13 0.23 0.33
imu 0.1000 1 0 0 0 0 1 0 0 0 0 1 0
imu 0.1135 1 0 0 0 0.5 0.5 0.5 0.5 0 0 1 0
";

        static SensorDiscoverer Discover(Sensor.SensorModel model, string recording)
        {
            // The input variable and the link below are both chosen from the model, so each model
            // reads the recording through its own library.
            NativeInput.Use(model == Sensor.SensorModel.Delsys ? "DELSYS_INPUT" : "DELSYS_API_INPUT", recording);
            SensorDiscoverer discoverer = new SensorDiscoverer();
            ConnectionInfo.CommunicationSystem link = model == Sensor.SensorModel.Delsys ? ConnectionInfo.CommunicationSystem.Delsys : ConnectionInfo.CommunicationSystem.DelsysAPI;
            discoverer.LookForDevices(model, link, 0, Path.GetTempPath());
            return discoverer;
        }

        [Theory]
        [InlineData(Sensor.SensorModel.Delsys, "Trigno Avanti 03")]
        [InlineData(Sensor.SensorModel.DelsysAPI, "Delsys 03")]
        public void Discover_NamesOneSensorPerChannel(Sensor.SensorModel model, string third)
        {
            SensorDiscoverer discoverer = Discover(model, Recording);
            Assert.Equal(3, discoverer.GetNumberOfDiscoveredDevices());
            // Both names end in the channel number, so sensor 03 sits at index 2.
            Assert.Equal(2, discoverer.GetConnectionInfoIndex(third));
            Assert.Equal(model, discoverer.GetConnectionInfo(2).GetSensorModelType());
        }

        [Theory]
        [InlineData(Sensor.SensorModel.Delsys)]
        [InlineData(Sensor.SensorModel.DelsysAPI)]
        public void Acquire_GivesTheSensorItsOwnChannelsWithTheFrameTimes(Sensor.SensorModel model)
        {
            Sensor sensor = Sensor.CreateSensor(model);
            Assert.True(sensor.Connect(Discover(model, Recording).GetConnectionInfo(1)));
            // The library answers with the rate it applies, 1778 for EMG and 74 for IMU, not the
            // rate asked for.
            Assert.Equal(1778, sensor.SetAcquisitionFreq(typeof(EMGData), 2000));
            Assert.Equal(74, sensor.SetAcquisitionFreq(typeof(QuaternionData), 100));
            DataStorage storage = new DataStorage(2);

            Assert.True(sensor.StartAcquisition(storage));
            // Last index 2 means three EMG samples, and 1 means two IMU frames. Acquisition is
            // stopped before arrived is checked, so a timed-out wait still stops it.
            bool arrived = Poll.Until(() => storage.GetLastDataIndex(typeof(EMGData)) == 2 && storage.GetLastDataIndex(typeof(QuaternionData)) == 1, 3000);
            Assert.True(sensor.StopAcquisition());
            Assert.True(arrived);

            EMGData[] emg = Enumerable.Range(0, 3).Select(i => { EMGData d = new EMGData(); storage.GetData(i, d); return d; }).ToArray();
            // Sensor 1 takes the second EMG column, 0.21 to 0.23, and each sample carries its
            // frame's time.
            Assert.Equal(new[] { 0.21f, 0.22f, 0.23f }, emg.Select(d => d.value));
            Assert.Equal(new[] { 0.1m, 0.1005m, 0.101m }, emg.Select(d => d.time));
            QuaternionData q = new QuaternionData();
            storage.GetData(1, q);
            // The second imu frame's second group is 0.5 0.5 0.5 0.5, which gives w and z of 0.5
            // at 0.1135.
            Assert.Equal((0.1135m, 0.5f, 0.5f), (q.time, q.w, q.z));
            Assert.True(sensor.Disconnect());
            // Once disconnected, the sensor refuses to start again.
            Assert.False(sensor.StartAcquisition(storage));
        }

        [Theory]
        [InlineData(Sensor.SensorModel.Delsys)]
        [InlineData(Sensor.SensorModel.DelsysAPI)]
        public void Discover_FindsNoSensorInAnEmptyRecording(Sensor.SensorModel model)
        {
            Assert.Equal(0, Discover(model, "# base station without sensors\n").GetNumberOfDiscoveredDevices());
        }
    }
}
