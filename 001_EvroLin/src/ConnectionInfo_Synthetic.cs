/*
 * Entry for a synthetic sensor defined in the XML config, holding a channel, a stored display name
 * and switchable IMU and EMG flags. Discovery sets both flags from the config right after
 * construction, so the defaults only matter for entries built elsewhere.
 */
namespace EvroLin
{
    class ConnectionInfo_Synthetic : ConnectionInfo
    {
        /// <summary>
        /// Key used to look up the ID in IXVATOSyntheticConfigData.
        /// </summary>
        int m_channel;
        string m_friendlyName;
        bool m_is_imu = true;
        bool m_is_emg = false;

        public ConnectionInfo_Synthetic(int channel, string friendlyName, CommunicationSystem communicationSystem)
        {
            m_channel = channel;
            m_friendlyName = friendlyName;
            m_sensorModelType = Sensor.SensorModel.IXVATO_Synthetic;
            m_communicationSystem = communicationSystem;
        }

        public ConnectionInfo_Synthetic(ConnectionInfo_Synthetic other)
        {
            m_channel = other.m_channel;
            m_friendlyName = other.m_friendlyName;
            m_sensorModelType = Sensor.SensorModel.IXVATO_Synthetic;
            m_communicationSystem = other.m_communicationSystem;
            m_is_imu = other.m_is_imu;
            m_is_emg = other.m_is_emg;
        }

        public override ConnectionInfo GetCopy()
        {
            // Only an exact ConnectionInfo_Synthetic is copied; derived types get null.
            if(GetType() == typeof(ConnectionInfo_Synthetic))
            {
                return new ConnectionInfo_Synthetic(this);
            }
            else
            {
                return null;
            }
        }

        public override string GetFriendlyNameOfDevice()
        {
            return m_friendlyName;
        }

        /// <summary>
        /// Unlike the display name, the ID is looked up from the config by channel on every call.
        /// It therefore follows that lookup rather than the name given at construction.
        /// </summary>
        public override string GetStringID()
        {
            return IXVATOSyntheticConfigData.GetSensorFriendlyName(m_channel);
        }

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
        /// Accepts IMU and EMG and returns true. FSW returns false and leaves both flags as they
        /// were.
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
