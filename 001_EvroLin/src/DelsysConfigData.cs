/*
 * Loads Delsys connection settings from delsysconfig.xml in a given folder into the static
 * m_config, which every instance shares. Ip, MaxNumChannels and TimeOffset are read from a Config
 * element. If reading fails for any reason, a default file is written over the path and read once
 * more. Errors from that second attempt are swallowed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace EvroLin
{
    public class DelsysConfigData
    {
        /// <summary>
        /// Static, so every instance reports the same connection name.
        /// </summary>
        public static string m_connectionName = "Delsys";
        public string m_configFolder;

        public struct Config
        {
            public string ip;
            public int maxNumChannels;
            public float timeOffset;
        }
        /// <summary>
        /// Static, so each read overwrites the settings seen by every instance.
        /// </summary>
        public static Config m_config;

        public static string GetConnectionName()
        {
            return m_connectionName;
        }

        public void ReadXMLConfigFile(String configFolder = null)
        {
            if (configFolder == null)
            {
                // A null folder becomes the empty string, so Path.Combine resolves the file
                // against the current working directory.
                configFolder = "";
            }
            m_configFolder = configFolder;

            // default system configuration
            string xmlSettingsPath = Path.Combine(configFolder, "delsysconfig.xml");

            // try read
            try
            {
                ReadXMLConfig(xmlSettingsPath);
            }
            catch (Exception)
            {
                // Any read or parse failure writes the default file and reloads it.
                // If that reload also fails, m_config keeps whatever values it had, possibly
                // partly updated from the failed read.
                WriteDefaultXMLConfigFile(xmlSettingsPath);
                try
                {
                    ReadXMLConfig(xmlSettingsPath);
                }
                catch (Exception) { }
            }
        }

        protected void ReadXMLConfig(string xmlSettingsPath)
        {
            // A missing file throws here, before the try, and that exception reaches the caller's
            // catch.
            XmlReader xmlr = XmlReader.Create(xmlSettingsPath);
            try
            {
                while (xmlr.Read())
                {
                    if (xmlr.NodeType == XmlNodeType.Element && xmlr.Name == "Config")
                    {
                        XmlReader subReader = xmlr.ReadSubtree();
                        while (subReader.Read())
                        {
                            if (subReader.NodeType == XmlNodeType.Element)
                            {
                                if (subReader.Name == "Ip")
                                {
                                    // Moves onto the element's content. An element that is empty,
                                    // or that starts with a child element, is skipped and its
                                    // field keeps its old value.
                                    subReader.Read();
                                    if (subReader.NodeType == XmlNodeType.Text)
                                    {
                                        m_config.ip = subReader.Value.Trim();
                                    }
                                }
                                if (subReader.Name == "MaxNumChannels")
                                {
                                    subReader.Read();
                                    if (subReader.NodeType == XmlNodeType.Text)
                                    {
                                        // int.Parse accepts the spaces around the number, so " 16
                                        // " reads as 16. Text that is not a number throws, and the
                                        // whole read fails.
                                        m_config.maxNumChannels = int.Parse(subReader.Value);
                                    }
                                }
                                if (subReader.Name == "TimeOffset")
                                {
                                    subReader.Read();
                                    if (subReader.NodeType == XmlNodeType.Text)
                                    {
                                        // The invariant culture keeps '.' as the decimal mark on
                                        // any machine, so " -0.005 " reads as -0.005.
                                        m_config.timeOffset = float.Parse(subReader.Value, CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Closing before rethrowing frees the file, so the default can be written over the
                // same path.
                xmlr.Close();
                throw;
            }
            xmlr.Close();
        }

        protected void WriteDefaultXMLConfigFile(string xmlSettingsPath)
        {
            try
            {
                // StreamWriter replaces any existing file and writes UTF-8, which matches the
                // declared encoding.
                StreamWriter sw = new StreamWriter(xmlSettingsPath);
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

                sw.WriteLine("");

                sw.WriteLine("<Config>");
                sw.WriteLine("  <Ip> 127.0.0.1 </Ip>");
                sw.WriteLine("  <MaxNumChannels> 16 </MaxNumChannels>");
                sw.WriteLine("  <TimeOffset> -0.005 </TimeOffset>");
                sw.WriteLine("</Config>");

                sw.Close();
            }
            catch (Exception) { }
        }
    }
}
