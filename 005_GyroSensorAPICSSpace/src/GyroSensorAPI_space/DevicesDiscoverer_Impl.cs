/*
 * Tracks devices found over a chosen transport and maps their names to user-given aliases kept in
 * an XML file. SetCommsType builds the comms object, and it must run before DiscoverDevices, which
 * has that object fill the address list. The alias table lives in memory: ReadAliasFile replaces
 * it from disk, UpdateAliasFile edits one entry and rewrites the whole file through
 * WriteAliasFile, and GetAlias and GetParameter translate in either direction. GetAliasOfDevice
 * joins the two lists by looking up a discovered address in the alias table.
 */
using System.Collections;
using System.Xml;
using System.IO;
using System.Security;
using GyroSensorAPI_CS_Space;

namespace GyroSensorAPI_space
{
    internal class DevicesDiscoverer_Impl : DevicesDiscoverer
    {
        protected CommsType m_commsType;
        protected DeviceComms_Base m_deviceComms;
        /// <summary>
        /// Discovered device names as strings, filled by the comms object in DiscoverDevices;
        /// GetNameOfDevice indexes into it directly.
        /// </summary>
        private ArrayList m_addressList;
        /// <summary>
        /// Holds Alias entries in file order; lookups return the first match, so with duplicate
        /// parameters or aliases only the earliest entry is used.
        /// </summary>
        private ArrayList m_aliasList;

        public DevicesDiscoverer_Impl()
        {
            m_deviceComms = null;
            m_addressList = new ArrayList();
            m_aliasList = new ArrayList();
        }
        ~DevicesDiscoverer_Impl()
        {
            // The finalizer only drops the comms reference through Destroy.
            Destroy();
        }

        public override void Destroy()
        {
            m_deviceComms = null;
        }

        public override void SetCommsType(CommsType commsType)
        {
            m_commsType = commsType;
            // Cleared first so that a value matching no case leaves no comms object, and a later
            // DiscoverDevices then fails on null.
            m_deviceComms = null;

            switch (m_commsType)
            {
                case CommsType.ISerial_COM:
                    m_deviceComms = new DeviceComms_IXVATO_IBS(HardwareComms_Base.HardwareCommsType.Serial_COM);
                    break;
                case CommsType.ThirtyTwoFeet:
                    m_deviceComms = new DeviceComms_IRN(HardwareComms_Base.HardwareCommsType.ThirtyTwoFeet);
                    break;
                case CommsType.IThirtyTwoFeet:
                    m_deviceComms = new DeviceComms_IXVATO_IBS(HardwareComms_Base.HardwareCommsType.ThirtyTwoFeet);
                    break;
                case CommsType.iSenHub:
                    m_deviceComms = new DeviceComms_IRN(HardwareComms_Base.HardwareCommsType.iSenHub);
                    break;
                case CommsType.IiSenHub:
                    m_deviceComms = new DeviceComms_IXVATO_IBS(HardwareComms_Base.HardwareCommsType.iSenHub);
                    break;                    
                case CommsType.Serial_COM:
                    m_deviceComms = new DeviceComms_IRN(HardwareComms_Base.HardwareCommsType.Serial_COM);
                    break;
            }
        }

        public override bool DiscoverDevices(string parameter)
        {
            // Throws if SetCommsType has not set a comms object; the result is always reported as
            // true.
            m_deviceComms.DiscoverDevices(parameter, m_addressList);
            return(true);
        }
        public override int GetNumberOfDiscoveredDevices()
        {
            return (m_addressList.Count);
        }
        public override string GetNameOfDevice(int index)
        {
            return ((string)m_addressList[index]);
        }

        public override bool ReadAliasFile(string pathFileName)
        {
            pathFileName = Misc.ClearPathFileName(pathFileName);

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                xmldoc.XmlResolver = null;
                xmldoc.Load(pathFileName);

                // If the file has no AliasDataList element, indexing gives null and the call below
                // throws, so the method returns false with the old table untouched.
                XmlNodeList aliasDataList = ((XmlElement)(xmldoc.GetElementsByTagName("AliasDataList")[0])).GetElementsByTagName("AliasNode");
                // Cleared only after the load and root lookup succeed; a node missing Parameter or
                // Alias still throws partway, leaving the entries read so far.
                m_aliasList.Clear();

                for (int j = 0; j < aliasDataList.Count; j++)
                {
                    Alias aliasData = new Alias();
                    XmlNodeList parameterName = ((XmlElement)aliasDataList[j]).GetElementsByTagName("Parameter");
                    aliasData.parameter = parameterName[0].InnerText;
                    XmlNodeList aliasName = ((XmlElement)aliasDataList[j]).GetElementsByTagName("Alias");
                    aliasData.alias = aliasName[0].InnerText;
                    m_aliasList.Add(aliasData);
                }
            }
            catch
            {
                return (false);
            }
            return (true);
        }
        public override bool UpdateAliasFile(string pathFileName, string parameter, string alias)
        {
            int index = FindParameterIndex(parameter);
            if (index < 0)
            {
                Alias aliasData = new Alias();
                aliasData.parameter = parameter;
                aliasData.alias = alias;
                m_aliasList.Add(aliasData);
            }
            else
            {
                // Alias is a class, so changing this object updates the entry in the list in
                // place.
                Alias aliasData = (Alias)m_aliasList[index];
                aliasData.alias = alias;
            }
            // The whole table is written, not just the changed entry.
            return (WriteAliasFile(pathFileName));
        }
        public override bool WriteAliasFile(string pathFileName)
        {
            try
            {
                // StreamWriter overwrites an existing file; if a write throws, the using block
                // still closes the handle.
                using (StreamWriter file = new StreamWriter(pathFileName))
                {
                file.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                file.WriteLine(@"");
                file.WriteLine(@"<AliasDataList>");
                file.WriteLine(@"");

                for (int i = 0; i < m_aliasList.Count; i++)
                {
                    file.WriteLine(@"  <AliasNode>");
                    Alias aliasData = (Alias)m_aliasList[i];
                    // Escape turns characters such as < and & into entities so the values stay
                    // well-formed XML; the reader finds children by tag name, so writing Alias
                    // before Parameter does not matter.
                    file.WriteLine(@"    <Alias>{0}</Alias>", SecurityElement.Escape(aliasData.alias));
                    file.WriteLine(@"    <Parameter>{0}</Parameter>", SecurityElement.Escape(aliasData.parameter));
                    file.WriteLine(@"  </AliasNode>");
                    file.WriteLine(@"");
                }
                file.WriteLine(@"</AliasDataList>");
                file.Close();
                }
            }
            catch
            {
                return (false);
            }
            return (true);
        }

        public int FindParameterIndex(string parameter)
        {
            int index = -1;
            for (int i = 0; i < m_aliasList.Count; i++)
            {
                Alias aliasData = (Alias)m_aliasList[i];
                // Exact, case-sensitive comparison; -1 means no entry.
                if (aliasData.parameter.Equals(parameter))
                {
                    index = i;
                    break;
                }
            }
            return (index);
        }
        public int FindAliasIndex(string alias)
        {
            int index = -1;
            for (int i = 0; i < m_aliasList.Count; i++)
            {
                Alias aliasData = (Alias)m_aliasList[i];
                if (aliasData.alias.Equals(alias))
                {
                    index = i;
                    break;
                }
            }
            return (index);
        }
        public override string GetAlias(string parameter)
        {
            int index = FindParameterIndex(parameter);
            if (index < 0)
            {
                // An unknown parameter is returned unchanged, so a device without an alias shows
                // its own name, e.g. GetAlias("COM3") gives "COM3".
                return (parameter);
            }
            Alias aliasData = (Alias)m_aliasList[index];
            return (aliasData.alias);
        }
        public override string GetParameter(string alias)
        {
            int index = FindAliasIndex(alias);
            if (index < 0)
            {
                // The reverse fallback: an unknown alias is assumed to already be the parameter.
                return (alias);
            }
            Alias aliasData = (Alias)m_aliasList[index];
            return (aliasData.parameter);
        }
        public override string GetAliasOfDevice(int index)
        {
            // An index outside the discovered list makes ArrayList throw
            // ArgumentOutOfRangeException.
            return (GetAlias(GetNameOfDevice(index)));
        }

        private class Alias
        {
            public string alias;
            public string parameter;
        }
    }
}
