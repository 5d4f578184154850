/*
 * Adapts one IWS2 device to the sensor interface by routing every hardware call through the native
 * wrapper's shared singleton pointer and the shared Sensor_IWS2_Manager event source. Connect
 * records the device name and a copy of the connection info and has to come first, because every
 * other public method returns false, -1, 0 or an empty string while disconnected.
 * SetAcquisitionFreq caches a rate per data type, and StartAcquisition later reads those rates to
 * decide which DataStorage buffers to create. StartAcquisition then looks up the device's native
 * index and subscribes handlers that copy only this device's samples into the storage.
 * StopAcquisition and Disconnect remove those handlers, and Disconnect also releases the device
 * natively.
 */
using System;

namespace EvroLin {
    /// <summary>
    /// Every instance shares the native singleton pointer and the manager's events with all other
    /// IWS2 sensors, so per-device state lives in the fields below plus the connection info and
    /// storage fields it uses.
    /// </summary>
    class Sensor_IWS2 : Sensor_Base {
        /// <summary>
        /// Native index of this device, set by StartAcquisition from the friendly name; the event
        /// handlers compare it with each event's SensorId to drop samples from other devices.
        /// </summary>
        private int m_num_sensor;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; IsConnected and CheckConnection both return it
        /// without asking the native side.
        /// </summary>
        private bool m_connected;
        /// <summary>
        /// Identifies the device in the native connect, disconnect and index calls, and is also
        /// returned as the FriendlyName property.
        /// </summary>
        private string m_friendly_name;
        /// <summary>
        /// Last rates returned by the native frequency setter, one per data type; they start at 0,
        /// which StartAcquisition treats as disabled, so a type gets no buffer until its rate has
        /// been set.
        /// </summary>
        public double m_quat_freq;
        public double m_accel_freq;
        public double m_magne_freq;
        public double m_temp_freq;
        public double m_batt_freq;
        public double m_rssi_freq;
        /// <summary>
        /// m_is_calibrated holds the last alignment calibration result and is cleared when the
        /// magnetometer is re-enabled; m_ignored_magnetometer mirrors the last IgnoreMagnetometer
        /// value written through SetProperty.
        /// </summary>
        public bool m_is_calibrated, m_ignored_magnetometer;

        /// <summary>
        /// Rate table read through GetNumberOfFrequencies and GetFrequency.
        /// </summary>
        private static double[] frequencies = new double[] {
            50d,
            100d,
            200d,
            400d
        };

        /// <summary>
        /// Only alignment calibration with the magnetometer ignored does any work: it sends
        /// LAST_SensorProperty with true to the native property setter and stores that result as
        /// the calibration state; any other type, or a live magnetometer, returns false and leaves
        /// m_is_calibrated unchanged.
        /// </summary>
        public override bool Calibrate(Sensor.CalibrationType type) {
            if (!IsConnected()) {
                return false;
            }
            if (type == Sensor.CalibrationType.AlignmentCalibration && m_ignored_magnetometer) {
                m_is_calibrated = Sensor_IWS2Native.callSetPropertyNative(Sensor_IWS2Native.iws2_singleton_ptr, Sensor.SensorProperties.LAST_SensorProperty, true);
                return m_is_calibrated;
            }
            return false;
        }

        public static int GetNumberOfFrequencies() {
            return frequencies.Length;
        }

        /// <summary>
        /// Returns -1 for an out-of-range index instead of throwing, e.g. index 2 gives 200 and
        /// index 4 gives -1.
        /// </summary>
        public static double GetFrequency(int index) {
            if (index < 0 || index >= GetNumberOfFrequencies()) {
                return -1;
            }
            return frequencies[index];
        }

        /// <summary>
        /// Accepts exactly the six data types that the event handlers below route into storage; any
        /// other type returns false.
        /// </summary>
        public override bool CanAcquire(Type type) {
            if (type == typeof(QuaternionData)) {
                return true;
            } else if (type == typeof(LocalAccelerometerData)) {
                return true;
            } else if (type == typeof(LocalMagnetometerData)) {
                return true;
            } else if (type == typeof(TemperatureData)) {
                return true;
            } else if (type == typeof(BatteryData)) {
                return true;
            } else if (type == typeof(RssiData)) {
                return true;
            }
            return false;
        }

        public override Sensor.SensorModel GetSensorModel() {
            return Sensor.SensorModel.IXVATO_IWS2;
        }

        /// <summary>
        /// The requested rate is rounded with Convert.ToInt32, which rounds halves to even (100.5
        /// becomes 100, 101.5 becomes 102), and passed as the native argument; the native int
        /// result is cached as that type's rate and returned, or -1 comes back when disconnected or
        /// for an unsupported type.
        /// </summary>
        public override double SetAcquisitionFreq(Type type, double frequency) {
            // This runs before the connection check, so NaN or a value beyond int range throws
            // OverflowException even while disconnected.
            int index = Convert.ToInt32(frequency);

            if (!IsConnected()) {
                return -1;
            }
            if (type == typeof(QuaternionData)) {
                return m_quat_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_quaternion, index);
            } else if (type == typeof(LocalAccelerometerData)) {
                return m_accel_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_local_freeacceleration, index);
            } else if (type == typeof(LocalMagnetometerData)) {
                return m_magne_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_local_magneticfield, index);
            } else if (type == typeof(TemperatureData)) {
                return m_temp_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_temperature, index);
            } else if (type == typeof(BatteryData)) {
                return m_batt_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_batterylevel, index);
            } else if (type == typeof(RssiData)) {
                return m_rssi_freq = (double)Sensor_IWS2Native.callSetFrequenciesNative(Sensor_IWS2Native.iws2_singleton_ptr, (int)IWS2Type.IWS2_TYPE_signalstrength_rssi, index);
            }
            return -1;
        }
        /// <summary>
        /// Reads the cached rate rather than asking the driver, so it reflects the last
        /// SetAcquisitionFreq result, or 0 if none was set.
        /// </summary>
        public override double GetAcquisitionFreq(Type type) {
            if (!IsConnected()) {
                return -1;
            }

            if (type == typeof(QuaternionData)) {
                return m_quat_freq;
            } else if (type == typeof(LocalAccelerometerData)) {
                return m_accel_freq;
            } else if (type == typeof(LocalMagnetometerData)) {
                return m_magne_freq;
            } else if (type == typeof(TemperatureData)) {
                return m_temp_freq;
            } else if (type == typeof(BatteryData)) {
                return m_batt_freq;
            } else if (type == typeof(RssiData)) {
                return m_rssi_freq;
            }
            return -1;
        }

        /// <summary>
        /// Only IsTimestampSync (always true) and IsIMU (from the stored connection info's sensor
        /// type) are handled; the return value tells whether the property was handled, separately
        /// from propertyValue.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out bool propertyValue) {
            if (!IsConnected()) {
                propertyValue = false;
                return false;
            }
            switch (property) {
                case Sensor.SensorProperties.IsTimestampSync:
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.IsIMU:
                    propertyValue = m_connectionInfo.CheckSensorType(ConnectionInfo.SensorType.IMU);
                    return true;
                default:
                    propertyValue = false;
                    return false;
            }
        }

        /// <summary>
        /// No int property is handled, so the result is false with 0 whether connected or not.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out int propertyValue) {
            if (!IsConnected()) {
                propertyValue = 0;
                return false;
            }
            propertyValue = 0;
            return false;
        }
        public override bool GetProperty(Sensor.SensorProperties property, out double propertyValue) {
            if (!IsConnected()) {
                propertyValue = 0;
                return false;
            }
            propertyValue = 0;
            return false;
        }

        /// <summary>
        /// FriendlyName returns the name saved by Connect and SerialNumber returns a fixed string
        /// literal; any other property gives an empty string and false.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out string propertyValue) {
            if (!IsConnected()) {
                propertyValue = "";
                return false;
            }
            switch (property) {
                case Sensor.SensorProperties.FriendlyName:
                    propertyValue = m_friendly_name;
                    return true;
                case Sensor.SensorProperties.SerialNumber:
                    propertyValue = "SerialNumber";
                    return true;
                default:
                    propertyValue = "";
                    return false;
            }
        }
        public override bool HasAcquisitionAutoStopped() {
            return false;
        }

        public override bool HasBeenCalibrated() {
            return m_is_calibrated;
        }

        public override bool RequiresCalibration() {
            return false;
        }

        /// <summary>
        /// Only IgnoreMagnetometer is handled: the native setter is called first, then the local
        /// flag takes the requested value whatever the native call returned, and the native result
        /// is what the caller gets.
        /// </summary>
        public override bool SetProperty(
            Sensor.SensorProperties property,
            bool propertyValue) {
            if (!IsConnected()) {
                return false;
            }
            if (property == Sensor.SensorProperties.IgnoreMagnetometer)
            {
                var NativRes = Sensor_IWS2Native.callSetPropertyNative(Sensor_IWS2Native.iws2_singleton_ptr, property, propertyValue);
                m_ignored_magnetometer = propertyValue;
                // Re-enabling the magnetometer clears the calibration flag, so HasBeenCalibrated
                // reports false until Calibrate succeeds again, which itself needs the
                // magnetometer to be ignored.
                if (!m_ignored_magnetometer) {
                    m_is_calibrated = false; // Erase last orientation calibration
                }
                return NativRes;
            }
            return false;
        }
        public override bool SetProperty(Sensor.SensorProperties property, int propertyValue) {
            if (!IsConnected()) {
                return false;
            }
            return false;
        }
        public override bool SetProperty(
            Sensor.SensorProperties property,
            double propertyValue) {
            if (!IsConnected()) {
                return false;
            }
            return false;
        }

        public override bool SetProperty(Sensor.SensorProperties property, string propertyValue) {
            if (!IsConnected()) {
                return false;
            }
            // No string property
            return false;
        }

        /// <summary>
        /// The manager raises each event for every IWS2 device, so each handler keeps only samples
        /// whose SensorId equals the index found in StartAcquisition and adds them to the storage
        /// given to that call.
        /// </summary>
        private void ActiveConnection_Quaternion(object sender, Sensor_IWS2_Manager.QuaternionReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }
        private void ActiveConnection_Accelerometer(object sender, Sensor_IWS2_Manager.LocalAccelerometerReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }
        private void ActiveConnection_Magnetometer(object sender, Sensor_IWS2_Manager.LocalMagnetometerReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }
        private void ActiveConnection_Temperature(object sender, Sensor_IWS2_Manager.TemperatureReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }
        private void ActiveConnection_Battery(object sender, Sensor_IWS2_Manager.BatteryReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }
        private void ActiveConnection_Rssi(object sender, Sensor_IWS2_Manager.RssiReceivedEventArgs e) {
            if (m_num_sensor == e.SensorId) {
                m_dataStorage.AddData(e.SensorsData);
            }
        }

        /// <summary>
        /// Order matters: the storage is reset and given one buffer per type with a positive cached
        /// rate, then the device index is looked up so the handlers filter correctly, and the
        /// shared manager is started only after all six handlers are attached.
        /// </summary>
        public override bool StartAcquisition(DataStorage dataStorage) {
            // When not connected, a stored connection info still triggers a native disconnect of
            // this device name before the call fails.
            if (!m_connected) {
                if (m_connectionInfo != null) {
                    Sensor_IWS2Native.callDisconnectSpecificSensorNative(Sensor_IWS2Native.iws2_singleton_ptr, m_connectionInfo.GetCommunicationSystem(), m_friendly_name);
                }
                return false;
            }
            m_dataStorage = dataStorage;
            m_dataStorage.ResetStorage();

            double quat_freq = GetAcquisitionFreq(typeof(QuaternionData));
            double accel_freq = GetAcquisitionFreq(typeof(LocalAccelerometerData));
            double magne_freq = GetAcquisitionFreq(typeof(LocalMagnetometerData));
            double temp_freq = GetAcquisitionFreq(typeof(TemperatureData));
            double batt_freq = GetAcquisitionFreq(typeof(BatteryData));
            double rssi_freq = GetAcquisitionFreq(typeof(RssiData));

            // A rate of 0 (never set) or a non-positive native result leaves that type without a
            // buffer; e.g. if only quaternions were set, only the quaternion buffer exists.
            if (quat_freq > 0) {
                m_dataStorage.AddBuffer(typeof(QuaternionData), quat_freq);
            }
            if (accel_freq > 0) {
                m_dataStorage.AddBuffer(typeof(LocalAccelerometerData), accel_freq);
            }
            if (magne_freq > 0) {
                m_dataStorage.AddBuffer(typeof(LocalMagnetometerData), magne_freq);
            }
            if (temp_freq > 0) {
                m_dataStorage.AddBuffer(typeof(TemperatureData), temp_freq);
            }
            if (batt_freq > 0) {
                m_dataStorage.AddBuffer(typeof(BatteryData), batt_freq);
            }
            if (rssi_freq > 0) {
                m_dataStorage.AddBuffer(typeof(RssiData), rssi_freq);
            }

            // Uses the same name and communication system that Connect passed to the native
            // connect.
            m_num_sensor = Sensor_IWS2Native.callGetSensorIndexNative(Sensor_IWS2Native.iws2_singleton_ptr, m_friendly_name, m_connectionInfo.GetCommunicationSystem());
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.QuaternionReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.QuaternionReceivedEventArgs>(ActiveConnection_Quaternion);
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalAccelerometerReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.LocalAccelerometerReceivedEventArgs>(ActiveConnection_Accelerometer);
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalMagnetometerReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.LocalMagnetometerReceivedEventArgs>(ActiveConnection_Magnetometer);
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.TemperatureReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.TemperatureReceivedEventArgs>(ActiveConnection_Temperature);
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.BatteryReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.BatteryReceivedEventArgs>(ActiveConnection_Battery);
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.RssiReceivedEvent +=
                new EventHandler<Sensor_IWS2_Manager.RssiReceivedEventArgs>(ActiveConnection_Rssi);
            // Start acts on the manager shared by all IWS2 sensors.
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.Start();

            return true;
        }
        /// <summary>
        /// Detaches this instance's handlers and stops the shared manager; the storage is not
        /// touched and the connected flag stays set.
        /// </summary>
        public override bool StopAcquisition() {
            if (!m_connected) {
                return false;
            }
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.QuaternionReceivedEvent -= ActiveConnection_Quaternion;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalAccelerometerReceivedEvent -= ActiveConnection_Accelerometer;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalMagnetometerReceivedEvent -= ActiveConnection_Magnetometer;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.TemperatureReceivedEvent -= ActiveConnection_Temperature;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.BatteryReceivedEvent -= ActiveConnection_Battery;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.RssiReceivedEvent -= ActiveConnection_Rssi;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.Stop();

            return true;
        }

        /// <summary>
        /// The argument's copy has to be a ConnectionInfo_STTIWS2, since otherwise the as-cast
        /// yields null and the native call line throws NullReferenceException; the native int
        /// result is not read, and the method reports success once that call returns.
        /// </summary>
        public override bool Connect(ConnectionInfo connectionInfo) {
            m_friendly_name = connectionInfo.GetFriendlyNameOfDevice();
            m_connectionInfo = connectionInfo.GetCopy() as ConnectionInfo_STTIWS2;
            Sensor_IWS2Native.callConnectSpecificSensorNative(Sensor_IWS2Native.iws2_singleton_ptr, m_connectionInfo.GetCommunicationSystem(), m_friendly_name);
            m_connected = true;
            return true;
        }
        public override bool ConnectSerial(string portName) { return false; }
        /// <summary>
        /// Returns true at once when already disconnected; otherwise it detaches the handlers,
        /// disconnects the device natively by name and clears the flag, without stopping the shared
        /// manager.
        /// </summary>
        public override bool Disconnect() {
            if (!m_connected) {
                return true;
            }
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.QuaternionReceivedEvent -= ActiveConnection_Quaternion;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalAccelerometerReceivedEvent -= ActiveConnection_Accelerometer;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.LocalMagnetometerReceivedEvent -= ActiveConnection_Magnetometer;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.TemperatureReceivedEvent -= ActiveConnection_Temperature;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.BatteryReceivedEvent -= ActiveConnection_Battery;
            Sensor_IWS2_ManagerSingleton.Sensor_IWS2_Manager.RssiReceivedEvent -= ActiveConnection_Rssi;
            Sensor_IWS2Native.callDisconnectSpecificSensorNative(Sensor_IWS2Native.iws2_singleton_ptr, m_connectionInfo.GetCommunicationSystem(), m_friendly_name);
            m_connected = false;
            return true;
        }

        public override bool IsConnected() {
            return m_connected;
        }

        public override bool CheckConnection() {
            return m_connected;
        }
    };

    /// <summary>
    /// Data type numbers of the native driver; the order is the one the manager's worker switch
    /// reads (0..5).
    /// </summary>
    enum IWS2Type {
        /// <summary>
        /// Values 0 to 5 are cast to int and passed as the type argument of the native frequency
        /// setter.
        /// </summary>
        IWS2_TYPE_quaternion,
        IWS2_TYPE_local_freeacceleration,
        IWS2_TYPE_local_magneticfield,
        IWS2_TYPE_temperature,
        IWS2_TYPE_batterylevel,
        IWS2_TYPE_signalstrength_rssi
    };
}
