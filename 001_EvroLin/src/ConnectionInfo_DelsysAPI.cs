/*
 * Entry for a device found through the Delsys API manager. It is built like the Delsys entry but
 * tagged with the DelsysAPI model, and its friendly name doubles as ID and display name.
 */
namespace EvroLin
{
    class ConnectionInfo_DelsysAPI : ConnectionInfo
    {
        string m_friendly_name;
        /// <summary>
        /// These defaults give an IMU-only entry until EnableSensorType changes them.
        /// </summary>
        bool m_is_imu = true;
        bool m_is_emg = false;

        public override string GetStringID()
        {
            return m_friendly_name;
        }

        public override string GetFriendlyNameOfDevice()
        {
            return m_friendly_name;
        }

        /// <summary>
        /// Carries over the name, communication system and both flags. The model is set here rather
        /// than copied.
        /// </summary>
        public ConnectionInfo_DelsysAPI(ConnectionInfo_DelsysAPI other)
        {
            m_friendly_name = other.m_friendly_name;
            m_sensorModelType = Sensor.SensorModel.DelsysAPI;
            m_communicationSystem = other.m_communicationSystem;
            m_is_imu = other.m_is_imu;
            m_is_emg = other.m_is_emg;
        }

        public ConnectionInfo_DelsysAPI(string friendly_name, CommunicationSystem communicationSystem)
        {
            m_friendly_name = friendly_name;
            m_sensorModelType = Sensor.SensorModel.DelsysAPI;
            m_communicationSystem = communicationSystem;
        }

        public override ConnectionInfo GetCopy()
        {
            // Returns null when this object is of a type derived from this class.
            if (GetType() == typeof(ConnectionInfo_DelsysAPI))
            {
                return new ConnectionInfo_DelsysAPI(this);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// IMU and EMG are answered from their own flags, so both can be true at once. FSW is
        /// always false.
        /// </summary>
        public override bool CheckSensorType(SensorType sensor_type)
        {
            switch (sensor_type)
            {
                case SensorType.IMU:
                    return m_is_imu;
                case SensorType.EMG:
                    return m_is_emg;
                default:
                    return false;
            }
        }

        public override bool CanChangeSensorType()
        {
            return true;
        }

        /// <summary>
        /// A result of true means the flag was written. Only IMU and EMG are accepted, so (FSW,
        /// true) returns false.
        /// </summary>
        public override bool EnableSensorType(SensorType sensor_type, bool enabled)
        {
            switch (sensor_type)
            {
                case SensorType.IMU:
                    m_is_imu = enabled;
                    return true;
                case SensorType.EMG:
                    m_is_emg = enabled;
                    return true;
                default:
                    return false;
            }
        }
    }
}
