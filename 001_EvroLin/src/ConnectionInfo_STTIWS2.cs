/*
 * Entry for an IWS2 sensor whose name, read from the native layer during discovery, is both its ID
 * and its display name. It keeps the base IMU-only sensor-type behaviour.
 */
namespace EvroLin
{
    class ConnectionInfo_STTIWS2 : ConnectionInfo
    {
        string m_friendly_name;

        public ConnectionInfo_STTIWS2(ConnectionInfo_STTIWS2 other)
        {
            m_friendly_name = other.m_friendly_name;
            m_sensorModelType = Sensor.SensorModel.IXVATO_IWS2;
            m_communicationSystem = other.m_communicationSystem;
        }

        public ConnectionInfo_STTIWS2(string friendly_name, CommunicationSystem communicationSystem)
        {
            m_friendly_name = friendly_name;
            m_sensorModelType = Sensor.SensorModel.IXVATO_IWS2;
            m_communicationSystem = communicationSystem;
        }

        public override ConnectionInfo GetCopy()
        {
            // Exact-type check: a derived instance yields null instead of a copy.
            if(GetType() == typeof(ConnectionInfo_STTIWS2))
            {
                return new ConnectionInfo_STTIWS2(this);
            }
            else
            {
                return null;
            }
        }

        public override string GetFriendlyNameOfDevice()
        {
            return m_friendly_name;
        }

        /// <summary>
        /// Matching by ID in SensorDiscoverer therefore compares these names.
        /// </summary>
        public override string GetStringID()
        {
            return m_friendly_name;
        }
    }
}
