/*
 * Connects a native Delsys streaming layer to per-sensor objects. DelsysApiManager is reached
 * through the lazily built DelsysApiManagerSingleton; it starts and stops streaming and runs two
 * background polling threads, one for IMU quaternion frames and one for EMG frames. For every
 * frame not yet sent, each thread builds an array with one entry per channel and raises
 * QuaternionReceivedEvent or EMGReceivedEvent with it. Each Sensor_DelsysApi subscribes to both
 * events in StartAcquisition and stores the entry for its own channel. The streaming state, the
 * stop flags and the sensor count are static, so Start and Stop act for every sensor at once.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace EvroLin
{
    /// <summary>
    /// Owns the streaming life cycle and the two polling workers. The workers reach the manager
    /// only through DelsysApiManagerSingleton.DelsysApiManager, so events are raised on that one
    /// instance.
    /// </summary>
    class DelsysApiManager
    {
        /// <summary>
        /// Public Event for the EMG received
        /// </summary>
        public event EventHandler<EMGReceivedEventArgs> EMGReceivedEvent;
        /// <summary>
        /// Public Event for the quaternion received
        /// </summary>
        public event EventHandler<QuaternionReceivedEventArgs> QuaternionReceivedEvent;

        ///=============
        /// RAISE EVENT
        ///=============
        /// <summary>
        /// Raise event EMG received
        /// </summary>
        /// <param name="args"></param>
        private void onEMGReceivedEvent(EMGReceivedEventArgs args)
        {
            // copy the multicast of the event
            EventHandler<EMGReceivedEventArgs> handler = EMGReceivedEvent;
            // handler is not null, it call all the listener attach to this event
            if (handler != null)
            {
                // rule of C# call event this way
                handler(this, args);
            }
        }

        /// <summary>
        /// Raise event quaternion received
        /// </summary>
        /// <param name="args"></param>
        private void onQuaternionReceivedEvent(QuaternionReceivedEventArgs args)
        {
            // copy the multicast of the event
            EventHandler<QuaternionReceivedEventArgs> handler = QuaternionReceivedEvent;
            // handler is not null, it call all the listener attach to this event
            if (handler != null)
            {
                // rule of C# call event this way
                handler(this, args);
            }
        }

        /// <summary>
        /// EMG EventArgs
        /// </summary>
        public class EMGReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// DataStorage
            /// </summary>
            private DataStorage dataStorage;
            /// <summary>
            /// DataStorage
            /// </summary>
            /// <param name="dataStorage"></param>
            public void setDataStorage(ref DataStorage dataStorage) { this.dataStorage = dataStorage; }
            /// <summary>
            /// Sensors Data
            /// </summary>
            public EMGData[] SensorsData { get; set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sensorsData"></param>
            public EMGReceivedEventArgs(EMGData[] sensorsData)
            {
                // The array is kept by reference. The workers build a new array for each frame, so
                // a handler may keep it after the event returns.
                SensorsData = sensorsData;
            }
        }

        /// <summary>
        /// Quaternion EventArgs
        /// </summary>
        public class QuaternionReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// DataStorage
            /// </summary>
            private DataStorage dataStorage;
            /// <summary>
            /// DataStorage
            /// </summary>
            /// <param name="dataStorage"></param>
            public void setDataStorage(ref DataStorage dataStorage) { this.dataStorage = dataStorage; }
            /// <summary>
            /// Sensors Data
            /// </summary>
            public QuaternionData[] SensorsData { get; set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sensorsData"></param>
            public QuaternionReceivedEventArgs(QuaternionData[] sensorsData)
            {
                // The workers build a new array for every frame, so each event gets its own
                // instance.
                SensorsData = sensorsData;
            }
        }
        // END: OBJECT
        public enum SensorBehaviour
        {
            /// <summary>
            /// Convert.ToInt32 passes these values to the native layer as the data type selector
            /// (Unknown 0, IMU 1, EMG 2), so their order must stay as it is.
            /// </summary>
            Unknown,
            IMU,
            EMG,
        }
        // Helpper for lock
        private object m_lockAcqStartStop = new object();

        // Thread ref
        static Thread t_imu = new Thread(workerIMU);
        /// <summary>
        /// The stop flags are volatile so a worker sees Stop's write on its next loop test without
        /// taking the lock.
        /// </summary>
        static volatile bool _stop_IMU = false;
        static Thread t_emg = new Thread(workerEMG);
        static volatile bool _stop_EMG = false;

        /// <summary>
        /// Shared by every sensor: true between a successful Start and a successful Stop.
        /// </summary>
        static volatile bool _recording = false;

        /// <summary>
        /// Counts StartAcquisition calls minus successful StopAcquisition decrements; it is only
        /// changed under m_lockAcqStartStop.
        /// </summary>
        static volatile int _sensors_conencted = 0;

        /// <summary>
        /// Runs on the IMU thread until _stop_IMU is set. last_frame is local, so a thread started
        /// by a later Start begins again at frame 0.
        /// </summary>
        static void workerIMU()
        {
            // local variable
            int last_frame = 0;

            while (!_stop_IMU)
            {
                // skip if num channel unconsistency
                int sizeChannel = DelsysApiManagerSingleton.DelsysApiManager.getNumChannels();
                // A zero or negative channel count skips this pass; polling goes on until Stop().
                if (sizeChannel <= 0)
                    continue;

                // how many data have been received
                // send event if number of samples changed
                int sizeFrame = DelsysApiManagerSingleton.DelsysApiManager.getNumFrames(SensorBehaviour.IMU);
                // A count of zero means no IMU frame has arrived yet, so nothing is sent and
                // last_frame stays as it is.
                if (sizeFrame > 0)
                {
                    // Sends each new frame once. For example, with last_frame 10 and sizeFrame 13,
                    // frames 10, 11 and 12 each raise one event, and last_frame becomes 13.
                    for (int f = last_frame; f < sizeFrame; ++f)
                    {
                        // data object of the event arg
                        QuaternionData[] sensors = new QuaternionData[sizeChannel];
                        // sizeChannel is read once per pass, so every frame in this pass gets the
                        // same array length.
                        for (int s = 0; s < sizeChannel; ++s)
                        {
                            // Four floats are returned and passed to SetWXYZ in w, x, y, z order.
                            float[] value = DelsysApiManagerSingleton.DelsysApiManager.getValueIMUNative(s, f);

                            QuaternionData q = new QuaternionData();

                            // Add Time in seconds
                            UInt64 time = 0;
                            // The timestamp is always read from channel 0, so every channel in
                            // frame f gets the same time.
                            DelsysApiManagerSingleton.DelsysApiManager.getTimeNative(SensorBehaviour.IMU, f, ref time);
                            q.time = time;
                            // Nanoseconds to Seconds
                            q.time = q.time / 1000000000;

                            q.SetWXYZ(value[0], value[1], value[2], value[3]);

                            sensors[s] = q;
                        }
                        // The event is raised synchronously on this worker thread. Handlers
                        // therefore run here, and a slow handler delays the next poll.
                        DelsysApiManagerSingleton.DelsysApiManager.onQuaternionReceivedEvent(new QuaternionReceivedEventArgs(sensors));
                    }
                    // Without this step, the next pass would send the same frames again.
                    last_frame = sizeFrame;
                }
            }
        }
        /// <summary>
        /// The EMG twin of workerIMU: one float per channel instead of four, and the time is stored
        /// as decimal.
        /// </summary>
        static void workerEMG()
        {
            // local variable
            int last_frame = 0;

            while (!_stop_EMG)
            {
                // skip if num channel unconsistency
                int sizeChannel = DelsysApiManagerSingleton.DelsysApiManager.getNumChannels();
                // A zero or negative channel count skips this pass.
                if (sizeChannel <= 0)
                    continue;

                // how many data have been received
                // send event if number of samples changed
                int sizeFrame = DelsysApiManagerSingleton.DelsysApiManager.getNumFrames(SensorBehaviour.EMG);
                if (sizeFrame > 0)
                {
                    // Same catch-up rule as the IMU worker: frames last_frame through sizeFrame -
                    // 1 are each sent once.
                    for (int f = last_frame; f < sizeFrame; ++f)
                    {
                        EMGData[] sensors = new EMGData[sizeChannel];
                        for (int s = 0; s < sizeChannel; ++s)
                        {
                            // Reads one EMG sample for channel s at frame f. The timestamp
                            // returned with it is not kept.
                            float value = DelsysApiManagerSingleton.DelsysApiManager.getValueNative(s, f);

                            EMGData e = new EMGData();

                            // Add Time in seconds
                            UInt64 time = 0;
                            e.time = Convert.ToDecimal(DelsysApiManagerSingleton.DelsysApiManager.getTimeNative(SensorBehaviour.EMG, f, ref time));
                            // time now holds the frame's nanosecond stamp from channel 0. Dividing
                            // as decimal keeps the fraction, for example 1,234,567,890 ns becomes
                            // 1.23456789 s.
                            e.time = ((decimal)time);
                            // Nanoseconds to Seconds
                            e.time = ((decimal)time) / 1000000000;
                            e.value = value;

                            sensors[s] = e;
                        }

                        // Handlers run on the EMG thread, alongside IMU handlers on the other
                        // thread.
                        DelsysApiManagerSingleton.DelsysApiManager.onEMGReceivedEvent(new EMGReceivedEventArgs(sensors));
                    }
                    last_frame = sizeFrame;
                }
            }
        }

        /// ========
        /// PUBLIC
        /// ========
        public bool isRecording()
        {
            // This read is not locked; the field is volatile, so the value written last is seen.
            return _recording;
        }
        public int getSensorsConnected()
        {
            // Read without the lock; because the field is volatile, the latest count is seen.
            return _sensors_conencted;
        }
        public void addSensorConnected()
        {
            // The lock makes the read-modify-write atomic against removeSensorConnected, Start and
            // Stop.
            lock (m_lockAcqStartStop)
            {
                _sensors_conencted = _sensors_conencted + 1;
            }
        }

        public void removeSensorConnected()
        {
            // Uses the same lock as addSensorConnected, so the two updates cannot interleave.
            lock (m_lockAcqStartStop)
            {
                //remove 1 (prime operator disambiguity message)
                _sensors_conencted = _sensors_conencted - 1;
            }
        }
        /// <summary>
        /// Clears the recording flag first, so a new manager starts in the stopped state.
        /// </summary>
        public int InitializeDelsysApiManager()
        {
            _recording = false;
            return Init();
        }
        public int Init()
        {
            // The native bool result becomes 0 on success and 1 on failure, the same error
            // convention used by Start and Stop.
            return DelsysApiDataLinkNative.callInitializeSingletonNative() == true ? 0 : 1;
        }
        /// <summary>
        /// Safe to call once per sensor. Only the first call while stopped sends the native start;
        /// later calls return 0 at once.
        /// </summary>
        public int Start()
        {
            // lock
            lock (m_lockAcqStartStop)
            {
                // Avoid double start
                if (_recording == true)
                { return 0; }

                // Send command start
                int err = DelsysApiDataLinkNative.callStartStreamingSingletonNative() == true ? 0 : 1;

                // Launch thread
                if (err == 0)
                {
                    // The flags are cleared before the threads start; otherwise the new workers
                    // would exit on their first loop test.
                    _stop_IMU = false;
                    _stop_EMG = false;

                    // Status is running
                    _recording = true;

                    // Thread IMU
                    if (t_imu.ThreadState == ThreadState.Stopped)
                    { t_imu = new Thread(new ThreadStart(workerIMU)); }
                    // Thread.Start throws if this thread is still running. Stop() joins both
                    // workers before recording can start again.
                    t_imu.IsBackground = true;
                    // A background thread does not keep the process alive at exit. The first Start
                    // uses the unstarted static thread, and later Starts replace threads that have
                    // stopped.
                    t_imu.Start();

                    // Thread EMG
                    if (t_emg.ThreadState == ThreadState.Stopped)
                    { t_emg = new Thread(new ThreadStart(workerEMG)); }
                    t_emg.IsBackground = true;
                    // The EMG worker starts after the IMU worker, so IMU events may begin slightly
                    // earlier.
                    t_emg.Start();
                }

                // A native start failure returns 1 and leaves _recording false, with no threads
                // started.
                return err;
            }
        }
        /// <summary>
        /// Stops streaming for every subscriber, not only the caller, because the state is shared.
        /// </summary>
        public int Stop()
        {
            // lock
            lock (m_lockAcqStartStop)
            {
                // Avoid double stop
                if (_recording == false)
                { return 0; }

                // Send command stop
                int err = DelsysApiDataLinkNative.callStopStreamingSingletonNative() == true ? 0 : 1;

                // Stop Thread
                if (err == 0)
                {
                    // The flags are set before Join so each worker leaves its loop after its
                    // current pass, including any handlers that pass is running.
                    _recording = false;
                    _stop_IMU = true;
                    _stop_EMG = true;

                    // Thread IMU
                    t_imu.Join();
                    // Thread EMG
                    t_emg.Join();
                }
                // If the native stop fails, this returns 1 and the workers keep running with
                // _recording still true.
                return err;
            }
        }
        public void UpdateSensors()
        {
            // Asks the native layer to connect sensors; the result is not checked.
            DelsysApiDataLinkNative.callConnectSensorsSingletonNative();
        }
        public int getNumChannels()
        {
            // The workers use this count as the array length for each frame.
            return DelsysApiDataLinkNative.callGetNumberOfSensorsSingletonNative();
        }
        public int getMemoryRequiredPerSecond()
        {
            // How many memories required per second ?
            int channel = getNumChannels();
            // hard coded bytes per channel
            return 37928 * channel;
        }
        /// <summary>
        /// Returns the frame count for the chosen data type; Unknown returns 0, which makes the
        /// workers skip sending.
        /// </summary>
        public int getNumFrames(SensorBehaviour behaviour)
        {
            if (behaviour == SensorBehaviour.EMG)
            {
                // The first argument is 0 here, and the second is the enum value as an int
                // selecting the data type.
                return DelsysApiDataLinkNative.callGetNumberOfFramesSingletonNative(0, Convert.ToInt32(SensorBehaviour.EMG));
            }
            else if (behaviour == SensorBehaviour.IMU)
            {
                return DelsysApiDataLinkNative.callGetNumberOfFramesSingletonNative(0, Convert.ToInt32(SensorBehaviour.IMU));
            }
            return 0;
        }
        public float getValueNative(int numChannel, int numFrame)
        {
            UInt64 time = 0;
            float[] value = new float[1];
            // A one-float buffer receives the EMG sample. The time written through ref is
            // discarded.
            DelsysApiDataLinkNative.callGetSpecificFrameSingletonNative(numChannel, numFrame, Convert.ToInt32(SensorBehaviour.EMG), ref time, value);
            return value[0];
        }
        public float[] getValueIMUNative(int numChannel, int numFrame)
        {
            UInt64 time = 0;
            float[] value = new float[4];
            // The buffer holds four floats because an IMU frame carries a quaternion.
            DelsysApiDataLinkNative.callGetSpecificFrameSingletonNative(numChannel, numFrame, Convert.ToInt32(SensorBehaviour.IMU), ref time, value);
            return value;
        }
        /// <summary>
        /// Both known types read the same native first-frame value. The checked cast throws
        /// OverflowException if that value exceeds long.MaxValue. Unknown returns -2 and leaves
        /// start_time as it was.
        /// </summary>
        public int getStartTimeNative(SensorBehaviour behaviour, ref long start_time)
        {
            if (behaviour == SensorBehaviour.EMG)
            {
                start_time = checked((long)DelsysApiDataLinkNative.callGetQPCOfFirstFrameTimeSingletonNative());
                return 0;
            }
            else if (behaviour == SensorBehaviour.IMU)
            {
                start_time = checked((long)DelsysApiDataLinkNative.callGetQPCOfFirstFrameTimeSingletonNative());
                return 0;
            }
            return -2;
        }
        public int getEndTimeNative(SensorBehaviour behaviour, ref long start_time)
        {
            // Returns 0 without writing start_time.
            return 0;
        }
        /// <summary>
        /// Fills frame_time for frame numFrame of channel 0. The value buffer is sized to the
        /// type's sample width (1 or 4) only so the native call has room, and is then dropped.
        /// Unknown returns false and leaves frame_time unchanged.
        /// </summary>
        public bool getTimeNative(SensorBehaviour behaviour, int numFrame, ref UInt64 frame_time)
        {
            if (behaviour == SensorBehaviour.EMG)
            {
                float[] value = new float[1];
                return DelsysApiDataLinkNative.callGetSpecificFrameSingletonNative(0, numFrame, Convert.ToInt32(SensorBehaviour.EMG), ref frame_time, value);
            }
            else if (behaviour == SensorBehaviour.IMU)
            {
                float[] value = new float[4];
                return DelsysApiDataLinkNative.callGetSpecificFrameSingletonNative(0, numFrame, Convert.ToInt32(SensorBehaviour.IMU), ref frame_time, value);
            }
            return false;
        }
    }

    // **********************************************
    // Singleton
    // **********************************************
    sealed class DelsysApiManagerSingleton
    {
        // Local object
        DelsysApiManager _delsys_manager;
        /// <summary>
        /// The private constructor keeps construction inside this class; the manager is filled in
        /// on first access.
        /// </summary>
        DelsysApiManagerSingleton()
        {
            // Local object
            _delsys_manager = null;
        }

        /// <summary>
        /// Created once during type initialization and shared by every caller.
        /// </summary>
        private static readonly DelsysApiManagerSingleton _instance = new DelsysApiManagerSingleton();

        public static DelsysApiManagerSingleton Instance
        {
            get
            {
                // Init
                if (_instance._delsys_manager == null)
                {
                    // Created and initialized on first access. Later accesses reuse the same
                    // manager and do not initialize it again.
                    _instance._delsys_manager = new DelsysApiManager();
                    _instance._delsys_manager.InitializeDelsysApiManager();
                }
                // ret
                return _instance;
            }
        }


        public static DelsysApiManager DelsysApiManager
        {
            get
            {
                // Each access goes through Instance, which builds the manager if none exists yet.
                return (Instance._delsys_manager);
            }
        }
    }
    // **********************************************
    // Sensor API
    // **********************************************
    class Sensor_DelsysApi : Sensor_Base
    {
        // Num Channel
        private int m_num_sensor = 0;
        //
        private bool m_connected = false;
        //
        private string m_friendly_name;

        // Sensor Specific
        public override bool Calibrate(Sensor.CalibrationType type)
        {
            // not Implemented
            return false;
        }
        // frequency
        static double[] m_frequencies = { 74, 222, 148.148 }; // Hz
        /// <summary>
        /// Reports the size of the fixed rate table, currently three entries.
        /// </summary>
        public static int GetNumberOfFrequencies()
        {
            return m_frequencies.Length;
        }
        public static double GetFrequency(int index)
        {
            // An index outside 0 to Length - 1 returns -1; for example, index 3 returns -1.
            if ((index < 0) || (index >= GetNumberOfFrequencies()))
            {
                return -1;
            }

            return m_frequencies[index];
        }
        // Sensor Specific
        public override bool CanAcquire(Type type)
        {
            // Only quaternion and EMG data are accepted; any other type returns false.
            if (type == typeof(QuaternionData))
            {
                return (true);
            }
            if (type == typeof(EMGData))
            {
                return (true);
            }
            return (false);
        }
        public override double GetAcquisitionFreq(Type type)
        {
            if (!IsConnected())
            {
                return -1;
            }
            if (type == typeof(QuaternionData))
            {
                // IMU data always reports the first table rate, 74 Hz.
                return m_frequencies[0];
            }
            if (type == typeof(EMGData))
            {
                // EMG reports a fixed 1778 Hz; it does not come from the rate table.
                return 1778;
            }
            return -1;
        }
        public override bool GetProperty(Sensor.SensorProperties property, out bool propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
                // While disconnected, every boolean property is reported as unavailable.
                propertyValue = false;
                return false;
            }
            //
            switch (property)
            {
                case Sensor.SensorProperties.IsTimestampSync:

                    // Timestamp sync is always reported as true while connected.
                    propertyValue = true;
                    return true;

                case Sensor.SensorProperties.IsIMU:

                    // IMU and EMG support come from the stored connection info, not from the
                    // native layer.
                    propertyValue = m_connectionInfo.CheckSensorType(ConnectionInfo.SensorType.IMU);
                    return true;
                case Sensor.SensorProperties.IsEMG:

                    propertyValue = m_connectionInfo.CheckSensorType(ConnectionInfo.SensorType.EMG);
                    return true;
                default:

                    propertyValue = false;
                    return false;
            }
        }
        public override bool GetProperty(Sensor.SensorProperties property, out int propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            propertyValue = 0;
            //
            return false;
        }
        public override bool GetProperty(Sensor.SensorProperties property, out double propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            propertyValue = 0;
            //
            return false;
        }
        public override bool GetProperty(Sensor.SensorProperties property, out string propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
                propertyValue = "";
                return false;
            }
            //
            switch (property)
            {
                case Sensor.SensorProperties.FriendlyName:

                    // Returns the name stored by Connect.
                    propertyValue = m_friendly_name;
                    return true;
                case Sensor.SensorProperties.SerialNumber:

                    // Returns a fixed literal, not a value read from the device.
                    propertyValue = "SerialNumber";
                    return true;
                default:

                    propertyValue = "";
                    return false;
            }
        }
        public override Sensor.SensorModel GetSensorModel()
        {
            return Sensor.SensorModel.DelsysAPI;
        }
        public override bool HasAcquisitionAutoStopped()
        {
            return false;
        }
        public override bool HasBeenCalibrated()
        {
            return true;
        }
        public override bool RequiresCalibration()
        {
            return (false);
        }
        /// <summary>
        /// The requested freq is ignored. The current fixed rate for the type is returned, so a
        /// caller can compare it with what it asked for.
        /// </summary>
        public override double SetAcquisitionFreq(Type type, double freq)
        {
            if (!IsConnected())
            {
                return -1;
            }
            if (type == typeof(QuaternionData))
            {
                return GetAcquisitionFreq(typeof(QuaternionData));
            }
            if (type == typeof(EMGData))
            {
                return GetAcquisitionFreq(typeof(EMGData));
            }
            return -1;
        }
        public override bool SetProperty(Sensor.SensorProperties property, bool propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            return false;
        }
        public override bool SetProperty(Sensor.SensorProperties property, int propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            return false;
        }
        public override bool SetProperty(Sensor.SensorProperties property, double propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            return false;
        }
        public override bool SetProperty(Sensor.SensorProperties property, string propertyValue)
        {
            // Connected ?
            if (!IsConnected())
            {
            }
            //
            return false;
        }
        // Sensor Specific
        private void ActiveConnection_EMG(object sender, DelsysApiManager.EMGReceivedEventArgs e)
        {
            // Runs on the EMG worker thread. The channel index is the number parsed in Connect
            // minus 1, so "Sensor 3" reads entry 2. A number of 0, or one larger than the channel
            // count, throws IndexOutOfRangeException.
            m_dataStorage.AddData(e.SensorsData[m_num_sensor - 1]);
        }
        // Sensor Specific
        private void ActiveConnection_Quaternion(object sender, DelsysApiManager.QuaternionReceivedEventArgs e)
        {
            // Runs on the IMU worker thread and uses the same index rule as the EMG handler.
            m_dataStorage.AddData(e.SensorsData[m_num_sensor - 1]);
        }
        /// <summary>
        /// The order matters. Streaming is started, or joined if already running, and counted. Only
        /// then is storage reset and buffered, and the events are subscribed last, so no data
        /// arrives before the buffers exist.
        /// </summary>
        public override bool StartAcquisition(DataStorage dataStorage)
        {
            // Does it require initialization?
            if (!IsConnected())
            {
                return (false);
            }
            // Send command start
            if (DelsysApiManagerSingleton.DelsysApiManager.Start() != 0)
            { return (false); }
            // Count it
            DelsysApiManagerSingleton.DelsysApiManager.addSensorConnected();
            //
            if (!DelsysApiManagerSingleton.DelsysApiManager.isRecording())
            { return (false); }

            m_dataStorage = dataStorage;
            // Reset comes before the buffers are added, so earlier buffers do not carry over.
            m_dataStorage.ResetStorage();
            // Each buffer is sized with that type's fixed rate: 74 Hz for quaternions and 1778 Hz
            // for EMG.
            double paq = GetAcquisitionFreq(typeof(QuaternionData));
            if (paq > 0)
            {
                m_dataStorage.AddBuffer(typeof(QuaternionData), paq);
            }
            if (paq == 0)
            {
                return false;
            }
            double pae = GetAcquisitionFreq(typeof(EMGData));
            if (pae > 0)
            {
                m_dataStorage.AddBuffer(typeof(EMGData), pae);
            }
            if (pae == 0)
            {
                return false;
            }
            // EMG
            DelsysApiManagerSingleton.DelsysApiManager.EMGReceivedEvent += new EventHandler<DelsysApiManager.EMGReceivedEventArgs>(ActiveConnection_EMG);
            // IMU
            DelsysApiManagerSingleton.DelsysApiManager.QuaternionReceivedEvent += new EventHandler<DelsysApiManager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);

            return true;
        }
        /// <summary>
        /// If another sensor has already stopped the shared stream, this only unsubscribes and
        /// returns false, leaving the count unchanged. Otherwise it decrements the count and stops
        /// streaming for every sensor.
        /// </summary>
        public override bool StopAcquisition()
        {
            // Does it require initialization?
            if (!IsConnected())
            {
                return (false);
            }
            // Does it can stop
            if (!DelsysApiManagerSingleton.DelsysApiManager.isRecording())
            {
                // Event removal matches on target and method, so a new delegate instance removes
                // the one added in StartAcquisition.
                DelsysApiManagerSingleton.DelsysApiManager.EMGReceivedEvent -= new EventHandler<DelsysApiManager.EMGReceivedEventArgs>(ActiveConnection_EMG);
                DelsysApiManagerSingleton.DelsysApiManager.QuaternionReceivedEvent -= new EventHandler<DelsysApiManager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);
                return (false);
            }
            // Count it
            DelsysApiManagerSingleton.DelsysApiManager.removeSensorConnected();
            // Send command stop
            int err = DelsysApiManagerSingleton.DelsysApiManager.Stop();
            // EMG
            DelsysApiManagerSingleton.DelsysApiManager.EMGReceivedEvent -= new EventHandler<DelsysApiManager.EMGReceivedEventArgs>(ActiveConnection_EMG);
            // IMU
            DelsysApiManagerSingleton.DelsysApiManager.QuaternionReceivedEvent -= new EventHandler<DelsysApiManager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);
            // Error
            if (err != 0)
            { return (false); }
            //
            return true;
        }
        public override bool Connect(ConnectionInfo connectionInfo)
        {
            m_friendly_name = connectionInfo.GetFriendlyNameOfDevice();
            // Takes the first run of digits in the name as the channel number, for example "EMG 12
            // (A)" gives 12. A name with no digits makes int.Parse throw FormatException.
            m_num_sensor = int.Parse(Regex.Match(m_friendly_name, @"\d+").Value);
            // The cast with as yields null when the copy is not a ConnectionInfo_DelsysAPI.
            m_connectionInfo = connectionInfo.GetCopy() as ConnectionInfo_DelsysAPI;
            m_connected = true;
            //
            return true;
        }
        public override bool ConnectSerial(string portName)
        {
            return false;
        }
        public override bool Disconnect()
        {
            // Only unsubscribes; it does not stop the shared stream or change the sensor count.
            DelsysApiManagerSingleton.DelsysApiManager.EMGReceivedEvent -= new EventHandler<DelsysApiManager.EMGReceivedEventArgs>(ActiveConnection_EMG);
            DelsysApiManagerSingleton.DelsysApiManager.QuaternionReceivedEvent -= new EventHandler<DelsysApiManager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);
            m_connected = false;
            //
            return true;
        }
        public override bool IsConnected()
        {
            return m_connected;
        }
        public override bool CheckConnection()
        {
            // Reports only the local flag set by Connect; the device is not queried.
            return m_connected;
        }
    }
}
