/*
 * Loads the synthetic sensor settings from SyntheticSensors.xml in a given folder into static
 * fields, which the static getters then hand to the rest of the program. ReadXMLConfigFile reads
 * the file twice. The first pass takes names and the data producer from GlobalSettings. The second
 * rebuilds the channel list from Channels. If either pass throws, for example on a missing file, a
 * missing attribute or a bad channel number, the channel list becomes 32 default IMU channels and
 * a default file is written to the same path. All state is static, so every instance and every
 * call shares and overwrites the same settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EvroLin
{
	public class IXVATOSyntheticConfigData
	{
		private static string s_configFolder;

		/// <summary>
		/// Defaults used until a GlobalSettings element overrides them. The current values are also
		/// what WriteDefaultXMLConfigFile writes out.
		/// </summary>
		private static string s_connectionName = "IXVATO Synthetic";
		private static string s_deviceName = "IXVATO Synthetic";
		public static string GetConnectionName() { return s_connectionName; }
		public static string GetDeviceName() { return s_deviceName; }

		private static string s_imuFriendlyName = "Sensor";
		/// <summary>
		/// The channel is padded to at least two digits after the configured prefix. For example,
		/// channel 7 with the default prefix gives "Sensor 07", and channel 123 gives "Sensor 123".
		/// </summary>
		public static string GetSensorFriendlyName(int channel) { return string.Format("{0} {1:D2}", s_imuFriendlyName, channel); }

		public enum DataProducer
		{
			Constant, Smooth, RotX, RotY, RotZ
		};

		/// <summary>
		/// Stays Constant unless a DataProducer element names a recognised producer.
		/// </summary>
		private static DataProducer s_data_producer = DataProducer.Constant;
		public static DataProducer GetDataProducer() { return s_data_producer; }
		
		/// <summary>
		/// Cleared and refilled by each channel read and by the default write. GetConnectionData
		/// returns this same list object, not a copy, so callers see later reloads.
		/// </summary>
		private static List<IXVATOSyntheticConnectionData> s_sensorConnectionData = new List<IXVATOSyntheticConnectionData>();

		public static List<IXVATOSyntheticConnectionData> GetConnectionData() { return s_sensorConnectionData; }

		public void ReadXMLConfigFile(string configFolder)
		{

			// A null folder becomes "", and Path.Combine then yields the bare file name, which is
			// resolved against the current working directory.
			s_configFolder = configFolder ?? "";
			string xmlSettingsPath = Path.Combine( s_configFolder, "SyntheticSensors.xml" );

			// Global settings are read first so that s_imuFriendlyName is already set when
			// ReadChannelsNode builds default names for channels without a friendlyName.
			try
			{
				ReadXMLGlobalSettings( xmlSettingsPath );
				ReadXMLChannelSettings( xmlSettingsPath );
			}
			catch ( Exception )
			{
				// Global values read before the failure are kept. The channel list is replaced,
				// and the file at the path is overwritten even if it existed but could not be
				// parsed.
				WriteDefaultXMLConfigFile( xmlSettingsPath );
			}
		}

		protected void ReadXMLGlobalSettings( string xmlSettingsPath )
		{
			XmlReader xmlReader = XmlReader.Create( xmlSettingsPath );
			try
			{
				// parse the file and display each of the nodes.
				while ( xmlReader.Read( ) )
				{
					switch ( xmlReader.NodeType )
					{
						case XmlNodeType.Element:
							{
								// Each GlobalSettings element found is processed, so a later one
								// overrides values from an earlier one.
								if ( xmlReader.Name == "GlobalSettings" )
								{
									XmlReader childReader = xmlReader.ReadSubtree( );
									while ( childReader.Read( ) )
									{
										switch ( childReader.NodeType )
										{
											case XmlNodeType.Element:
												{
													//---------------------------------------
													// Sensors
													//---------------------------------------
													if ( childReader.Name == "IMUFriendlyName" || childReader.Name == "IMUFrienlyName" )
													{
														if ( childReader.HasAttributes )
														{
															// XmlReader.GetAttribute returns null when "name" is
															// absent, so an element with other attributes but no
															// name sets the prefix to null.
															s_imuFriendlyName = childReader.GetAttribute( "name" );
														}
													}

													if ( childReader.Name == "ConnectionName" )
													{
														if ( childReader.HasAttributes )
														{
															s_connectionName = childReader.GetAttribute( "name" );
														}
													}

													if ( childReader.Name == "DeviceName" )
													{
														if ( childReader.HasAttributes )
														{
															s_deviceName = childReader.GetAttribute( "name" );
														}
													}

													if ( childReader.Name == "DataProducer" )
													{
														if ( childReader.HasAttributes )
														{
															// The comparison is case-insensitive, and an
															// unrecognised name leaves the previous producer in
															// place. A missing name attribute makes ToLower
															// throw, which sends the whole load to the defaults.
															string dataProducerStr = childReader.GetAttribute( "name" ).ToLower( );
															if ( dataProducerStr == "constant" )
															{
																s_data_producer = DataProducer.Constant;
															}
															else if ( dataProducerStr == "smooth" )
															{
																s_data_producer = DataProducer.Smooth;
															}
															else if ( dataProducerStr == "rotx" )
															{
																s_data_producer = DataProducer.RotX;
															}
															else if ( dataProducerStr == "roty" )
															{
																s_data_producer = DataProducer.RotY;
															}
															else if ( dataProducerStr == "rotz" )
															{
																s_data_producer = DataProducer.RotZ;
															}
														}
													}

													break;
												}
											default: { break; }
										}
									}

								}

								break;
							}
						default: { break; }
					}

				}
			}
			catch ( Exception )
			{
				// The reader is closed before rethrowing so the file is released before
				// WriteDefaultXMLConfigFile reopens the same path for writing.
				xmlReader.Close( );
				throw;
			}
			xmlReader.Close( );
		}

		protected void ReadXMLChannelSettings( string xmlSettingsPath )
		{
			// Cleared up front, so a failure partway leaves a partial list, which
			// WriteDefaultXMLConfigFile clears again.
			s_sensorConnectionData.Clear( );
			XmlReader xmlReader = XmlReader.Create( xmlSettingsPath );
			try
			{
			while( xmlReader.Read( ) )
			{
				switch ( xmlReader.NodeType )
				{
					case XmlNodeType.Element:
						{
							if ( xmlReader.Name == "Channels" )
							{
							XmlReader childReader = xmlReader.ReadSubtree( );
							ReadChannelsNode( childReader );
							}
							break;
						}
					default: { break; }
				}
			}
			}
			catch ( Exception )
			{
				xmlReader.Close( );
				throw;
			}

			xmlReader.Close( );
		}

		protected void ReadChannelsNode(XmlReader childReader)
		{
			while ( childReader.Read( ) )
			{
				switch ( childReader.NodeType )
				{
					case XmlNodeType.Element:
						{
							// Only Unit or IMUUnit elements with available="yes" (any case) become
							// channels. A missing available attribute throws on ToLower and fails
							// the whole load.
							if ( childReader.Name == "Unit" || childReader.Name == "IMUUnit" )
							{
								if ( childReader.HasAttributes )
								{
									string availableStr = childReader.GetAttribute( "available" );
									if ( availableStr.ToLower( ) == "yes" )
									{
										IXVATOSyntheticConnectionData ixvato_channel;
										ixvato_channel = new IXVATOSyntheticConnectionData( );
										string channelStr = childReader.GetAttribute( "channel" );
										string friendlyName = childReader.GetAttribute( "friendlyName" );

										// int.Parse throws on a missing or non-numeric channel,
										// which also discards the whole file in favour of the
										// defaults.
										int channel = int.Parse( channelStr );
										if ( friendlyName == null || friendlyName.Length == 0 )
										{
											ixvato_channel.channel = channel;
											ixvato_channel.friendlyName = String.Format( "{0} {1:D2}", s_imuFriendlyName, channel );
										}
										else
										{
											ixvato_channel.channel = channel;
											ixvato_channel.friendlyName = friendlyName;
										}

										// A missing type attribute makes Length throw, and the
										// catch below makes the channel IMU only. An empty type
										// counts as "IMU". "imu,emg" becomes {"IMU","EMG"} and
										// sets both flags. A type listing neither, such as "FOO",
										// falls back to IMU.
										try
										{
											string channelType = childReader.GetAttribute( "type" );
											if(channelType.Length == 0) { channelType = "IMU"; } // default
											string[] split_type_str = channelType.ToUpper( ).Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
											ixvato_channel.is_imu = Array.IndexOf( split_type_str, "IMU" ) > -1;
											ixvato_channel.is_emg = Array.IndexOf( split_type_str, "EMG" ) > -1;
											if(!ixvato_channel.is_imu && !ixvato_channel.is_emg) { ixvato_channel.is_imu = true; } // default is IMU
										}
										catch(Exception )
										{
											ixvato_channel.is_imu = true;
											ixvato_channel.is_emg = false;
										}

										// Channel numbers are not checked for duplicates, so
										// repeated numbers give repeated entries.
										s_sensorConnectionData.Add( ixvato_channel );
									}
								}
							}
							break;
						}
					default: { break; }
				}
			}
		}

		protected void WriteDefaultXMLConfigFile( string xmlSettingsPath )
		{
			s_sensorConnectionData.Clear( );
			// The default channels are numbered 1 to 32 and named with the current prefix, such as
			// "Sensor 01" to "Sensor 32".
			for ( int i = 0; i < 32; ++i)
			{
				IXVATOSyntheticConnectionData data = new IXVATOSyntheticConnectionData( );
				data.channel = i + 1;
				data.friendlyName = String.Format( "{0} {1:D2}", s_imuFriendlyName, data.channel );
				data.is_imu = true;

				s_sensorConnectionData.Add( data );
			}
			
			// Attempt to write the default config file
			try
			{
				// The current static values are written, including names already read from a
				// partly valid file. Smooth is written as "smooth" and every other producer as
				// "constant". Any write failure is swallowed, leaving the in-memory defaults in
				// effect.
				StreamWriter sr = new StreamWriter( xmlSettingsPath );
				sr.WriteLine( "<?xml version=\"1.0\" encoding=\"utf-8\"?>" );
				sr.WriteLine( "" );
				sr.WriteLine( "<SensorSettings>" );
				sr.WriteLine( "  <GlobalSettings>" );
				sr.WriteLine( "    <ConnectionName name=\"" + s_connectionName + "\"/>" );
				sr.WriteLine( "    <DeviceName name=\"" + s_deviceName + "\"/>" );
				sr.WriteLine( "    <IMUFriendlyName name=\"" + s_imuFriendlyName + "\"/>" );
				string dataProducerStr;
				switch ( s_data_producer )
				{
					case DataProducer.Smooth:
						dataProducerStr = "smooth";
						break;
					default:
						dataProducerStr = "constant";
						break;
				}
				sr.WriteLine( "    <DataProducer name=\"" + dataProducerStr + "\"/>" );
				sr.WriteLine( "  </GlobalSettings>" );

				sr.WriteLine( "" );
				sr.WriteLine( "  <Channels>" );
				for ( int i = 0; i < 32; ++i )
				{
					// friendlyName is left empty so that reading the file back derives each name
					// from the prefix.
					sr.WriteLine( "    <Unit channel=\"" + ( i + 1 ).ToString( ) + "\" available=\"yes\" friendlyName=\"\" type=\"IMU\"/>" );
				}
				sr.WriteLine( "  </Channels>" );

				sr.WriteLine( "</SensorSettings>" );
				sr.WriteLine( "" );
				sr.Close( );
			}
			catch ( Exception )
			{
			}
		}

	}
}
