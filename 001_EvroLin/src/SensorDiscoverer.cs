/*
 * Finds sensors of one model over one communication system and keeps them as ConnectionInfo
 * entries. LookForDevices records the model, empties the list and hands off to that family's
 * lookup, which fills the list and returns its count, often by ending in UpdateDiscovered.
 * UpdateDiscovered can also be called later: it rebuilds the list from an open IWS search or from
 * the Delsys managers and leaves other families alone. Callers read copies of entries by index or
 * string ID, and an IWS search stays open until QuitSearch or finalization.
 */
using GyroSensorAPI_space;
using NgimuApi.SearchForConnections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IxviRo.Shared.Definitions;
using static EvroLin.Sensor;

namespace EvroLin
{
    public class SensorDiscoverer
    {
        /// <summary>
        /// Shared by every lookup. LookForDevices empties it first, and the IWS and Delsys refresh
        /// paths rebuild it wholesale.
        /// </summary>
        protected List<ConnectionInfo> m_discoveredDevices = new List<ConnectionInfo>();

        // for auto sensor
        protected string m_imuFriendlyName;
        /// <summary>
        /// Static, so there is one value for all instances. In this class only the IWS2 lookup
        /// writes it, setting it to true when that lookup ran over WiFi.
        /// </summary>
        public static bool isWifi;

        /// <summary>
        /// LookForDevices writes this before dispatch, and UpdateDiscovered and QuitSearch read it
        /// to decide which refresh or shutdown applies.
        /// </summary>
        protected SensorModel m_sensorModel;
        protected SearchForConnections m_searchForConnections;
        protected ConnectionInfo.CommunicationSystem m_communicationSystem;
        /// <summary>
        /// True between BeginSearch and QuitSearch, so EndSearch is only called on a search that
        /// was begun.
        /// </summary>
        protected bool m_searchStarted;

        /// <summary>
        /// Returns 0 for any system other than Delsys. Otherwise the count comes from
        /// UpdateDiscovered, which calls DiscoverDelsys because LookForDevices has already set the
        /// model.
        /// </summary>
        protected int LookFor_Delsys_Devices(ConnectionInfo.CommunicationSystem communicationSystem, string configFolder)
        {
            if(communicationSystem != ConnectionInfo.CommunicationSystem.Delsys)
            {
                return 0;
            }

            this.m_communicationSystem = communicationSystem;

            // The folder is handed over only while the manager's getConfigFolder returns null;
            // otherwise configFolder is ignored.
            if (DelsysManagerSingleton.Instance.getConfigFolder() == null)
            {
                DelsysManagerSingleton.ConfigFolder = configFolder;
            }

            return UpdateDiscovered();
        }

        /// <summary>
        /// Asks the Delsys manager to refresh, then replaces the whole list with one entry per
        /// channel, named by position with two digits. For example, 3 channels give Trigno Avanti
        /// 01, 02 and 03. The names do not come from the hardware, and each entry takes the
        /// communication system last stored by a lookup.
        /// </summary>
        public void DiscoverDelsys()
        {
            DelsysManagerSingleton.DelsysManager.UpdateSensors();        

            int num_sensors = DelsysManagerSingleton.DelsysManager.getNumChannels();

            m_discoveredDevices.Clear();

            for (int i = 1; i <= num_sensors; i++)
            {
                m_discoveredDevices.Add(new ConnectionInfo_Delsys("Trigno Avanti " + (i).ToString("D2"), this.m_communicationSystem));
            }
        }
        
        /// <summary>
        /// Same shape as the Delsys lookup, but the config folder is not used, and UpdateDiscovered
        /// routes to DiscoverDelsysAPI.
        /// </summary>
        protected int LookFor_DelsysAPI_Devices(ConnectionInfo.CommunicationSystem communicationSystem, string configFolder)
        {
         
            if (communicationSystem != ConnectionInfo.CommunicationSystem.DelsysAPI)
            {
                return 0;
            }

            this.m_communicationSystem = communicationSystem;

            return UpdateDiscovered();
        }
        
        /// <summary>
        /// Replaces the list with entries from Delsys 01 up to the channel count the API manager
        /// reports after its refresh. A count of 0 leaves the list empty.
        /// </summary>
        public void DiscoverDelsysAPI()
        {
            DelsysApiManagerSingleton.DelsysApiManager.UpdateSensors();

            int num_sensors = DelsysApiManagerSingleton.DelsysApiManager.getNumChannels();

            m_discoveredDevices.Clear();

            for (int i = 1; i <= num_sensors; i++) 
            {
                m_discoveredDevices.Add(new ConnectionInfo_DelsysAPI("Delsys " + (i).ToString("D2"), this.m_communicationSystem));
            }
        }

        /// <summary>
        /// Unlike the other families, this does not set m_communicationSystem, and the DORLATRA entries
        /// do not carry it either.
        /// </summary>
        protected int LookFor_DORLATRA_Devices(ConnectionInfo.CommunicationSystem communicationSystem, string configFolder)
        {
            if(communicationSystem != ConnectionInfo.CommunicationSystem.DORLATRA_AKTOS)
            {
                return 0;
            }

            // The instance is only needed to read the file. The parsed sensors and foot switches
            // are then read from static members of DorlatraConfigData.
            DorlatraConfigData dorlatraConfigData = new DorlatraConfigData();
            dorlatraConfigData.ReadXMLConfigFile(configFolder);

            // Config order is kept, so sensors come first and foot switches last.
            for (int i = 0; i < DorlatraConfigData.m_dorlatraSensorConnectionDataList.Count(); ++i)
            {
                DorlatraSensorConnectionData msd = DorlatraConfigData.m_dorlatraSensorConnectionDataList[i];
                m_discoveredDevices.Add(new ConnectionInfo_DORLATRA(msd.channel, msd.friendlyName, msd.dorlatraSensorType));
            }
            // Foot switches A and B are added only when the config marks them available. Their
            // type is forced to FSW_SENSOR.
            if (DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.available)
            {
                m_discoveredDevices.Add(new ConnectionInfo_DORLATRA(DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.channel, DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.friendlyName, IxviRo.Shared.Definitions.SensorType.FSW_SENSOR));
            }
            if (DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.available)
            {
                m_discoveredDevices.Add(new ConnectionInfo_DORLATRA(DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.channel, DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.friendlyName, IxviRo.Shared.Definitions.SensorType.FSW_SENSOR));
            }

            // The count is returned directly, because UpdateDiscovered would leave a DORLATRA list
            // unchanged anyway.
            return m_discoveredDevices.Count();
        }

        /// <summary>
        /// Bluetooth listens with IThirtyTwoFeet and ISenHub with IiSenHub. Any other system
        /// returns 0 before any native object is created.
        /// </summary>
        protected int LookFor_IXVATO_IBS_Devices(ConnectionInfo.CommunicationSystem communicationSystem, string configFolder = null)
        {
            CommsType listeningCommsType;
            if (communicationSystem == ConnectionInfo.CommunicationSystem.Bluetooth)
                listeningCommsType = CommsType.IThirtyTwoFeet;
            else if (communicationSystem == ConnectionInfo.CommunicationSystem.ISenHub)
                listeningCommsType = CommsType.IiSenHub;
            else
            {
                return 0;
            }

            // A fresh native discoverer is made for each call and deleted at the end, on success
            // and failure alike.
            DevicesDiscoverer devicesDiscoverer = DevicesDiscoverer.CreateDevicesDiscoverer();
            devicesDiscoverer.SetCommsType(listeningCommsType); // Set the communication type of the IMUs wished to be discovered
            string aliasFilePath = null;
            // IBSAlias.txt is read only when the folder exists. Its path, or null, is stored in
            // every entry so that UpdateAlias can write aliases back to the same file.
            if (configFolder != null && Directory.Exists(configFolder))
            {
                aliasFilePath = Path.Combine(configFolder, "IBSAlias.txt");
                devicesDiscoverer.ReadAliasFile(aliasFilePath);
            }
            // On failure a message is logged, and since LookForDevices cleared the list
            // beforehand, the result is 0.
            if (devicesDiscoverer.DiscoverDevices(""))
            {
                int numberOfDiscoverIBSDevices = devicesDiscoverer.GetNumberOfDiscoveredDevices(); // Get the number of discovered Devices

                for (int direct_IBS_Serial_number_Index = 0; direct_IBS_Serial_number_Index < numberOfDiscoverIBSDevices; direct_IBS_Serial_number_Index++) // Loop on each discovered IBS device
                {
                    string macAddress = devicesDiscoverer.GetNameOfDevice(direct_IBS_Serial_number_Index); // Get the mac address of the discovered devices
                    string alias = devicesDiscoverer.GetAliasOfDevice(direct_IBS_Serial_number_Index);
                    m_discoveredDevices.Add(new ConnectionInfo_IBS(macAddress, alias, aliasFilePath, listeningCommsType, communicationSystem));
                }
            }
            else
            {
                ConsoleDisplay.WriteInfo("Failed looking for IBS devices", OBRILOR_MessageCode.Generic);
            }
            DevicesDiscoverer.DeleteDevicesDiscoverer(devicesDiscoverer);

            return m_discoveredDevices.Count();
        }

        protected int LookFor_IXVATO_IWS2_Devices(ConnectionInfo.CommunicationSystem communicationSystem, int waitingTimeInMs)
        {
            // This is set first, so it reflects this call even if no sensors are found. Unlike the
            // other lookups, this one does not filter communicationSystem; the value goes straight
            // to the native calls.
            isWifi = (communicationSystem == ConnectionInfo.CommunicationSystem.WiFi);

            this.m_communicationSystem = communicationSystem;

            m_discoveredDevices.Clear();

            // The native call returns how many sensors it connected. The thread then sleeps for
            // waitingTimeInMs before the names are read by index.
            int num_sensor = Sensor_IWS2Native.callConnectSensorsNative(Sensor_IWS2Native.iws2_singleton_ptr, m_communicationSystem);
            System.Threading.Thread.Sleep(waitingTimeInMs);

            for (int i = 0; i < num_sensor; i++)
            {
                IntPtr great_name = Sensor_IWS2Native.callGetSensorNameNative(Sensor_IWS2Native.iws2_singleton_ptr, i, m_communicationSystem);
                // Each name is turned into a managed string with PtrToStringAnsi before the
                // sensors are disconnected.
                m_discoveredDevices.Add(new ConnectionInfo_STTIWS2(Marshal.PtrToStringAnsi(great_name), m_communicationSystem));
            }

            // Every pass reads index 0, so the loop depends on each disconnect taking the first
            // sensor out of the native list.
            for (int i = 0; i < num_sensor; ++i) //this loop deconnects previously connected sensor (because connect function store the pointer of device connect in a vector of size num_sensor)
            {
                IntPtr great_name = Sensor_IWS2Native.callGetSensorNameNative(Sensor_IWS2Native.iws2_singleton_ptr, 0, m_communicationSystem);
                Sensor_IWS2Native.callDisconnectSpecificSensorNative(Sensor_IWS2Native.iws2_singleton_ptr, m_communicationSystem, Marshal.PtrToStringAnsi(great_name));
            }

            // No UpdateDiscovered branch matches IWS2, so this just returns the count of names
            // read.
            return UpdateDiscovered();
        }
        protected int LookFor_IXVATO_IWS_Devices(ConnectionInfo.CommunicationSystem communicationSystem, int waitingTimeInMs)
        {
            // The field is stored before the check, so an unsupported system still overwrites it
            // and then returns 0.
            this.m_communicationSystem = communicationSystem;

            ConnectionSearchTypes listeningConnectionSearchTypes;

            if (this.m_communicationSystem == ConnectionInfo.CommunicationSystem.WiFi)
                listeningConnectionSearchTypes = ConnectionSearchTypes.UdpAutomatic;
            else if (this.m_communicationSystem == ConnectionInfo.CommunicationSystem.USB)
                listeningConnectionSearchTypes = ConnectionSearchTypes.UsbAutomatic;
            else
                return 0;

            // A search left from an earlier IWS lookup is disposed, so only one search object
            // exists at a time.
            if (m_searchForConnections != null)
            {
                m_searchForConnections.Dispose();
                m_searchForConnections = null;
            }

            // The library is asked for no UDP wait and up to 100 parallel processes.
            m_searchForConnections = new SearchForConnections(
            searchTypes: listeningConnectionSearchTypes,
            udpTimeToWait: 0,
            maximumParallelProcesses: 100);
            m_searchForConnections.Info += Reporter_Info;
            m_searchForConnections.Error += Reporter_Error;
            m_searchForConnections.Exception += Reporter_Exception;

            m_searchForConnections.BeginSearch();
            m_searchStarted = true;

            // Results gathered during this sleep are read by UpdateDiscovered. The search is not
            // ended here, so later UpdateDiscovered calls can pick up more devices.
            System.Threading.Thread.Sleep(waitingTimeInMs);

            return UpdateDiscovered();
        }

        /// <summary>
        /// Does nothing unless an IWS search is running, whatever model LookForDevices was called
        /// for since. It is safe to call more than once.
        /// </summary>
        public void QuitSearch()
        {
            if (m_sensorModel == SensorModel.IXVATO_IWS || m_searchForConnections != null)
            {
                // Nulling the field also makes later UpdateDiscovered calls skip the IWS branch.
                if (m_searchForConnections != null && m_searchStarted)
                {
                    m_searchForConnections.EndSearch();
                    m_searchForConnections.Dispose();
                    m_searchForConnections = null;
                    m_searchStarted = false;
                }
            }
        }
        /// <summary>
        /// An open IWS search is read with ToArray and every entry is rebuilt from it, while Delsys
        /// or DelsysAPI re-query their manager. For other models the list stays as the last lookup
        /// built it. The current count is returned either way, so this can be polled after
        /// LookForDevices.
        /// </summary>
        public int UpdateDiscovered()
        {
            if (m_sensorModel == SensorModel.IXVATO_IWS && m_searchForConnections != null)
            {
                ConnectionSearchResult[] deviceDescriptors = m_searchForConnections.ToArray();

                m_discoveredDevices.Clear();
                for (int i = 0; i < deviceDescriptors.Count(); i++)
                {
                    m_discoveredDevices.Add(new ConnectionInfo_IWS(deviceDescriptors[i], m_communicationSystem));
                }
            }
            else if (m_sensorModel == SensorModel.Delsys)
            {
                DiscoverDelsys();
            }
            else if (m_sensorModel == SensorModel.DelsysAPI)
            {
                DiscoverDelsysAPI();
            }

            return GetNumberOfDiscoveredDevices();
        }

        protected void Reporter_Message(NgimuApi.Connection source, NgimuApi.MessageDirection direction, Rug.Osc.OscMessage message)
        {
            ConsoleDisplay.WriteInfo(message.ToString(), OBRILOR_MessageCode.Generic);
        }

        /// <summary>
        /// Info, Error and Exception events from the search each go to the ConsoleDisplay method of
        /// the same level, with the generic code.
        /// </summary>
        protected void Reporter_Info(object sender, NgimuApi.MessageEventArgs e)
        {
            ConsoleDisplay.WriteInfo(e.Message, e.Detail, OBRILOR_MessageCode.Generic);
        }

        protected void Reporter_Error(object sender, NgimuApi.MessageEventArgs e)
        {
            ConsoleDisplay.WriteError(e.Message, e.Detail, OBRILOR_MessageCode.Generic);
        }

        protected void Reporter_Exception(object sender, NgimuApi.ExceptionEventArgs e)
        {
            ConsoleDisplay.WriteException(e.Message, e.Exception, OBRILOR_MessageCode.Generic);
        }

        /// <summary>
        /// Ends and disposes an IWS search that is still open when the object is collected without
        /// QuitSearch.
        /// </summary>
        ~SensorDiscoverer()
        {
            QuitSearch();
        }

        /// <summary>
        /// Static table of which systems each model accepts, usable before any lookup. IBS takes
        /// Bluetooth or ISenHub, IWS and IWS2 take WiFi or USB, and the other four each take only
        /// their own system. For example, IBS with WiFi gives false, and unknown models give false.
        /// </summary>
        public static bool IsCommunicationSupported(SensorModel sensorModel, ConnectionInfo.CommunicationSystem communicationSystem)
        {
            switch (sensorModel)
            {
                case SensorModel.IXVATO_IBS:
                    switch (communicationSystem)
                    {
                        case ConnectionInfo.CommunicationSystem.Bluetooth:
                        case ConnectionInfo.CommunicationSystem.ISenHub:
                            return true;
                        default:
                            return false;
                    }
                case SensorModel.IXVATO_IWS:
                    switch (communicationSystem)
                    {
                        case ConnectionInfo.CommunicationSystem.WiFi:
                        case ConnectionInfo.CommunicationSystem.USB:
                            return true;
                        default:
                            return false;
                    }
                case SensorModel.DORLATRA:
                    if (communicationSystem == ConnectionInfo.CommunicationSystem.DORLATRA_AKTOS)
                        return true;
                    else
                        return false;
                case SensorModel.IXVATO_Synthetic:
                    if (communicationSystem == ConnectionInfo.CommunicationSystem.Synthetic)
                        return true;
                    else
                        return false;
                case SensorModel.Delsys:
                    if (communicationSystem == ConnectionInfo.CommunicationSystem.Delsys)
                        return true;
                    else
                        return false;
                case SensorModel.IXVATO_IWS2:
                    switch (communicationSystem)
                    {
                        case ConnectionInfo.CommunicationSystem.WiFi:
                        case ConnectionInfo.CommunicationSystem.USB:
                            return true;
                        default:
                            return false;
                    }
                case SensorModel.DelsysAPI:
                    if (communicationSystem == ConnectionInfo.CommunicationSystem.DelsysAPI)
                        return true;
                    else
                        return false;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// The model is stored and the list emptied before dispatch, so an earlier call's results
        /// are dropped even when this one returns 0. waitingTimeInMs, 2000 by default, is used only
        /// by the IWS and IWS2 lookups. Unknown models return 0.
        /// </summary>
        public int LookForDevices(SensorModel sensorModel, ConnectionInfo.CommunicationSystem communicationSystem, int waitingTimeInMs = 2000, string configFolder = null)
        {
            m_sensorModel = sensorModel;
            m_discoveredDevices.Clear();

            switch (sensorModel)
            {
                case SensorModel.IXVATO_IBS:
                    return LookFor_IXVATO_IBS_Devices(communicationSystem, configFolder);
                case SensorModel.IXVATO_IWS:
                    return LookFor_IXVATO_IWS_Devices(communicationSystem, waitingTimeInMs);
                case SensorModel.DORLATRA:
                    return LookFor_DORLATRA_Devices(communicationSystem, configFolder);
                case SensorModel.IXVATO_Synthetic:
                    return LookFor_Synthetic_Devices(communicationSystem, configFolder);
                case SensorModel.Delsys:
                    return LookFor_Delsys_Devices(communicationSystem, configFolder);
                case SensorModel.IXVATO_IWS2:
                    return LookFor_IXVATO_IWS2_Devices(communicationSystem, waitingTimeInMs);
                case SensorModel.DelsysAPI:
                    return LookFor_DelsysAPI_Devices(communicationSystem, configFolder);
                default:
                    return 0;
            }
        }

        public int GetNumberOfDiscoveredDevices()
        {
            return m_discoveredDevices.Count();
        }

        /// <summary>
        /// Returns a GetCopy result, so changes such as EnableSensorType on it leave the stored
        /// entry alone. An index outside 0 to count-1 makes the list throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ConnectionInfo GetConnectionInfo(int index)
        {
            return m_discoveredDevices[index].GetCopy();
        }

        /// <summary>
        /// Linear search that compares GetStringID with connID. The first match wins when IDs
        /// repeat, and -1 means there was no match. The ID differs by family, such as the MAC
        /// address for IBS or the generated name for Delsys.
        /// </summary>
        public int GetConnectionInfoIndex(string connID)
        {
            for (int i = 0; i < m_discoveredDevices.Count; ++i)
            {
                if (m_discoveredDevices[i].GetStringID() == connID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Null when no entry has that ID; otherwise a copy, as from the index overload.
        /// </summary>
        public ConnectionInfo GetConnectionInfo(string connID)
        {
            int index = GetConnectionInfoIndex(connID);
            if (index >= 0)
            {
                return GetConnectionInfo(index);
            }
            return null;
        }

        /// <summary>
        /// Rejects any system other than Synthetic with 0. Each config record becomes one entry
        /// whose IMU and EMG flags are set from the record right after construction, and
        /// UpdateDiscovered then only returns the count.
        /// </summary>
        protected int LookFor_Synthetic_Devices(ConnectionInfo.CommunicationSystem communicationSystem, string configFolder)
        {
            if(communicationSystem != ConnectionInfo.CommunicationSystem.Synthetic)
            {
                return 0;
            }

            this.m_communicationSystem = communicationSystem;

            IXVATOSyntheticConfigData IXVATOSyntheticConfigData = new IXVATOSyntheticConfigData();
            IXVATOSyntheticConfigData.ReadXMLConfigFile(configFolder);

            foreach (IXVATOSyntheticConnectionData IXVATOSyntheticSensorConnectionData in IXVATOSyntheticConfigData.GetConnectionData())
            {
                ConnectionInfo_Synthetic connectionInfo = new ConnectionInfo_Synthetic(IXVATOSyntheticSensorConnectionData.channel, IXVATOSyntheticSensorConnectionData.friendlyName, communicationSystem);
                connectionInfo.EnableSensorType(ConnectionInfo.SensorType.IMU, IXVATOSyntheticSensorConnectionData.is_imu);
                connectionInfo.EnableSensorType(ConnectionInfo.SensorType.EMG, IXVATOSyntheticSensorConnectionData.is_emg);
                m_discoveredDevices.Add(connectionInfo);
            }

            return UpdateDiscovered();
        }
    }
}
