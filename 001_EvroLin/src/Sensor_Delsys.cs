/*
 * Adapts one channel of the shared Delsys manager to the Sensor_Base interface. Connect takes the
 * channel number from the digits in the device's friendly name. StartAcquisition starts the shared
 * manager, which does nothing if it is already recording, counts this sensor, adds quaternion and
 * EMG buffers at fixed rates and subscribes to both manager events. Each handler then stores only
 * this channel's element of each frame. StopAcquisition unsubscribes and stops the shared manager,
 * while Disconnect only unsubscribes.
 */
using System;

namespace EvroLin
{
    internal class Sensor_Delsys : Sensor_Base
    {
        #region Private Data

        /// <summary>
        /// Static list read by GetNumberOfFrequencies and GetFrequency; GetAcquisitionFreq returns
        /// its own constants and does not read it.
        /// </summary>
        static double[] m_frequencies = { 74.0 , 222.0 , 148.148 };
        /// <summary>
        /// One-based channel number taken from the friendly name; the handlers index frames with
        /// m_num_sensor - 1.
        /// </summary>
        private int m_num_sensor;
        /// <summary>
        /// Set by Connect and cleared by Disconnect. Nothing queries the device, so CheckConnection
        /// returns the same flag.
        /// </summary>
        private bool m_connected;
        private string m_friendly_name;

        #endregion

        #region Private Methods.
        /// <summary>
        /// Runs on the manager's EMG thread for each frame. Example: a friendly name whose first
        /// digits are 3 gives m_num_sensor 3, so element 2 is read. A number above the frame's
        /// channel count throws IndexOutOfRangeException on that thread.
        /// </summary>
        private void ActiveConnection_EMG(object sender, DelsysManager.EMGReceivedEventArgs e)
        {
            m_dataStorage.AddData(e.SensorsData[m_num_sensor - 1]);
        }
        /// <summary>
        /// Runs on the IMU thread and indexes the quaternion frame the same way, so this sensor's
        /// storage receives data from two threads.
        /// </summary>
        private void ActiveConnection_Quaternion(object sender, DelsysManager.QuaternionReceivedEventArgs e)
        {
            m_dataStorage.AddData(e.SensorsData[m_num_sensor - 1]);
        }
        #endregion

        #region Public Methods.
        public override bool Calibrate(Sensor.CalibrationType type)
        {
            //Not implemented.
            return false;
        }


        public static int GetNumberOfFrequencies()
        {
            return m_frequencies.Length;
        }


        /// <summary>
        /// Returns -1 for an index outside the list, for example 3 or -1.
        /// </summary>
        public static double GetFrequency(int index)
        {
            if (index < 0 || index >= GetNumberOfFrequencies())
                return -1;

            return m_frequencies[index];
        }


        public override bool CanAcquire(Type type)
        {
            if (type == typeof(QuaternionData))
                return true;

            if (type == typeof(EMGData))
                return true;

            return false;
        }


        /// <summary>
        /// Rates are fixed and depend only on the connection flag and the type, not on the manager
        /// or the device; unknown types give -1.
        /// </summary>
        public override double GetAcquisitionFreq(Type type)
        {
            if (!IsConnected())
                return -1;

            if (type == typeof(QuaternionData))
                return 74.0;

            if (type == typeof(EMGData))
                return 1778;

            return -1;
        }


        /// <summary>
        /// The IMU and EMG answers come from the sensor type in the connection info copied at
        /// Connect.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out bool propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = false;
                return false;
            }

            switch (property)
            {
                case Sensor.SensorProperties.IsTimestampSync: //Has Timestamp Sync? Yes
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.IsIMU: //Is IMU?
                    propertyValue = m_connectionInfo.CheckSensorType(ConnectionInfo.SensorType.IMU);
                    return true;
                case Sensor.SensorProperties.IsEMG: //Is EMG?
                    propertyValue = m_connectionInfo.CheckSensorType(ConnectionInfo.SensorType.EMG);
                    return true;
            }

            propertyValue = false;
            return false;
        }


        public override bool GetProperty(Sensor.SensorProperties property, out int propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = 0;
                return false;
            }

            propertyValue = 0;
            return false;
        }


        public override bool GetProperty(Sensor.SensorProperties property, out double propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = 0;
                return false;
            }

            propertyValue = 0;
            return false;
        }


        public override bool GetProperty(Sensor.SensorProperties property, out string propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = "";
                return false;
            }

            switch (property)
            {
                case Sensor.SensorProperties.FriendlyName: //Friendly name of the device.
                    propertyValue = m_friendly_name;
                    return true;
                case Sensor.SensorProperties.SerialNumber: //Serial number of the device.
                    propertyValue = "SerialNumber";
                    return true;
                default:
                    propertyValue = "";
                    return false;
            }

        }


        public override Sensor.SensorModel GetSensorModel()
        {
            return Sensor.SensorModel.Delsys;
        }


        public override bool HasAcquisitionAutoStopped()
        {
            return false;
        }


        public override bool HasBeenCalibrated()
        {
            //Not used.
            return true;
        }


        public override bool RequiresCalibration()
        {
            return false;
        }


        /// <summary>
        /// The requested rate is ignored: the fixed rate for the type is returned, or -1 when
        /// disconnected or the type is unknown.
        /// </summary>
        public override double SetAcquisitionFreq(Type type, double freq)
        {
            if (!IsConnected())
                return -1;

            if (type == typeof(QuaternionData))
                return GetAcquisitionFreq(typeof(QuaternionData));

            if (type == typeof(EMGData))
                return GetAcquisitionFreq(typeof(EMGData));

            return -1;


        }


        public override bool SetProperty(Sensor.SensorProperties property, bool propertyValue)
        {
            if (!IsConnected())
                return false;

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, int propertyValue)
        {
            if (!IsConnected())
                return false;

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, double propertyValue)
        {
            if (!IsConnected())
                return false;

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, string propertyValue)
        {
            if (!IsConnected())
                return false;

            return false;
        }


        public override bool StartAcquisition(DataStorage dataStorage)
        {
            if (!IsConnected())
                return false;

            // A nonzero native start code returns false before storage is taken or handlers are
            // attached.
            if (DelsysManagerSingleton.DelsysManager.Start() != 0)
                return false;

            DelsysManagerSingleton.DelsysManager.addSensorConnected();
            if (!DelsysManagerSingleton.DelsysManager.isRecording())
                return false;

            m_dataStorage = dataStorage;

            m_dataStorage.ResetStorage();

            // While connected both rates are positive constants, so a buffer is added for each
            // type, at 74 and 1778, before the handlers are attached.
            double freq = GetAcquisitionFreq(typeof(QuaternionData));
            if (freq > 0)
                m_dataStorage.AddBuffer(typeof(QuaternionData), freq);
            if (freq == 0)
                return false;

            freq = GetAcquisitionFreq(typeof(EMGData));
            if (freq > 0)
                m_dataStorage.AddBuffer(typeof(EMGData), freq);
            if (freq == 0)
                return false;

            // Handlers are attached last, after storage and buffers are ready; frames the workers
            // emit before this line do not reach this sensor.
            DelsysManagerSingleton.DelsysManager.EMGReceivedEvent += new EventHandler<DelsysManager.EMGReceivedEventArgs>(ActiveConnection_EMG);
            DelsysManagerSingleton.DelsysManager.QuaternionReceivedEvent += new EventHandler<DelsysManager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);

            return true;
        }


        /// <summary>
        /// Stopping any one sensor stops the shared manager and joins both workers, so every other
        /// Delsys sensor subscribed to it also stops receiving frames. The counter is decremented
        /// but not consulted.
        /// </summary>
        public override bool StopAcquisition()
        {
            if (!IsConnected())
                return false;

            // When the manager is not recording, the sensor still leaves the count and
            // unsubscribes, but reports false.
            if (!DelsysManagerSingleton.DelsysManager.isRecording())
            {
                DelsysManagerSingleton.DelsysManager.removeSensorConnected();
                DelsysManagerSingleton.DelsysManager.EMGReceivedEvent -= ActiveConnection_EMG;
                DelsysManagerSingleton.DelsysManager.QuaternionReceivedEvent -= ActiveConnection_Quaternion;
                return false;
            }

            DelsysManagerSingleton.DelsysManager.removeSensorConnected();
            int ret = DelsysManagerSingleton.DelsysManager.Stop();
            // When Stop returned 0 the workers have already been joined, so no handler call is
            // still in progress once these handlers are removed.
            DelsysManagerSingleton.DelsysManager.EMGReceivedEvent -= ActiveConnection_EMG;
            DelsysManagerSingleton.DelsysManager.QuaternionReceivedEvent -= ActiveConnection_Quaternion;

            if (ret != 0)
                return false;

            return true;
        }


        public override bool Connect(ConnectionInfo connectionInfo)
        {
            m_friendly_name = connectionInfo.GetFriendlyNameOfDevice();
            // Does not contact the manager or the device. The channel number is the first run of
            // digits in the friendly name, for example 12 from a name whose first digits are 12.
            m_num_sensor = Int32.Parse(System.Text.RegularExpressions.Regex.Match(m_friendly_name, @"\d+").Value);
            #pragma warning disable IDE0004 // Remove Unnecessary Cast
            // The copy is cast with as, so a ConnectionInfo of another type stores null.
            m_connectionInfo = connectionInfo.GetCopy() as ConnectionInfo_Delsys;
            #pragma warning restore IDE0004 // Remove Unnecessary Cast
            m_connected = true;

            return true;
        }


        public override bool ConnectSerial(string portName)
        {
            return false;
        }


        /// <summary>
        /// Only unsubscribes and clears the flag; it neither stops the shared manager nor changes
        /// the sensor count.
        /// </summary>
        public override bool Disconnect()
        {
            DelsysManagerSingleton.DelsysManager.EMGReceivedEvent -= ActiveConnection_EMG;
            DelsysManagerSingleton.DelsysManager.QuaternionReceivedEvent -= ActiveConnection_Quaternion;
            m_connected = false;

            return true;
        }


        public override bool IsConnected()
        {
            return m_connected;
        }
        public override bool CheckConnection()
        {
            return m_connected;
        }

        #endregion
    }
}
