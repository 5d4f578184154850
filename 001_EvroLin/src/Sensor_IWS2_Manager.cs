/*
 * Polls a native sensor library for six kinds of per-sensor readings and republishes them as .NET
 * events. Start tells the native side to stream over WiFi or USB and launches a background worker.
 * For each data type 0 to 5, the worker repeatedly finds the smallest of the channels' latest
 * timestamps and fetches every frame between the last consumed timestamp and that bound from each
 * channel. It converts each frame into a quaternion, accelerometer, magnetometer, temperature,
 * battery or RSSI record and raises the matching event. Stop halts native streaming and joins the
 * worker; the two coordinate through two volatile static flags.
 */
using EvroLin;
using Rug.Osc;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace EvroLin
{
    /// <summary>
    /// The native calls here go through Sensor_IWS2Native with the shared iws2_singleton_ptr, and
    /// the static worker reaches this class through Sensor_IWS2_ManagerSingleton.
    /// </summary>
    class Sensor_IWS2_Manager
    {

        /// <summary>
        /// Result of one native frame read: the frame's timestamp and a float buffer whose leading
        /// entries hold the values for the requested data type.
        /// </summary>
        public struct getValueIMUNative_Response
        {
            public ulong timestamp;
            public float[] array;
        };

        /// <summary>
        /// Serializes Start and Stop on this instance, so the check of _recording and the thread
        /// swap do not interleave.
        /// </summary>
        private object m_lockAcqStartStop = new object();

        public enum SensorBehaviour
        {
            Unknown,
            EMG,
            IMU
        }

        /// <summary>
        /// Event payload pairing a sensor index with one decoded quaternion. The payload classes
        /// below follow the same shape for their own record types.
        /// </summary>
        public class QuaternionReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public QuaternionData SensorsData { get; set; }
            public QuaternionReceivedEventArgs(int sensorId, QuaternionData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        public class LocalAccelerometerReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public LocalAccelerometerData SensorsData { get; set; }
            public LocalAccelerometerReceivedEventArgs(int sensorId, LocalAccelerometerData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        public class LocalMagnetometerReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public LocalMagnetometerData SensorsData { get; set; }
            public LocalMagnetometerReceivedEventArgs(int sensorId, LocalMagnetometerData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        public class TemperatureReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public TemperatureData SensorsData { get; set; }
            public TemperatureReceivedEventArgs(int sensorId, TemperatureData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        public class BatteryReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public BatteryData SensorsData { get; set; }
            public BatteryReceivedEventArgs(int sensorId, BatteryData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        public class RssiReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public int SensorId { get; set; }
            public RssiData SensorsData { get; set; }
            public RssiReceivedEventArgs(int sensorId, RssiData sensorsData)
            {
                SensorId = sensorId;
                SensorsData = sensorsData;
            }
        }

        /// <summary>
        /// These events are raised from the worker thread. Handlers run there synchronously and
        /// delay the next native read until they return.
        /// </summary>
        public event EventHandler<QuaternionReceivedEventArgs> QuaternionReceivedEvent;
        public event EventHandler<LocalAccelerometerReceivedEventArgs> LocalAccelerometerReceivedEvent;
        public event EventHandler<LocalMagnetometerReceivedEventArgs> LocalMagnetometerReceivedEvent;
        public event EventHandler<TemperatureReceivedEventArgs> TemperatureReceivedEvent;
        public event EventHandler<BatteryReceivedEventArgs> BatteryReceivedEvent;
        public event EventHandler<RssiReceivedEventArgs> RssiReceivedEvent;

        /// <summary>
        /// With no subscribers, the ?. skips the call and the reading is dropped.
        /// </summary>
        private void onQuaternionReceivedEvent(QuaternionReceivedEventArgs args)
        {
            QuaternionReceivedEvent?.Invoke(this, args);
        }

        private void onLocalAccelerometerReceivedEvent(LocalAccelerometerReceivedEventArgs args)
        {
            LocalAccelerometerReceivedEvent?.Invoke(this, args);
        }

        private void onLocalMagnetometerReceivedEvent(LocalMagnetometerReceivedEventArgs args)
        {
            LocalMagnetometerReceivedEvent?.Invoke(this, args);
        }

        private void onTemperatureReceivedEvent(TemperatureReceivedEventArgs args)
        {
            TemperatureReceivedEvent?.Invoke(this, args);
        }

        private void onBatteryReceivedEvent(BatteryReceivedEventArgs args)
        {
            BatteryReceivedEvent?.Invoke(this, args);
        }

        private void onRssiReceivedEvent(RssiReceivedEventArgs args)
        {
            RssiReceivedEvent?.Invoke(this, args);
        }

        // Thread 1: pass IMU data to listeners
        private static Thread t_imu = new Thread(new ThreadStart(workerIMU));
        /// <summary>
        /// Set by Stop, and by the worker itself when no channels remain. Because the field is
        /// volatile, the worker sees it at the top of its next pass, after finishing the current
        /// one.
        /// </summary>
        private static volatile bool _stop_IMU = false;
        /// <summary>
        /// True between Start and Stop. Start treats _recording together with _stop_IMU as a worker
        /// that ended on its own, and restarts it.
        /// </summary>
        private static volatile bool _recording = false;

        /// <summary>
        /// Polling loop run on t_imu. It keeps one consumed timestamp per data type, shared by all
        /// channels.
        /// </summary>
        private static void workerIMU()
        {
            // Indexed by data type 0 to 5, matching the cases in ProcessSensorData.
            ulong[] consumedTimestamp = new ulong[6] { 0, 0, 0, 0, 0, 0 };

            // Seeds each type from channel 0's latest timestamp. Frames at or before that point
            // are skipped on every channel, so data already buffered at start is not republished.
            for (int i = 0; i <= 5; i++)
            {
                consumedTimestamp[i] = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getLatestTimestamp(0, i);
            }

            while (!_stop_IMU)
            {
                int numChannel;
                // The channel count is re-read on each pass, using the transport chosen by
                // SensorDiscoverer.isWifi.
                if (SensorDiscoverer.isWifi)
                {
                    numChannel = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getNumSensors(ConnectionInfo.CommunicationSystem.WiFi);
                }
                else {
                    numChannel = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getNumSensors(ConnectionInfo.CommunicationSystem.USB);
                }


                // On a zero or negative count the worker sets _stop_IMU and exits. The next Start
                // sees this, joins the old thread and recreates it.
                if (numChannel <= 0)
                {
                    // All channels are disconnected, abort worker thread
                    _stop_IMU = true;
                    return;
                }


                for (int i = 0; i <= 5; i++)
                {
                    // Starts at UInt64.MaxValue so the loop below keeps the smallest latest
                    // timestamp across channels.
                    ulong latestCircularInterfaceTimestamp = UInt64.MaxValue;
                    for (int j = 0; j < numChannel; j++)
                    {
                        ulong tempLatestCircularTimestamp = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getLatestTimestamp(j, i);
                        if (tempLatestCircularTimestamp < latestCircularInterfaceTimestamp)
                        {
                            latestCircularInterfaceTimestamp = tempLatestCircularTimestamp;
                        }
                    }

                    ulong timestampToRetrieve = consumedTimestamp[i];
                    // Only timestamps that every channel has reached are processed. For example,
                    // latest values of 500 and 480 with 400 consumed give a bound of 480. Each
                    // channel is then walked over (400, 480], and frames 481 to 500 on channel 0
                    // wait for a later pass.
                    if (latestCircularInterfaceTimestamp > timestampToRetrieve)
                    {

                        for (int j = 0; j < numChannel; j++)
                        {
                            ulong t = timestampToRetrieve;
                            ulong lastTimestampToRetrieve = latestCircularInterfaceTimestamp;
                            // A return of 0 ends the walk. The + 1 in getNextTimestampNative
                            // makes the search start one past the last timestamp.
                            while ((t = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getNextTimestampNative(j, i, t, lastTimestampToRetrieve)) != 0)
                            {
                                ProcessSensorData(j, t, i);
                            }
                        }

                        // Advanced only after all channels have been walked for this type. If the
                        // bound did not grow, nothing is read and the consumed value stays the
                        // same.
                        consumedTimestamp[i] = latestCircularInterfaceTimestamp;
                    }
                }
                // Waits 20 ms between passes, so frames are delivered in bursts rather than one at
                // a time.
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Reads one frame for a channel, type and timestamp, then raises the event for that type.
        /// A type outside 0 to 5 still reads the frame but raises nothing.
        /// </summary>
        private static void ProcessSensorData(int sensorId, UInt64 timestamp, int data_type)
        {
            getValueIMUNative_Response res;

            res = Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.getValueIMUNative(sensorId, timestamp, data_type);
            switch (data_type)
            {
                case 0:
                    QuaternionData quaternionData = new QuaternionData();
                    // The native timestamp is divided by 1,000,000 as a decimal, so 2,500,000
                    // becomes 2.5. The other cases use the same conversion.
                    quaternionData.time = (decimal)res.timestamp / 1000000;
                    quaternionData.SetWXYZ(res.array[0], res.array[1], res.array[2], res.array[3]);

                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onQuaternionReceivedEvent(new QuaternionReceivedEventArgs(sensorId, quaternionData));
                    break;
                case 1:
                    LocalAccelerometerData localAccelerometerData = new LocalAccelerometerData();
                    localAccelerometerData.time = (decimal)res.timestamp / 1000000;
                    localAccelerometerData.SetXYZ(res.array[0], res.array[1], res.array[2]);
                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onLocalAccelerometerReceivedEvent(new LocalAccelerometerReceivedEventArgs(sensorId, localAccelerometerData));
                    break;
                case 2:
                    LocalMagnetometerData localMagnetometerData = new LocalMagnetometerData();
                    localMagnetometerData.time = (decimal)res.timestamp / 1000000;
                    localMagnetometerData.SetXYZ(res.array[0], res.array[1], res.array[2]);

                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onLocalMagnetometerReceivedEvent(new LocalMagnetometerReceivedEventArgs(sensorId, localMagnetometerData));
                    break;
                case 3:
                    TemperatureData temperatureData = new TemperatureData();
                    temperatureData.time = (decimal)res.timestamp / 1000000;
                    // Scalar types keep only the first buffer value.
                    temperatureData.value = res.array[0];
                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onTemperatureReceivedEvent(new TemperatureReceivedEventArgs(sensorId, temperatureData));
                    break;
                case 4:
                    BatteryData batteryData = new BatteryData();
                    batteryData.time = (decimal)res.timestamp / 1000000;
                    batteryData.value = res.array[0];
                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onBatteryReceivedEvent(new BatteryReceivedEventArgs(sensorId, batteryData));
                    break;
                case 5:
                    RssiData rssiData = new RssiData();
                    rssiData.time = (decimal)res.timestamp / 1000000;
                    rssiData.value = res.array[0];
                    Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.onRssiReceivedEvent(new RssiReceivedEventArgs(sensorId, rssiData));
                    break;
            }
        }

        /// <summary>
        /// Latest timestamp the native side holds for one sensor and data type; the worker uses it
        /// both to seed and to bound each pass.
        /// </summary>
        public UInt64 getLatestTimestamp(int sensor, int type)
        {
            UInt64 to_return =  Sensor_IWS2Native.callGetLatestTimestampNative(Sensor_IWS2Native.iws2_singleton_ptr, sensor, type);
            return to_return;
        }
        /// <summary>
        /// The end bound is passed unchanged; the worker supplies the cross-channel minimum there.
        /// </summary>
        public UInt64 getNextTimestampNative(int sensor, int type, UInt64 initialTimestamp, UInt64 endtTimestamp)
        {
            return Sensor_IWS2Native.callGetNextTimestampNative(Sensor_IWS2Native.iws2_singleton_ptr, sensor, type, initialTimestamp + 1, endtTimestamp);
        }

 

        /// <summary>
        /// Allocates a fresh six-float buffer on each call for the native side to fill, and
        /// receives the timestamp by ref into the struct field. The first parameter is the channel
        /// index that ProcessSensorData passes as sensorId.
        /// </summary>
        public getValueIMUNative_Response getValueIMUNative(int numChannel, UInt64 timestamp, int type){
			getValueIMUNative_Response tempResponse;
			tempResponse = new getValueIMUNative_Response();
			tempResponse.array = new float[6];
			Sensor_IWS2Native.callGetSpecificFrameNative(Sensor_IWS2Native.iws2_singleton_ptr, numChannel, timestamp, type, ref tempResponse.timestamp, tempResponse.array);
			return tempResponse;
		}

        /// <summary>
        /// Number of connected sensors for the given transport; the worker stops when this is not
        /// positive.
        /// </summary>
        public int getNumSensors(ConnectionInfo.CommunicationSystem communicationSystem)
        {
            return Sensor_IWS2Native.callGetNumberOfSensorsNative(Sensor_IWS2Native.iws2_singleton_ptr, communicationSystem);
        }

        /// <summary>
        /// Starts native streaming and the worker, returning 0 on both paths.
        /// </summary>
        public int Start()
        {
            lock (m_lockAcqStartStop)
            {
                // if already recording return immediately, unless the worker ended on its own
                if (_recording && !_stop_IMU)
                    return 0;
                // A worker that ended on its own is joined before streaming restarts, so the old
                // worker has exited before a new one starts.
                if (t_imu.IsAlive)
                    t_imu.Join();

                Sensor_IWS2Native.callStartStreamingNative(Sensor_IWS2Native.iws2_singleton_ptr, SensorDiscoverer.isWifi);

                // The flags are reset before the thread starts, so the new worker does not see the
                // old stop request.
                _stop_IMU = false;
                _recording = true;

                // Create the IMU thread again once the previous one has stopped
                if (t_imu.ThreadState == ThreadState.Stopped)
                {
                    // A Thread object cannot be started twice, so a stopped one is replaced. On
                    // the first Start, the static thread is still Unstarted and is used as it is.
                    t_imu = new Thread(new ThreadStart(workerIMU));
                }
                t_imu.Start();

                

                return 0;
            }
        }

        /// <summary>
        /// Stops native streaming first, then signals the worker and joins it. The worker exits at
        /// its next check of _stop_IMU, after at most one more pass and a 20 ms pause.
        /// </summary>
        public void Stop()
        {
            lock (m_lockAcqStartStop)
            {
                // If not recording, cannot stop it!
                if (!_recording)
                {
                    return;
                }

                Sensor_IWS2Native.callStopStreamingNative(Sensor_IWS2Native.iws2_singleton_ptr);

                _recording = false;
                _stop_IMU = true;
                // Join runs while holding the lock, so a concurrent Start waits until the worker
                // has exited.
                t_imu.Join();
            }
        }
    }
}
