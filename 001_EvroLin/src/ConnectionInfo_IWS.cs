/*
 * Entry for an IWS device that wraps one result of the NgimuApi connection search. The result's
 * DeviceDescriptor serves as both ID and display name, and sensor-type queries use the IMU-only
 * defaults.
 */
using NgimuApi.SearchForConnections;

namespace EvroLin
{
    class ConnectionInfo_IWS : ConnectionInfo
    {

        /// <summary>
        /// Only the constructors set this, so the descriptor the getters return stays fixed for the
        /// life of the entry.
        /// </summary>
        public ConnectionSearchResult ImuApiConnectionInfo { get; private set; }

        public override string GetStringID()
        {
            return ImuApiConnectionInfo.DeviceDescriptor;
        }

        public override string GetFriendlyNameOfDevice()
        {
            return ImuApiConnectionInfo.DeviceDescriptor;
        }

        public ConnectionInfo_IWS(ConnectionInfo_IWS other)
        {
            m_sensorModelType = Sensor.SensorModel.IXVATO_IWS;
            m_communicationSystem = other.m_communicationSystem;
            ImuApiConnectionInfo = other.ImuApiConnectionInfo;
        }

        // Factory
        public ConnectionInfo_IWS(ConnectionSearchResult autoConnectionInfo, CommunicationSystem communicationSystem)
        {
            m_sensorModelType = Sensor.SensorModel.IXVATO_IWS;
            m_communicationSystem = communicationSystem;
            ImuApiConnectionInfo = autoConnectionInfo;
        }

        public override ConnectionInfo GetCopy()
        {
            // Returns null for instances of derived types.
            if(GetType() == typeof(ConnectionInfo_IWS))
            {
                return new ConnectionInfo_IWS(this);
            }
            else
            {
                return null;
            }
        }
    }
}
