/*
 * Delsys device entry whose friendly name is also its ID. Its IMU and EMG flags can be switched
 * independently, so a device can report both types or neither.
 */
namespace EvroLin
{
    class ConnectionInfo_Delsys : ConnectionInfo
    {
        string m_friendly_name;
        /// <summary>
        /// A new entry starts as IMU only, because the naming constructor does not touch these
        /// flags.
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
        /// Copies every field, so GetCopy yields a separate entry with the same name, system and
        /// flags.
        /// </summary>
        public ConnectionInfo_Delsys(ConnectionInfo_Delsys other)
        {
            m_friendly_name = other.m_friendly_name;
            m_sensorModelType = Sensor.SensorModel.Delsys;
            m_communicationSystem = other.m_communicationSystem;
            m_is_imu = other.m_is_imu;
            m_is_emg = other.m_is_emg;
        }

        public ConnectionInfo_Delsys(string friendly_name, CommunicationSystem communicationSystem)
        {
            m_friendly_name = friendly_name;
            m_sensorModelType = Sensor.SensorModel.Delsys;
            m_communicationSystem = communicationSystem;
        }

        public override ConnectionInfo GetCopy()
        {
            // Exact type test: on an instance of a derived type this returns null rather than a
            // base-typed copy.
            if (GetType() == typeof(ConnectionInfo_Delsys))
            {
                return new ConnectionInfo_Delsys(this);
            }
            else
            {
                return null;
            }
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
                    // FSW and any other value are never reported.
                    return false;
            }
        }

        public override bool CanChangeSensorType()
        {
            return true;
        }

        /// <summary>
        /// Returns true once the IMU or EMG flag is written. FSW is rejected with false and changes
        /// nothing.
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
