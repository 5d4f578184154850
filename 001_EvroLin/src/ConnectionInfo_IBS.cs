/*
 * Entry for an IBS device found over Bluetooth or an ISenHub, keyed by its MAC address. It also
 * carries an alias and the path of the alias file it came from. UpdateAlias changes the alias in
 * memory and, when a path is known, writes it back through a short-lived native DevicesDiscoverer.
 */
using GyroSensorAPI_space;
using System;

namespace EvroLin
{
    class ConnectionInfo_IBS : ConnectionInfo
    {
        protected string m_macAddress;
        protected string m_alias;
        protected string m_aliasFilePath;
        protected CommsType m_commsType;
        public override string GetStringID()
        {
            return m_macAddress;
        }

        public string GetMacAddress()
        {
            return m_macAddress;
        }

        public override string GetFriendlyNameOfDevice()
        {
            // The alias is shown only when it differs from the MAC, so alias Knee gives "Knee - "
            // followed by the MAC.
            if (m_macAddress != m_alias)
                return m_alias + " - " + m_macAddress;
            else
                return m_macAddress;
        }

        public ConnectionInfo_IBS(ConnectionInfo_IBS other)
        {
            m_sensorModelType = Sensor.SensorModel.IXVATO_IBS;
            m_macAddress = other.m_macAddress;
            m_alias = other.m_alias;
            m_aliasFilePath = other.m_aliasFilePath;
            m_commsType = other.m_commsType;
            m_communicationSystem = other.m_communicationSystem;
        }

        // Factory
        public ConnectionInfo_IBS(String macAddress, string alias, string aliasFilePath, CommsType commsType, CommunicationSystem communicationSystem)
        {
            m_sensorModelType = Sensor.SensorModel.IXVATO_IBS;
            m_macAddress = macAddress;
            m_alias = alias;
            m_aliasFilePath = aliasFilePath;
            m_commsType = commsType;
            m_communicationSystem = communicationSystem;
        }

        public CommsType GetCommsType()
        {
            return m_commsType;
        }

        public void UpdateAlias(string alias)
        {
            m_alias = alias;
            // A null path, as discovery passes when no config folder exists, leaves the new alias
            // in this object only.
            if (m_aliasFilePath == null)
                return;

            DevicesDiscoverer devicesDiscoverer = DevicesDiscoverer.CreateDevicesDiscoverer();
            // The file is loaded into the native object before the entry for this MAC is updated,
            // and the object is deleted afterwards.
            devicesDiscoverer.ReadAliasFile(m_aliasFilePath);
            devicesDiscoverer.UpdateAliasFile(m_aliasFilePath, m_macAddress, m_alias);
            DevicesDiscoverer.DeleteDevicesDiscoverer(devicesDiscoverer);
        }

        public override ConnectionInfo GetCopy()
        {
            // Only this exact type is copied; instances of derived types get null.
            if(GetType() == typeof(ConnectionInfo_IBS))
            {
                return new ConnectionInfo_IBS(this);
            }
            else
            {
                return null;
            }
        }

    }
}
