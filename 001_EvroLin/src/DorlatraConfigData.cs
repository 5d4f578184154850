/*
 * Loads sensor settings from SolbeVelSettings.xml into static fields that every instance and
 * caller shares: global names and default ranges, a list of per-channel sensors, and two
 * foot-switch units. ReadXMLConfigFile parses the file in two passes, global settings first and
 * then channels and foot switches, because the channel pass builds names and ranges from the
 * global values. If either pass throws, it writes a default file and fills memory with 32 IMU
 * channels instead. The static lookups then answer by channel number, falling back to an IMU name,
 * IMU type and the default ranges for any channel not configured.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using Solbevel.DaqSysInterface;

namespace EvroLin
{
    /// <summary>
    /// One foot-switch unit with four transducers, each with an on/off flag and a threshold; the
    /// reader builds one for unit A and one for unit B.
    /// </summary>
    public struct DorlatraFootSwitchConnectionData
    {
        /// <summary>
        /// Lookups by channel ignore a unit unless this is true, even though the unit is still
        /// stored.
        /// </summary>
        public bool available;
        public int channel;
        public string friendlyName;
        public bool transducerA_Enabled;
        public bool transducer1_Enabled;
        public bool transducer5_Enabled;
        public bool transducerT_Enabled;
        public double transducerA_Threshold;
        public double transducer1_Threshold;
        public double transducer5_Threshold;
        public double transducerT_Threshold;

        /// <summary>
        /// The argument is not used; this constructor gives channel -1, an empty name, all
        /// transducers off and thresholds of 20, where default(struct) would give channel 0 and
        /// zero thresholds.
        /// </summary>
        public DorlatraFootSwitchConnectionData(int zero) 
        {
            available = false;
            channel = -1;
            friendlyName = "";
            transducerA_Enabled = false;
            transducer1_Enabled = false;
            transducer5_Enabled = false;
            transducerT_Enabled = false;
            transducerA_Threshold = 20.0;
            transducer1_Threshold = 20.0;
            transducer5_Threshold = 20.0;
            transducerT_Threshold = 20.0; 
        }
    }
    //
    //
    // DorlatraConfigData class
    //
    //
    public class DorlatraConfigData
    {
        //
        // static members
        //
        public static string m_emgFriendlyName = "EMG";
        /// <summary>
        /// These name prefixes are replaced by the GlobalSettings values and are used to build
        /// generated names such as "IMU 07".
        /// </summary>
        public static string m_imuFriendlyName = "IMU";
        public static string m_fswFriendlyName = "FSW";

        public static string      m_connectionName = "Dorlatra Aktos";
        public static string      m_deviceName = "DORLATRA";
        /// <summary>
        /// Defaults for any channel with no entry or with an empty range attribute;
        /// ReadXMLGlobalSettings overwrites them from the ACC and DPS elements.
        /// </summary>
        public static AccelerometerFullScale    m_defaultAccFullScale = AccelerometerFullScale.g_8;
        public static GyroscopeFullScale        m_defaultGyroFullScale = GyroscopeFullScale.dps_2000;

        /// <summary>
        /// Filled only with units marked available; lookups scan it in order and take the first
        /// match, so a duplicated channel number resolves to its first entry.
        /// </summary>
        public static List<DorlatraSensorConnectionData> m_dorlatraSensorConnectionDataList = new List<DorlatraSensorConnectionData>();
 
        /// <summary>
        /// Unit A is stored on channel 65 and unit B on channel 66 once read; until then both are
        /// unavailable with channel -1.
        /// </summary>
        public static DorlatraFootSwitchConnectionData m_dorlatraFootSwitchConnectionData_A = new DorlatraFootSwitchConnectionData(0);
        public static DorlatraFootSwitchConnectionData m_dorlatraFootSwitchConnectionData_B = new DorlatraFootSwitchConnectionData(0);

        /// <summary>
        /// Set only when a FootSwitches element has attributes; otherwise it keeps whatever value
        /// it already held.
        /// </summary>
        public static FootSwProtocol m_footSwProtocol;


        /// <summary>
        /// Foot-switch letters map onto channels from here: A is 65 and B is 66, above the 32
        /// channels the default file lists.
        /// </summary>
        public const int fswStartingChannel = 65;
        /// <summary>
        /// Stored by ReadXMLConfigFile before any parsing, so it is set even when the read fails
        /// and defaults are written.
        /// </summary>
        public static string m_configFolder;

        public DorlatraConfigData()
        {
        }

        //
        // public methods
        //

        public static string GetConnectionName()
        {
            return m_connectionName;
        }

        public static string GetDeviceName()
        {
            return m_deviceName;
        }

        /// <summary>
        /// Sensor list first, then the available foot-switch units, then a generated IMU name. For
        /// example, with no entry for channel 7 the result is "IMU 07"; D2 only pads, so channel
        /// 123 gives "IMU 123".
        /// </summary>
        public static string GetDorlatraSensorFriendlyName(int channel)
        {
            for (int cIndex = 0; cIndex < m_dorlatraSensorConnectionDataList.Count; cIndex++)
            {
                if (m_dorlatraSensorConnectionDataList[cIndex].channel == channel)
                    return m_dorlatraSensorConnectionDataList[cIndex].friendlyName;
            }
            // A foot-switch unit answers only when available, so an unavailable unit on 65 falls
            // through to "IMU 65".
            if (m_dorlatraFootSwitchConnectionData_A.available && m_dorlatraFootSwitchConnectionData_A.channel == channel)
                return m_dorlatraFootSwitchConnectionData_A.friendlyName;
            if (m_dorlatraFootSwitchConnectionData_B.available && m_dorlatraFootSwitchConnectionData_B.channel == channel)
                return m_dorlatraFootSwitchConnectionData_B.friendlyName;
            return (m_imuFriendlyName + " " + channel.ToString("D2"));
        }

        /// <summary>
        /// Same lookup order as GetDorlatraSensorFriendlyName; any channel not found is reported as
        /// IMU.
        /// </summary>
        public static IxviRo.Shared.Definitions.SensorType GetDorlatraSensorType(int channel)
        {
            for (int cIndex = 0; cIndex < m_dorlatraSensorConnectionDataList.Count; cIndex++)
            {
                if (m_dorlatraSensorConnectionDataList[cIndex].channel == channel)
                    return m_dorlatraSensorConnectionDataList[cIndex].dorlatraSensorType;
            }

            if (m_dorlatraFootSwitchConnectionData_A.available && m_dorlatraFootSwitchConnectionData_A.channel == channel)
                return IxviRo.Shared.Definitions.SensorType.FSW_SENSOR;
            if (m_dorlatraFootSwitchConnectionData_B.available && m_dorlatraFootSwitchConnectionData_B.channel == channel)
                return IxviRo.Shared.Definitions.SensorType.FSW_SENSOR;

            return IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR;
        }

        /// <summary>
        /// Foot-switch channels are never in the sensor list, so they and any unconfigured channel
        /// get the current default range; GetDPSRange below works the same way for the gyroscope.
        /// </summary>
        public static AccelerometerFullScale GetAccRange(int channel) 
        {
            for (int sdIndex = 0; sdIndex < m_dorlatraSensorConnectionDataList.Count; sdIndex++)
            {
                if (m_dorlatraSensorConnectionDataList[sdIndex].channel == channel)
                    return m_dorlatraSensorConnectionDataList[sdIndex].accFullScale;
            }

            return m_defaultAccFullScale;
        }

        public static GyroscopeFullScale GetDPSRange(int channel) 
        {
            for (int sdIndex = 0; sdIndex < m_dorlatraSensorConnectionDataList.Count; sdIndex++)
            {
                if (m_dorlatraSensorConnectionDataList[sdIndex].channel == channel)
                    return m_dorlatraSensorConnectionDataList[sdIndex].gyroFullScale;
            }

            return m_defaultGyroFullScale;
        }

        /// <summary>
        /// Maps the four known ranges to the spellings StringToAccSetting accepts; any other value
        /// gives an empty string.
        /// </summary>
        public string AccSettingToString(AccelerometerFullScale value)
        {
            if (value == AccelerometerFullScale.g_16)
                return "g_16";
            else if (value == AccelerometerFullScale.g_8)
                return "g_8";
            else if (value == AccelerometerFullScale.g_4)
                return "g_4";
            else if (value == AccelerometerFullScale.g_2)
                return "g_2";
            return "";
        }

        /// <summary>
        /// Lowercases first, so "G_16" matches; a null value throws here, which is why
        /// ReadChannelsNode tests for null before calling.
        /// </summary>
        public AccelerometerFullScale StringToAccSetting(string value)
        {
            value = value.ToLower();
            if (value == "g_16")
                return AccelerometerFullScale.g_16;
            else if (value == "g_8")
                return AccelerometerFullScale.g_8;
            else if (value == "g_4")
                return AccelerometerFullScale.g_4;
            else if (value == "g_2")
                return AccelerometerFullScale.g_2;
            // Any unrecognised text gives g_8, the fixed value here, not the configured default.
            return AccelerometerFullScale.g_8;
        }

        public string GyroSettingToString(GyroscopeFullScale value)
        {
            if (value == GyroscopeFullScale.dps_2000)
                return "dps_2000";
            else if (value == GyroscopeFullScale.dps_1000)
                return "dps_1000";
            else if (value == GyroscopeFullScale.dps_500)
                return "dps_500";
            else if (value == GyroscopeFullScale.dps_250)
                return "dps_250";
            // Unlike the accelerometer version, an unrecognised value is written as "dps_2000"
            // rather than an empty string.
            return "dps_2000";
        }

        public GyroscopeFullScale StringToGyroSetting(string value)
        {
            value = value.ToLower();
            if (value == "dps_2000")
                return GyroscopeFullScale.dps_2000;
            else if (value == "dps_1000")
                return GyroscopeFullScale.dps_1000;
            else if (value == "dps_500")
                return GyroscopeFullScale.dps_500;
            else if (value == "dps_250")
                return GyroscopeFullScale.dps_250;
            // Any unrecognised text gives dps_2000.
            return GyroscopeFullScale.dps_2000;
        }

        /// <summary>
        /// Resets memory before writing: the sensor list becomes channels 1 to 32, all IMU with the
        /// current default ranges, and both foot-switch units go back to unavailable. Because this
        /// happens before the file is opened, the lookups have data even if writing then fails.
        /// </summary>
        protected void WriteDefaultXMLConfigFile(string xmlSettingsPath)
        {
            m_dorlatraSensorConnectionDataList.Clear();
            m_dorlatraFootSwitchConnectionData_A = new DorlatraFootSwitchConnectionData(0);
            m_dorlatraFootSwitchConnectionData_B = new DorlatraFootSwitchConnectionData(0);
            for (int cIndex = 0; cIndex < 32; cIndex++)
            {
                DorlatraSensorConnectionData dorlatraSensorConnectionData = new DorlatraSensorConnectionData();
                dorlatraSensorConnectionData.channel = cIndex + 1;
                // Uses the current prefix, which may already have been replaced by a partly read
                // GlobalSettings section.
                dorlatraSensorConnectionData.friendlyName = m_imuFriendlyName + " " + (cIndex + 1).ToString("D2"); 
                dorlatraSensorConnectionData.dorlatraSensorType = IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR;
                dorlatraSensorConnectionData.accFullScale = m_defaultAccFullScale;
                dorlatraSensorConnectionData.gyroFullScale = m_defaultGyroFullScale;
                m_dorlatraSensorConnectionDataList.Add(dorlatraSensorConnectionData);
            }
            // Any exception while writing is caught and ignored below; callers get no signal that
            // the file was not written.
            try
            {
                // StreamWriter(path) replaces an existing file and writes UTF-8, which agrees with
                // the declaration written next.
                StreamWriter xmlWriter = new StreamWriter(xmlSettingsPath);

                xmlWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                xmlWriter.WriteLine("");

                xmlWriter.WriteLine("<SensorSettings>");
                xmlWriter.WriteLine("");

                xmlWriter.WriteLine("  <GlobalSettings>");

                // Connection and device names are written as fixed text, but the three name
                // prefixes and both ranges come from the current static values.
                xmlWriter.WriteLine("    <ConnectionName name=\"Dorlatra Aktos\"/>");
                xmlWriter.WriteLine("    <DeviceName name=\"DORLATRA\"/>");
                xmlWriter.WriteLine("    <IMUFrienlyName name=\"" + m_imuFriendlyName + "\"/>");
                xmlWriter.WriteLine("    <EMGFrienlyName name=\"" + m_emgFriendlyName + "\"/>");
                xmlWriter.WriteLine("    <FSWFrienlyName name=\"" + m_fswFriendlyName + "\"/>");
                xmlWriter.WriteLine("    <ACC range=\"" + AccSettingToString(m_defaultAccFullScale) + "\"/>");
                xmlWriter.WriteLine("    <DPS range=\"" + GyroSettingToString(m_defaultGyroFullScale) + "\"/>");

                xmlWriter.WriteLine("  </GlobalSettings>");
                xmlWriter.WriteLine("");
                // Both units are written unavailable with all four transducers enabled at
                // threshold 20; when read back, unavailable units are ignored by the lookups.
                xmlWriter.WriteLine("  <FootSwitches protocol=\"QuarterFoot\">");
                
                xmlWriter.WriteLine("    <FootSwitchUnit channel=\"A\" available=\"no\" friendlyName=\"FootSwitchUnit A\">");
                xmlWriter.WriteLine("      <Transducer name=\"A\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"1st\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"5th\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"T\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("    </FootSwitchUnit>");
                
                xmlWriter.WriteLine("    <FootSwitchUnit channel=\"B\" available=\"no\" friendlyName=\"FootSwitchUnit B\">");
                xmlWriter.WriteLine("      <Transducer name=\"A\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"1st\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"5th\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("      <Transducer name=\"T\" enabled=\"yes\" threshold=\"20\"/>");
                xmlWriter.WriteLine("    </FootSwitchUnit>");

                xmlWriter.WriteLine("  </FootSwitches>");

                xmlWriter.WriteLine("");

                xmlWriter.WriteLine("  <Channels>");

                for (int cIndex = 0; cIndex < 32; cIndex++)
                {
                    // Empty friendlyName and range attributes make ReadChannelsNode generate "IMU
                    // NN" and use the global ACC and DPS defaults for each of these channels.
                    xmlWriter.WriteLine("    <IMUUnit channel=\"" + (cIndex + 1).ToString() + "\"" + " available=\"yes\"" + " friendlyName=\"\"" + " ACC_range=\"\"" + " DPS_range=\"\"" + "/>");
                }

                xmlWriter.WriteLine("  </Channels>");
                xmlWriter.WriteLine("");
                xmlWriter.WriteLine("</SensorSettings>");
                xmlWriter.WriteLine("");
   
                xmlWriter.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Scans the whole document for a GlobalSettings element and copies the recognised children
        /// into the static fields. A matching child without a range or name attribute but with
        /// other attributes passes null on; for ACC or DPS that throws inside the string
        /// conversion.
        /// </summary>
        protected void ReadXMLGlobalSettings(string xmlSettingsPath)
        {
            // Create sits outside the try, so a missing file throws straight to ReadXMLConfigFile,
            // which then writes the default file.
            XmlReader xmlReader = XmlReader.Create(xmlSettingsPath);
            try 
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "GlobalSettings")
                    { //element node
                        // The subtree reader limits the scan to GlobalSettings and its
                        // descendants, so elements with the same names elsewhere in the file are
                        // not read.
                        XmlReader gsReader = xmlReader.ReadSubtree();
                        while (gsReader.Read())
                        {
                            //child element node
                            if (gsReader.NodeType == XmlNodeType.Element)
                            {
                                if (gsReader.Name == "IMUFrienlyName" && gsReader.HasAttributes)
                                { //has attributes
                                    m_imuFriendlyName = gsReader.GetAttribute("name");
                                }
                                else if (gsReader.Name == "EMGFrienlyName" && gsReader.HasAttributes)
                                { //has attributes
                                    m_emgFriendlyName = gsReader.GetAttribute("name");
                                }
                                else if (gsReader.Name == "FSWFrienlyName" && gsReader.HasAttributes)
                                { //has attributes
                                    m_fswFriendlyName = gsReader.GetAttribute("name");
                                }
                                else if (gsReader.Name == "ConnectionName" && gsReader.HasAttributes)
                                { //has attributes
                                    m_connectionName = gsReader.GetAttribute("name");
                                }
                                else if (gsReader.Name == "DeviceName" && gsReader.HasAttributes)
                                { //has attributes
                                    m_deviceName = gsReader.GetAttribute("name");
                                }
                                else if (gsReader.Name == "ACC" && gsReader.HasAttributes)
                                {
                                    string value = gsReader.GetAttribute("range");
                                    // The ranges read here become the fallback for every channel
                                    // read later, which is why this pass must run before
                                    // ReadXMLChannelSettings.
                                    m_defaultAccFullScale = StringToAccSetting(value);
                                }
                                else if (gsReader.Name == "DPS" && gsReader.HasAttributes)
                                {
                                    string value = gsReader.GetAttribute("range");
                                    m_defaultGyroFullScale = StringToGyroSetting(value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The reader is closed before the exception is rethrown; on the normal path the
                // close below runs instead.
                xmlReader.Close();
                throw;
            }
            xmlReader.Close();
        }

        /// <summary>
        /// Reads every IMUUnit and EMGUnit element from the Channels subtree and appends each
        /// available one to the list. Units not marked available are skipped, so lookups for them
        /// fall back to IMU type, an IMU name and the default ranges.
        /// </summary>
        protected void ReadChannelsNode(XmlReader childReader)
        {
            while (childReader.Read())
            {
                //child element node
                if (childReader.NodeType == XmlNodeType.Element)
                {
                    // Only these two element names are read; any other element inside Channels is
                    // skipped.
                    if (childReader.Name == "IMUUnit" || childReader.Name == "EMGUnit")
                    {
                        if (childReader.HasAttributes)
                        { //has attributes
                            string ichannel = childReader.GetAttribute("channel");
                            string available = childReader.GetAttribute("available");
                            string friendlyName = childReader.GetAttribute("friendlyName");

                            string acc_range = childReader.GetAttribute("ACC_range");
                            string dps_range = childReader.GetAttribute("DPS_range");

                            // A missing or non-numeric channel throws here, and that exception
                            // ends the whole read and makes ReadXMLConfigFile write the default
                            // file.
                            int channel = Int32.Parse(ichannel);
                            // A missing available attribute also throws here; the match ignores
                            // case, so "Yes" and "YES" both count.
                            if (available.ToLower() == "yes") 
                            {
                                DorlatraSensorConnectionData sensorData = new DorlatraSensorConnectionData();

                                if (childReader.Name == "IMUUnit")
                                    sensorData.dorlatraSensorType = IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR;
                                else
                                    sensorData.dorlatraSensorType = IxviRo.Shared.Definitions.SensorType.EMG_SENSOR;

                                // An empty or absent name is generated from the unit kind: an
                                // EMGUnit on channel 3 becomes "EMG 03", an IMUUnit on channel 12
                                // becomes "IMU 12".
                                if (friendlyName == null || friendlyName.Length == 0)
                                {
                                    sensorData.channel = channel;
                                    if (sensorData.dorlatraSensorType == IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR)
                                        sensorData.friendlyName = m_imuFriendlyName + " " + channel.ToString("D2");
                                    else 
                                        sensorData.friendlyName = m_emgFriendlyName + " " + channel.ToString("D2");
                                }
                                else
                                {
                                    sensorData.channel = channel;
                                    sensorData.friendlyName = friendlyName;
                                }
                                // A missing or empty range takes the global default; any other
                                // text goes through StringToAccSetting, where unknown text gives
                                // g_8 regardless of the global default.
                                if (acc_range == null)
                                {
                                    sensorData.accFullScale = m_defaultAccFullScale;
                                }
                                else if (acc_range == "")
                                {
                                    sensorData.accFullScale = m_defaultAccFullScale;
                                }
                                else
                                {
                                    sensorData.accFullScale = StringToAccSetting(acc_range);
                                }
                                // Same rule for the gyroscope: unknown text gives dps_2000, not
                                // the global DPS default.
                                if (dps_range == null)
                                {
                                    sensorData.gyroFullScale = m_defaultGyroFullScale;
                                }
                                else if (dps_range == "")
                                {
                                    sensorData.gyroFullScale = m_defaultGyroFullScale;
                                }
                                else
                                {
                                    sensorData.gyroFullScale = StringToGyroSetting(dps_range);
                                }

                                m_dorlatraSensorConnectionDataList.Add(sensorData);
                            }
                        }
                    }
                }
            }
        } // ReadChannelsNode

        /// <summary>
        /// Reads the FootSwitches subtree: the protocol from the FootSwitches element itself, then
        /// each FootSwitchUnit with its Transducer children.
        /// </summary>
        protected void ReadFootSwitchesNode(XmlReader childReader)
        {
            // Both units are reset first, so a unit missing from the file ends up unavailable with
            // channel -1.
            m_dorlatraFootSwitchConnectionData_A = new DorlatraFootSwitchConnectionData(0);
            m_dorlatraFootSwitchConnectionData_B = new DorlatraFootSwitchConnectionData(0);

            while (childReader.Read())
            {
                //child element node
                if (childReader.NodeType == XmlNodeType.Element)
                {
                    //attributes
                    if (childReader.Name == "FootSwitches" && childReader.HasAttributes)
                    { //has attributes
                        string protocol = childReader.GetAttribute("protocol");
                        // Matched without regard to case; any other protocol text gives
                        // QuarterFoot. A missing protocol attribute on an element that has other
                        // attributes throws here.
                        if (protocol.ToLower() == "quarterfoot")
                            m_footSwProtocol = FootSwProtocol.QuarterFoot;
                        else if (protocol.ToLower() == "fullfoot")
                            m_footSwProtocol = FootSwProtocol.FullFoot;
                        else if (protocol.ToLower() == "halffoot")
                            m_footSwProtocol = FootSwProtocol.HalfFoot;
                        else
                            m_footSwProtocol = FootSwProtocol.QuarterFoot;

                    }
                    else if (childReader.Name == "FootSwitchUnit" && childReader.HasAttributes)
                    { //has attributes
                        string channelAsString = childReader.GetAttribute("channel");
                        int channel = -1;
                        // Only A and B are accepted; any other letter skips the element, and its
                        // Transducer children are then met as plain elements of the outer loop and
                        // ignored.
                        if (channelAsString.ToLower() == "a")
                            channel = fswStartingChannel;
                        else if (channelAsString.ToLower() == "b")
	                        channel = fswStartingChannel+1;
                        else
                            continue;

                        string available = childReader.GetAttribute("available");
                        string friendlyName = childReader.GetAttribute("friendlyName");

                        DorlatraFootSwitchConnectionData sensorData = new DorlatraFootSwitchConnectionData(0);
                        // Anything other than "yes", in any case, leaves the unit unavailable; a
                        // missing attribute throws.
                        sensorData.available = available.ToLower() == "yes";
                        sensorData.channel = channel;
                        // Only an empty attribute gets a generated name ("FSW Right" for A, "FSW
                        // Left" for B with the default prefix); an absent attribute leaves the
                        // name null.
                        if (friendlyName == "")
                        {
                            if (channel == fswStartingChannel)
                                sensorData.friendlyName = m_fswFriendlyName + " Right";
                            else
                                sensorData.friendlyName = m_fswFriendlyName + " Left";
                        }
                        else 
                        {
                            sensorData.friendlyName = friendlyName;
                        }

                        // Reading this subtree moves the outer reader past the unit's children, so
                        // each Transducer is read once, inside its own unit.
                        XmlReader footSReader = childReader.ReadSubtree();
                        while (footSReader.Read())
                        {
                            if (footSReader.NodeType == XmlNodeType.Element)
                            {
                                // Transducers that are not listed keep the constructor values: off
                                // with threshold 20. Names are matched without regard to case.
                                if (footSReader.Name == "Transducer" && footSReader.HasAttributes)
                                {
                                    string name = footSReader.GetAttribute("name");
                                    string enabled = footSReader.GetAttribute("enabled");
                                    string threshold = footSReader.GetAttribute("threshold");
                                    if (name.ToLower() == "a")
                                    {
                                        sensorData.transducerA_Enabled = enabled.ToLower() == "yes";
                                        // Invariant culture makes "20.5" parse the same on any
                                        // system locale; a missing threshold attribute converts to
                                        // 0.
                                        sensorData.transducerA_Threshold = System.Convert.ToDouble(threshold, CultureInfo.InvariantCulture);
                                    }
                                    else if (name.ToLower() == "1st")
                                    {
                                        sensorData.transducer1_Enabled = enabled.ToLower() == "yes";
                                        sensorData.transducer1_Threshold = System.Convert.ToDouble(threshold, CultureInfo.InvariantCulture);
                                    }
                                    else if (name.ToLower() == "5th")
                                    {
                                        sensorData.transducer5_Enabled = enabled.ToLower() == "yes";
                                        sensorData.transducer5_Threshold = System.Convert.ToDouble(threshold, CultureInfo.InvariantCulture);
                                    }
                                    else if (name.ToLower() == "t")
                                    {
                                        sensorData.transducerT_Enabled = enabled.ToLower() == "yes";
                                        sensorData.transducerT_Threshold = System.Convert.ToDouble(threshold, CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }

                        // 65 is fswStartingChannel, so this stores unit A; the only other channel
                        // reaching this line is 66, unit B.
                        if (channel == 65)
                            m_dorlatraFootSwitchConnectionData_A = sensorData;
                        else
                            m_dorlatraFootSwitchConnectionData_B = sensorData;
                    }
                }
            }
        }// ReadFootSwitchesNode 

        /// <summary>
        /// Second pass over the file from the start: Channels and FootSwitches may appear in either
        /// order, and each is handed to its reader as a subtree.
        /// </summary>
        protected void ReadXMLChannelSettings(string xmlSettingsPath)
        {
            // Clearing first means calling ReadXMLConfigFile again replaces the list instead of
            // appending duplicates.
            m_dorlatraSensorConnectionDataList.Clear();

            XmlReader xmlReader = XmlReader.Create(xmlSettingsPath);
            try
            {
            while (xmlReader.Read())
            {
                //element node
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "Channels")
                    { 
                        XmlReader channelsReader = xmlReader.ReadSubtree();
                        // read channels node
                        ReadChannelsNode(channelsReader);
                    }
                    else if (xmlReader.Name == "FootSwitches")
                    {
                        XmlReader fswsReader = xmlReader.ReadSubtree();
                        // read foot switches node
                        ReadFootSwitchesNode(fswsReader);
                    }
                }
            }
            }
            finally
            {
                // Closing in finally also covers failures thrown from the two node readers.
                xmlReader.Close();
            }
        }

        /// <summary>
        /// Entry point: reads SolbeVelSettings.xml from the given folder into the static fields.
        /// </summary>
        public void ReadXMLConfigFile(string configFolder)
        {
            m_configFolder = configFolder;

            string fileName = System.IO.Path.Combine(configFolder, "SolbeVelSettings.xml");
            
            try
            {
                // Global settings must come first, because the channel pass uses the name prefixes
                // and default ranges it sets.
                ReadXMLGlobalSettings(fileName);

                ReadXMLChannelSettings(fileName);            
            }
            catch (Exception)
            {
                // Any failure in either pass, including a missing file, bad XML or a missing
                // required attribute, overwrites the file with defaults and resets memory. Global
                // values already read before the failure stay in effect and are written into the
                // new file.
                WriteDefaultXMLConfigFile(fileName);
            }
        }
    }
}
