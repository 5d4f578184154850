using System;
using System.IO.Ports;
using System.Collections;
using System.Net;
using System.Net.Sockets;

using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace GyroSensorAPI_CS_Space
{
	// Summary:
	//     Provides TCP/UDP connection to the GyroSensorsApp on a Raspberry Pi
	class HardwareComms_TcpUdp : HardwareComms_Base
	{
		protected Socket m_commTcpSock;
		protected static bool s_foundRaspberry;
		protected string m_addressToUse;
		protected static int s_lastRaspberryUsed;
		protected static bool s_discoverLaunched;
		
		/// <summary>
		/// Maps each 12-character device address to the indexes into s_raspberries of every relay
		/// that reported it; DiscoverDevices refills it.
		/// </summary>
		protected static Dictionary<string, List<int>> s_devicesPerRaspberry;
		/// <summary>
		/// Relay endpoints in discovery order, always on TCP port 1909 whatever port answered the
		/// broadcast.
		/// </summary>
		protected static List<IPEndPoint> s_raspberries;
		
		/// <summary>
		/// Rebuilds both static tables from scratch, so any index held from an earlier discovery
		/// may no longer point at the same relay.
		/// </summary>
		protected static void LookForRaspberry()
		{
			s_raspberries = new List<IPEndPoint>();
			s_devicesPerRaspberry = new Dictionary<string, List<int>>();
			
            // The probe goes to the limited broadcast address on UDP 2205; replies come back to
            // port 2250 on the local address that sent it. GYROSENSOR_RELAY_ADDRESS (127.0.0.1 for
            // a relay on this machine) sends it to that address from the loopback adapter instead.
            string relayAddress = Environment.GetEnvironmentVariable("GYROSENSOR_RELAY_ADDRESS");
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(relayAddress ?? "255.255.255.255"), 2205);
			byte[] communicationBuffer = System.Text.Encoding.ASCII.GetBytes("Knoc Knoc");
			
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
				Console.WriteLine(ni.Name);
				// Only up Wi-Fi and Ethernet adapters are probed, and any whose description
				// mentions Bluetooth is skipped.
				if (relayAddress != null ? ni.NetworkInterfaceType == NetworkInterfaceType.Loopback : (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
				{
					if (relayAddress != null || ni.Description.Contains("Bluetooth") == false && ni.OperationalStatus == OperationalStatus.Up)
					{
						foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
						{
							// The sockets are IPv4, so only IPv4 addresses can be bound.
							if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.IsIPv6LinkLocal && !ip.Address.IsIPv6Multicast && !ip.Address.IsIPv6SiteLocal)
							{
					            IPEndPoint ep1 = new IPEndPoint(ip.Address, 2250);
					            // One socket per local address, bound to that address so the
					            // broadcast leaves through that interface. Binding fails if port
					            // 2250 is already in use there.
					            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
								listener.DontFragment = true;
								listener.EnableBroadcast = true;
								listener.MulticastLoopback = false;
								// With a 100 ms timeout a quiet network costs about 100 ms per
								// address before the timeout exception ends the loop.
								listener.ReceiveTimeout = 100;
								
								listener.Bind(ep1);
					            listener.SendTo(communicationBuffer, ep);
					            
								EndPoint tempRemoteEP = ep1;
					            int nRetries = 0;
					            
					            // nRetries starts at 0 and any empty, unexpected or failed receive
					            // adds one, so the loop ends on the first such event. Each valid
					            // "Who's there" reply is kept and the loop keeps listening.
					            while (nRetries < 1)
					            {
						            try
						            {
										byte[] recData = new byte[256];
										int bytesReceived = listener.ReceiveFrom(recData, ref tempRemoteEP);
										
										if (bytesReceived <= 0)
											nRetries++;
										else
										{	
											byte[] rData = new byte[bytesReceived];
											Array.Copy(recData, 0, rData, 0, bytesReceived);
											
											if (System.Text.Encoding.ASCII.GetString(rData) == "Who's there")
											{
												// Only the sender's address is kept; the TCP port is
												// fixed at 1909.
												s_raspberries.Add(new IPEndPoint(((IPEndPoint)tempRemoteEP).Address, 1909));
	                        					s_foundRaspberry = true;
											}
											else
												nRetries++;
										}
						            }
						            catch (Exception e)
						            {
						                Console.WriteLine(e.ToString());
						                nRetries += 1;
						            }
						        }
						        
						        listener.Close();
							}
				        }
				    }
			     }
			}
		}
		
		//  ********************* methods ********************* 
		// Summary:
		//     Constructor of HardwareComms_TcpUdp. Initializes class members.
		public HardwareComms_TcpUdp()
		{
			m_commTcpSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			// Discovery runs once per process. Later instances reuse the static list until a new
			// broadcast clears it.
			if (!s_foundRaspberry)
			{
				LookForRaspberry();
			}
		}		// End of constructor.
		
		
		// Summary:
		//     Destructor of HardwareComms_TcpUdp class.
		~HardwareComms_TcpUdp()
		{
		}		// End of destructor.
		
		
		// Summary:
		//     Sets the connection parameters.
		public override void SetConnectionParameters(string parameter, int baudRate)
		{
			// The address is upper-cased so it matches keys built from discovery replies even when
			// the caller used lowercase hex.
			m_addressToUse = parameter;
			m_addressToUse = m_addressToUse.ToUpper();
		}		// End of method SetConnectionParameters.
		
		
		// Summary:
		//     Opens the connection.
		public override bool OpenConnection(int timeOutInMs, string btDeviceName)
		{
			// Any earlier session is ended with btDisconnect before a new socket replaces it.
			CloseConnection();
			m_commTcpSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			int deviceToUse = 0;
			
			// The first open asks every relay for its devices. After that the cached map is used,
			// so devices added later are not seen.
			if (!s_discoverLaunched)
			{
				ArrayList devicesFound = new ArrayList();
				DiscoverDevices("", "", devicesFound);
			}
			
			// An address no relay reported makes the open fail without trying to connect.
			if (s_devicesPerRaspberry.ContainsKey(m_addressToUse))
			{	
				// Connect to first Rapsberry that sends a reply.
				if (s_devicesPerRaspberry[m_addressToUse].Count() == 1)
				{
					deviceToUse = s_devicesPerRaspberry[m_addressToUse][0];
				}
				else
				{	// Select a different Raspberry
					// When several relays report the device, the first one other than the relay
					// used last is picked, which alternates between relays on reopen.
					for (int i=0; i<s_devicesPerRaspberry[m_addressToUse].Count(); i++)
					{
						if (s_devicesPerRaspberry[m_addressToUse][i] != s_lastRaspberryUsed)
						{
							deviceToUse = s_devicesPerRaspberry[m_addressToUse][i];
							break;
						}
					}
				}
			}
			else
				return false;
			
			// This is remembered even if the connect below fails, so the next open tries another
			// relay.
			s_lastRaspberryUsed = deviceToUse;
			// Connect the socket to the remote endpoint
			try
			{
				m_commTcpSock.Connect(s_raspberries[deviceToUse]);
			}
			catch(ArgumentNullException ane)
			{
				Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
			}
			catch(SocketException se)
			{
				Console.WriteLine("SocketException : {0}", se.ToString());
			}
			catch(Exception e)
			{
				Console.WriteLine("Unexpected exception : {0}", e.ToString());
			}

				// Connect errors are only logged; this check turns them into a false return.
				if (m_commTcpSock.Connected)
				{
					// Send connect command
					if (m_commTcpSock.Send(System.Text.Encoding.ASCII.GetBytes("btConnect" + m_addressToUse)) > 0)
					{
						byte[] bytesReceived = new byte[2];
			            // The relay answers the btConnect command with exactly "OK" on success.
			            // Any other reply returns false.
			            m_commTcpSock.Receive(bytesReceived);
			            
			            if (System.Text.Encoding.ASCII.GetString(bytesReceived,0,2) == "OK")
			                return true;
			            else
			            	return false;
					}
					else
						return false;
				}
				else
	            	return false;
		}		// End of method OpenConnection.
		
		
		// Summary:
		//     Closes the connection.
		public override void CloseConnection()
		{
			if (IsConnected())
			{
				// Send disconnect response (to avoid unattended thread)
				m_commTcpSock.Send(System.Text.Encoding.ASCII.GetBytes("btDisconnect"));
				m_commTcpSock.Disconnect(false);
			}
		}		// End of method CloseConnection.
		
		
		// Summary:
		//     Determines if the socket is connected.
		// Return value:
		//     Returns true if the socket is connected, false otherwise.
		public override bool IsConnected()
		{
			return m_commTcpSock.Connected;
		}		// End of method IsConnected.

		
		/// <summary>
		/// Asks each relay for its device list over TCP. Returns 0 in every case; a failure shows
		/// as an incomplete list and s_discoverLaunched staying false.
		/// </summary>
		public override int DiscoverDevices(string btDeviceName, string parameter, ArrayList addressList)
		{
			int retval = 0;
			
			addressList.Clear();
			// Clearing here means a failed relay part-way through leaves only the devices
			// collected before it.
			s_devicesPerRaspberry.Clear();
			
			Socket tempSock;
			
			// Ask all raspberries what devices they have
			
			for (int i=0; i<s_raspberries.Count(); i++)
			{
				tempSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				// Connect the socket to the remote endpoint
			try
			{
				tempSock.Connect(s_raspberries[i]);
			}
			catch(ArgumentNullException ane)
			{
				Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
				return 0;
			}
			catch(SocketException se)
			{
				Console.WriteLine("SocketException : {0}", se.ToString());
				return 0;
			}
			catch(Exception e)
			{
				Console.WriteLine("Unexpected exception : {0}", e.ToString());
				return 0;
			}
			
				// Send request
				if (tempSock.Send(System.Text.Encoding.ASCII.GetBytes("btDiscover")) > 0)
				{
					byte[] bytesReceived = new byte[4];
		            // The reply starts with a 4-byte device count in host byte order. Example:
		            // bytes 02 00 00 00 mean two devices, followed by 24 address bytes.
		            if (tempSock.Receive(bytesReceived) == 4)
		            {
						int tempVal = BitConverter.ToInt32(bytesReceived, 0);
						byte[] deviceNames = ReceiveDeviceNames(tempSock, tempVal);
						
            			if (deviceNames != null)
            			{
							// Any trailing bytes shorter than a full 12-byte address are ignored.
							for (int j = 0; j <= deviceNames.Length - 12; j += 12)
							{
								string tempAddress = System.Text.Encoding.ASCII.GetString(deviceNames, j, 12);

								if (!addressList.Contains(tempAddress))
								{
									addressList.Add(tempAddress);
									List<int> tempList = new List<int>();
									tempList.Add(i);
									s_devicesPerRaspberry.Add(tempAddress, tempList);
								}
								else
									s_devicesPerRaspberry[tempAddress].Add(i);
		            		}
		            		
		            		tempSock.Disconnect(false);
		            	}
		            	else
		            	{
		            		tempSock.Disconnect(false);
		            		return 0;
		            	}

		            }
		            else
		            {
		            	tempSock.Disconnect(false);
		            	return 0;
		            }
				}
				else
				{
					tempSock.Disconnect(false);
					return 0;
				}
			}
			
			s_discoverLaunched = true;

			return retval;
		}		// End of method DiscoverDevices.

		
		// Reads the addresses of nDevices devices; returns null if the count is invalid or the data is incomplete.
		private static byte[] ReceiveDeviceNames(Socket sock, int nDevices)
		{
			// The upper bound keeps nDevices * 12 from overflowing int.
			if (nDevices < 0 || nDevices > int.MaxValue / 12)
				return null;
			
			int expected = nDevices * 12; // Device address are 12 bytes long
			List<byte> received = new List<byte>(Math.Min(expected, 1024));
			byte[] chunk = new byte[1024];
			
			while (received.Count < expected)
			{
				// Reads no more than what is still expected, so bytes after the list stay on the
				// socket.
				int n = sock.Receive(chunk, Math.Min(chunk.Length, expected - received.Count), SocketFlags.None);
				if (n <= 0)
					return null;
				received.AddRange(chunk.Take(n));
			}
			
			return received.ToArray();
		}		// End of method ReceiveDeviceNames.

		
		/// <summary>
		/// One btRead request returns at most 1024 bytes. The return value is the number received
		/// even when only bufferSize bytes fit into bufferArray; -2 means no data or a "NO" reply.
		/// </summary>
		public override int Read(byte[] bufferArray, int offset, int bufferSize)
		{
			byte[] bytesReceived = new byte[1024];
			int nBytes = 0;
			
			// Send request
			m_commTcpSock.Send(System.Text.Encoding.ASCII.GetBytes("btRead"));
			nBytes = m_commTcpSock.Receive(bytesReceived);
			
			// A genuine two-byte payload of "NO" cannot be told apart from the no-data reply.
			if (nBytes <= 0 || (nBytes == 2 && System.Text.Encoding.ASCII.GetString(bytesReceived,0,2) == "NO"))
				return -2;
			else 
			{
				if (nBytes <= bufferSize)
					Array.Copy(bytesReceived, 0, bufferArray, offset, nBytes);
				else if (nBytes > bufferSize)
					Array.Copy(bytesReceived, 0, bufferArray, offset, bufferSize);
					
				return nBytes;
			}
		}		// End of method Read.
		
		
		public override int ReadForEmptyInputBuffer(byte[] bufferArray, int offset, int bufferSize)
		{
			byte[] bytesReceived = new byte[1024];
			int nBytes = 0;
			
			// Send request
			m_commTcpSock.Send(System.Text.Encoding.ASCII.GetBytes("btRead"));
			nBytes = m_commTcpSock.Receive(bytesReceived);
			
			if (nBytes <= 0 || (nBytes == 2 && System.Text.Encoding.ASCII.GetString(bytesReceived,0,nBytes) == "NO"))
				return -2;
			else 
			{
				if (nBytes <= bufferSize)
					Array.Copy(bytesReceived, 0, bufferArray, offset, nBytes);
				else if (nBytes > bufferSize)
					Array.Copy(bytesReceived, 0, bufferArray, offset, bufferSize);
					
				return nBytes;
			}
		}		// End of method ReadForEmptyInputBuffer.
		
		
		/// <summary>
		/// The payload is sent through ASCII encoding, so bytes above 0x7F become '?'. The 4-byte
		/// acknowledgement is read and discarded, and errors are ignored.
		/// </summary>
		public override void Write(byte[] bufferArray, int bufferSize)
		{
			byte[] bytesReceived = new byte[4];
			
			string tempStart = "btWrite" + System.Text.Encoding.ASCII.GetString(bufferArray,0,bufferSize);
			
			try
			{
				// Send request
				m_commTcpSock.Send(System.Text.Encoding.ASCII.GetBytes(tempStart));
				m_commTcpSock.Receive(bytesReceived);
			}
			catch
			{
			}
			
		}		// End of method Write.
		
		
		public override void DiscardInputBuffer()
		{
		}
		
		
		public override string GetParameter()
		{
			return "";
		}		// End of method GetParameter.
		
}	// End of class HardwareComms_TcpUdp.
}	// End of namespace GyroSensorAPI_CS_Space.
