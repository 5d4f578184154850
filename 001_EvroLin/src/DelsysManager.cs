/*
 * Wraps the native Delsys data link in a manager that turns polled native frames into .NET events.
 * Start begins native reading and launches two background threads, one for IMU and one for EMG.
 * Each thread asks the native layer for channel and frame counts, reads every frame it has not yet
 * seen, and raises one event per frame carrying one sample per channel. Stop ends native reading,
 * sets the static stop flags and joins both threads. Threads, flags, recording state and the
 * connection counter are static, and the workers reach the instance through
 * DelsysManagerSingleton.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;


namespace EvroLin
{
    internal class DelsysManager
    {
        /// <summary>
        /// Selects which native call family the dispatch methods use; Unknown, or any other value,
        /// makes them return 0 or -2 without calling native code.
        /// </summary>
        public enum SensorBehaviour { Unknown = 0, EMG = 1, IMU = 2 };

        /// <summary>
        /// Both events are raised on the worker threads: EMG on the EMG thread and quaternions on
        /// the IMU thread. Handlers therefore run there, never on the thread that called Start.
        /// </summary>
        public event EventHandler<EMGReceivedEventArgs> EMGReceivedEvent;
        public event EventHandler<QuaternionReceivedEventArgs> QuaternionReceivedEvent;

        /// <summary>
        /// Carries one EMG frame: SensorsData has one element per EMG channel, indexed from 0 by
        /// channel, all stamped with the same frame time.
        /// </summary>
        public class EMGReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public EMGData[] SensorsData { get; set; }
            public EMGReceivedEventArgs(EMGData[] sensorsData)
            {
                SensorsData = sensorsData;
            }
        }

        public class QuaternionReceivedEventArgs : EventArgs
        {
            private DataStorage dataStorage;
            public void setDataStorage(ref DataStorage dataStorage)
            {
                this.dataStorage = dataStorage;
            }
            public QuaternionData[] SensorsData { get; set; }
            public QuaternionReceivedEventArgs(QuaternionData[] sensorsData)
            {
                SensorsData = sensorsData;
            }
        }

        /// <summary>
        /// The delegate is read into a local first, so a handler removed on another thread between
        /// the null check and the call cannot leave a null to invoke.
        /// </summary>
        private void onEMGReceivedEvent(EMGReceivedEventArgs args)
        {
            EventHandler<EMGReceivedEventArgs> e = EMGReceivedEvent;
            if (e != null)
            {
                e(this, args);
            }
        }
        private void onQuaternionReceivedEvent(QuaternionReceivedEventArgs args)
        {
            EventHandler<QuaternionReceivedEventArgs> e = QuaternionReceivedEvent;
            if (e != null)
            {
                e(this, args);
            }
        }

        /// <summary>
        /// Serializes Start, Stop and the connection counter, since several sensors share this
        /// manager and may call them from different threads.
        /// </summary>
        object m_lockAcqStartStop = new object();
        /// <summary>
        /// Created in the Unstarted state when the type is initialized. Start reuses it the first
        /// time and builds a new Thread once it has Stopped, because a finished thread cannot be
        /// started again.
        /// </summary>
        private static Thread t_imu = new Thread(workerIMU);
        /// <summary>
        /// Volatile so the worker loop sees a change made under the lock in Stop without any other
        /// synchronization.
        /// </summary>
        private static volatile bool _stop_IMU = false;
        private static Thread t_emg = new Thread(workerEMG);
        private static volatile bool _stop_EMG = false;
        /// <summary>
        /// Loops until _stop_IMU is set; each pass reads the IMU channel count, then the IMU frame
        /// count, and emits every frame from the last count seen up to the new one.
        /// </summary>
        private static void workerIMU()
        {
            // Local to the thread, so a thread started by a later Start begins again at frame 0.
            int last_nframes_imu_read = 0;
            while (!_stop_IMU)
            {
                int sensorNum = DelsysManagerSingleton.DelsysManager.getNumChannels();
                // No channels skips this pass; polling goes on until Stop().
                if (sensorNum <= 0)
                {
                    continue;
                }
                int nframes_imu = DelsysManagerSingleton.DelsysManager.getNumFrames(SensorBehaviour.IMU);
                if (nframes_imu > 0)
                {
                    QuaternionData[] qData;
                    // Example: with 10 frames already read and a native count of 13, frames 10, 11
                    // and 12 each become one event, and the counter then moves to 13.
                    for (int frame = last_nframes_imu_read; frame < nframes_imu; frame++)
                    {
                        qData = new QuaternionData[sensorNum];
                        for (int nSensor = 0; nSensor < sensorNum; nSensor++)
                        {
                            // The copied buffer holds nine floats per channel and frame; only the
                            // first four are used, as W, X, Y, Z.
                            float[] value = DelsysManagerSingleton.DelsysManager.getValueIMUNative(nSensor, frame);
                            QuaternionData q = new QuaternionData();
                            long start = 0;
                            // Every channel of a frame gets the same frame time. Convert.ToDecimal
                            // throws if the native double is NaN, infinite or outside decimal
                            // range, and nothing in this loop catches it.
                            q.time = Convert.ToDecimal(DelsysManagerSingleton.DelsysManager.getTimeNative(SensorBehaviour.IMU, frame, ref start));
                            q.SetWXYZ(value[0], value[1], value[2], value[3]);
                            qData[nSensor] = q;
                        }
                        DelsysManagerSingleton.DelsysManager.onQuaternionReceivedEvent(new QuaternionReceivedEventArgs(qData));
                    }
                    // Stored only after the whole range is emitted, so the next pass starts at the
                    // first frame not yet sent.
                    last_nframes_imu_read = nframes_imu;
                }
            }
        }

        /// <summary>
        /// Same loop as the IMU worker, but over the EMG channels, and it reads one float per
        /// channel and frame.
        /// </summary>
        private static void workerEMG()
        {
            int last_nframes_emg_read = 0;
            while (!_stop_EMG)
            {

                // Takes the EMG channel count from native code directly, whereas getNumChannels
                // returns the IMU count that the IMU worker uses.
                int sensorNum = DelsysDataLinkNative.callGetNumChannelsEMGNative(DelsysDataLinkNative.delsys_singleton_ptr);
                if (sensorNum <= 0)
                {
                    continue;
                }
                int nframes_emg = DelsysManagerSingleton.DelsysManager.getNumFrames(SensorBehaviour.EMG);
                if (nframes_emg > 0)
                {
                    EMGData[] eData;
                    for (int frame = last_nframes_emg_read; frame < nframes_emg; frame++)
                    {
                        eData = new EMGData[sensorNum];
                        for (int nSensor = 0; nSensor < sensorNum; nSensor++)
                        {
                            float value = DelsysManagerSingleton.DelsysManager.getValueNative(nSensor, frame);
                            EMGData e = new EMGData();
                            long start = 0;
                            e.time = Convert.ToDecimal(DelsysManagerSingleton.DelsysManager.getTimeNative(SensorBehaviour.EMG, frame, ref start));
                            e.value = value;
                            eData[nSensor] = e;
                        }
                        DelsysManagerSingleton.DelsysManager.onEMGReceivedEvent(new EMGReceivedEventArgs(eData));
                    }
                    last_nframes_emg_read = nframes_emg;
                }
            }
        }

        /// <summary>
        /// _recording changes only inside the lock in Start, Stop and InitializeDelsysManager's
        /// reset; the counter changes only under the lock, and Stop does not consult it.
        /// </summary>
        private static volatile bool _recording = false;
        private static volatile int _sensors_conencted = 0;
        public bool isRecording()
        {
            return _recording;
        }
        public int getSensorsConnected()
        {
            return _sensors_conencted;
        }
        public void addSensorConnected()
        {
            lock (m_lockAcqStartStop)
            {
                _sensors_conencted++;
            }
        }
        public void removeSensorConnected()
        {
            lock (m_lockAcqStartStop)
            {
                _sensors_conencted--;
            }
        }

        /// <summary>
        /// Returns -100 without touching native code when config or its folder is null, or when the
        /// folder is non-empty and missing. Otherwise it returns Init's nonzero code, -102 when
        /// setting the native mode fails, or 0. An empty folder passes the check.
        /// </summary>
        public int InitializeDelsysManager(DelsysConfigData config)
        {
            if (config == null || config.m_configFolder == null || (config.m_configFolder != "" && !Directory.Exists(config.m_configFolder)))
            {
                return -100;
            }
            _recording = false;
            // Init receives the full path of delsysconfig.xml inside the folder, not the folder
            // itself.
            int ret = Init(Path.Combine(config.m_configFolder, "delsysconfig.xml"));
            if (ret != 0)
                return ret;
            ret = DelsysDataLinkNative.callSetModeNative(DelsysDataLinkNative.delsys_singleton_ptr, 66) ?
                    0 : -102;
            return ret;
        }

        /// <summary>
        /// Hands the given path to native initialization and returns its code unchanged;
        /// InitializeDelsysManager treats only 0 as success.
        /// </summary>
        public int Init(string configFolder)
        {
            return DelsysDataLinkNative.callInitNative(DelsysDataLinkNative.delsys_singleton_ptr, configFolder);
        }

        /// <summary>
        /// Returns 0 at once if already recording, so each sensor may call it. Otherwise it returns
        /// the native start code, and the threads are launched only when that code is 0.
        /// </summary>
        public int Start()
        {
            lock (m_lockAcqStartStop)
            {
                if (_recording)
                    return 0;
                int ret = DelsysDataLinkNative.callStartReadingDataNative(DelsysDataLinkNative.delsys_singleton_ptr);
                if (ret == 0)
                {
                    // Flags are cleared before the threads start; a thread started with its flag
                    // still set would exit on its first check.
                    _stop_IMU = false;
                    _stop_EMG = false;
                    _recording = true;
                    if(t_imu.ThreadState == ThreadState.Stopped)
                        t_imu = new Thread(workerIMU);
                    t_imu.IsBackground = true;
                    t_imu.Start();
                    if(t_emg.ThreadState == ThreadState.Stopped)
                        t_emg = new Thread(workerEMG);
                    t_emg.IsBackground = true;
                    t_emg.Start();
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns 0 if not recording. On a nonzero native code the threads keep running and
        /// recording stays set.
        /// </summary>
        public int Stop()
        {
            lock (m_lockAcqStartStop)
            {
                if (!_recording)
                    return 0;
                int ret = DelsysDataLinkNative.callStopReadingDataNative(DelsysDataLinkNative.delsys_singleton_ptr);
                if (ret == 0)
                {
                    _recording = false;
                    // Each worker checks its flag once per pass, so Join returns after the pass in
                    // progress, and any events it raises, completes. Join runs inside the lock, so
                    // Start and the counter methods wait until both threads have ended.
                    _stop_IMU = true;
                    _stop_EMG = true;
                    t_imu.Join();
                    t_emg.Join();
                }
                return ret;
            }
        }

        public void UpdateSensors()
        {
            DelsysDataLinkNative.callUpdateSensorsStatus(DelsysDataLinkNative.delsys_singleton_ptr);
        }

        /// <summary>
        /// Returns the IMU channel count, which the IMU worker uses as its per-frame array size.
        /// </summary>
        public int getNumChannels()
        {
            return DelsysDataLinkNative.callGetNumChannelsIMUNative(DelsysDataLinkNative.delsys_singleton_ptr);
        }

        public int getMemoryRequiredPerSecond()
        {
            return DelsysDataLinkNative.callGetMemoryRequiredPerSecondNative(DelsysDataLinkNative.delsys_singleton_ptr);
        }

        /// <summary>
        /// EMG and IMU keep separate native frame counts; any other behaviour yields 0, so a caller
        /// sees no frames.
        /// </summary>
        public int getNumFrames(SensorBehaviour behaviour)
        {
            if (behaviour == SensorBehaviour.EMG)
                return DelsysDataLinkNative.callGetNumFramesNative(DelsysDataLinkNative.delsys_singleton_ptr);
            else if (behaviour == SensorBehaviour.IMU)
                return DelsysDataLinkNative.callGetNumFramesIMUNative(DelsysDataLinkNative.delsys_singleton_ptr);

            return 0;
        }

        public float getValueNative(int numChannel, int numFrame)
        {
            return DelsysDataLinkNative.callGetValueNative(DelsysDataLinkNative.delsys_singleton_ptr, numChannel, numFrame);
        }

        public float[] getValueIMUNative(int numChannel, int numFrame)
        {
            IntPtr ptr = DelsysDataLinkNative.callGetValueIMUNative(DelsysDataLinkNative.delsys_singleton_ptr, numChannel, numFrame);
            // Marshal.Copy copies the nine floats into a new managed array, so the returned array
            // does not refer to native memory.
            float[] arr = new float[9];
            Marshal.Copy(ptr, arr, 0, 9);
            return arr;
        }

        public int getStartTimeNative(SensorBehaviour behaviour, ref long start_time)
        {
            if (behaviour == SensorBehaviour.EMG)
                return DelsysDataLinkNative.callGetStartTimeNative(DelsysDataLinkNative.delsys_singleton_ptr, ref start_time);
            else if (behaviour == SensorBehaviour.IMU)
                return DelsysDataLinkNative.callGetStartTimeIMUNative(DelsysDataLinkNative.delsys_singleton_ptr, ref start_time);

            return -2;
        }

        public int getEndTimeNative(SensorBehaviour behaviour, ref long start_time)
        {
            if (behaviour == SensorBehaviour.EMG)
                return DelsysDataLinkNative.callGetEndTimeNative(DelsysDataLinkNative.delsys_singleton_ptr, ref start_time);
            else if (behaviour == SensorBehaviour.IMU)
                return DelsysDataLinkNative.callGetEndTimeIMUNative(DelsysDataLinkNative.delsys_singleton_ptr, ref start_time);

            return -2;
        }

        /// <summary>
        /// Returns the frame's time from the EMG or IMU call, or -2 for any other behaviour. The
        /// workers pass a zero local and use only the returned double.
        /// </summary>
        public double getTimeNative(SensorBehaviour behaviour, int numFrame, ref long frame_time)
        {
            if (behaviour == SensorBehaviour.EMG)
                return DelsysDataLinkNative.callGetTimeNative(DelsysDataLinkNative.delsys_singleton_ptr, numFrame, ref frame_time);
            else if (behaviour == SensorBehaviour.IMU)
                return DelsysDataLinkNative.callGetTimeIMUNative(DelsysDataLinkNative.delsys_singleton_ptr, numFrame, ref frame_time);

            return -2;
        }
    }
}
