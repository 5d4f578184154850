// Stands in for the IMU vendor API's device search (NgimuApi.SearchForConnections), which is not
// served. UDP: devices announce themselves ("/announce" name, serial number) to the loopback
// broadcast address 127.255.255.255 on DiscoveryPort, from the port they receive on; the search
// listens there, so it finds devices on this machine only. USB: each USB serial port (COMn on
// Windows, /dev/ttyUSB* and /dev/ttyACM* elsewhere) is opened and asked for the device's name and
// serial number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rug.Osc;

namespace NgimuApi.SearchForConnections
{
	[Flags]
	public enum ConnectionSearchTypes
	{
		UdpAutomatic = 1,
		UsbAutomatic = 2,
	}

	public class ConnectionSearchResult
	{
		public string DeviceDescriptor { get; private set; }
		public IConnectionInfo ConnectionInfo { get; private set; }

		public ConnectionSearchResult(string deviceDescriptor, IConnectionInfo connectionInfo)
		{
			DeviceDescriptor = deviceDescriptor;
			ConnectionInfo = connectionInfo;
		}
	}

	public class SearchForConnections : IEnumerable<ConnectionSearchResult>, IDisposable
	{
		public const int DiscoveryPort = 8000;
		public static readonly IPAddress DiscoveryAddress = IPAddress.Parse("127.255.255.255");

		readonly ConnectionSearchTypes m_searchTypes;
		readonly int m_udpTimeToWait;
		readonly int m_maximumParallelProcesses;
		readonly List<ConnectionSearchResult> m_results = new List<ConnectionSearchResult>();
		readonly List<Thread> m_threads = new List<Thread>();
		volatile bool m_running;

		public event EventHandler<MessageEventArgs> Info;
		public event EventHandler<MessageEventArgs> Error;
		public event EventHandler<ExceptionEventArgs> Exception;

		/// <summary>
		/// udpTimeToWait: ms after which the UDP search stops by itself; 0 runs it until EndSearch.
		/// maximumParallelProcesses: how many serial ports are asked at once.
		/// </summary>
		public SearchForConnections(ConnectionSearchTypes searchTypes, int udpTimeToWait, int maximumParallelProcesses)
		{
			m_searchTypes = searchTypes;
			m_udpTimeToWait = udpTimeToWait;
			m_maximumParallelProcesses = Math.Max(1, maximumParallelProcesses);
		}

		public void BeginSearch()
		{
			if (m_running)
				return;
			m_running = true;
			if ((m_searchTypes & ConnectionSearchTypes.UdpAutomatic) != 0)
				StartThread(SearchUdp, "Search UDP");
			if ((m_searchTypes & ConnectionSearchTypes.UsbAutomatic) != 0)
				StartThread(SearchUsb, "Search USB");
		}

		void StartThread(ThreadStart start, string name)
		{
			Thread thread = new Thread(start) { IsBackground = true, Name = name };
			m_threads.Add(thread);
			thread.Start();
		}

		public void EndSearch()
		{
			m_running = false;
			foreach (Thread thread in m_threads)
				thread.Join(2000);
			m_threads.Clear();
		}

		public void Dispose()
		{
			EndSearch();
		}

		void AddResult(string descriptor, IConnectionInfo info, Func<ConnectionSearchResult, bool> same)
		{
			lock (m_results)
			{
				if (m_results.Any(same))
					return;
				m_results.Add(new ConnectionSearchResult(descriptor, info));
			}
			Raise(Info, "Found " + descriptor, info.ToString());
		}

		void Raise(EventHandler<MessageEventArgs> handler, string message, string detail)
		{
			if (handler != null)
				handler(this, new MessageEventArgs(message, detail));
		}

		void SearchUdp()
		{
			DateTime stopAt = m_udpTimeToWait > 0 ? DateTime.UtcNow.AddMilliseconds(m_udpTimeToWait) : DateTime.MaxValue;
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				socket.Bind(new IPEndPoint(DiscoveryAddress, DiscoveryPort));
				byte[] buffer = new byte[65536];
				while (m_running && DateTime.UtcNow < stopAt)
				{
					if (!socket.Poll(50000, SelectMode.SelectRead))
						continue;
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int count = socket.ReceiveFrom(buffer, ref from);
					OscMessage message;
					try
					{
						message = OscPacket.Read(buffer, count, (IPEndPoint)from) as OscMessage;
					}
					catch (FormatException)
					{
						continue;
					}
					if (message == null || message.Address != "/announce" || message.Count < 2)
						continue;
					IPEndPoint origin = message.Origin;
					UdpConnectionInfo info = new UdpConnectionInfo
					{
						SendIPAddress = origin.Address,
						SendPort = origin.Port,
						ReceivePort = DiscoveryPort,
						AdapterIPAddress = IPAddress.Loopback,
					};
					AddResult(message[0] + " - " + message[1], info, r =>
					{
						UdpConnectionInfo u = r.ConnectionInfo as UdpConnectionInfo;
						return u != null && u.SendIPAddress.Equals(origin.Address) && u.SendPort == origin.Port;
					});
				}
			}
			catch (Exception e)
			{
				EventHandler<ExceptionEventArgs> handler = Exception;
				if (handler != null)
					handler(this, new ExceptionEventArgs("The UDP search failed.", e));
			}
			finally
			{
				socket.Close();
			}
		}

		static bool IsUsbPort(string name)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return name.StartsWith("COM", StringComparison.OrdinalIgnoreCase);
			return name.StartsWith("/dev/ttyUSB") || name.StartsWith("/dev/ttyACM");
		}

		void SearchUsb()
		{
			HashSet<string> asked = new HashSet<string>();
			while (m_running)
			{
				string[] ports = SerialPort.GetPortNames().Where(IsUsbPort).Where(p => !asked.Contains(p)).ToArray();
				for (int start = 0; start < ports.Length && m_running; start += m_maximumParallelProcesses)
				{
					List<Thread> batch = new List<Thread>();
					foreach (string port in ports.Skip(start).Take(m_maximumParallelProcesses))
					{
						asked.Add(port);
						Thread thread = new Thread(() => AskSerialPort(port)) { IsBackground = true };
						batch.Add(thread);
						thread.Start();
					}
					foreach (Thread thread in batch)
						thread.Join();
				}
				for (int i = 0; i < 20 && m_running; i++)
					Thread.Sleep(50);
			}
		}

		void AskSerialPort(string portName)
		{
			SerialConnectionInfo info = new SerialConnectionInfo { PortName = portName, BaudRate = 115200, RtsCtsEnabled = false };
			try
			{
				using (Connection connection = new Connection(info))
				{
					connection.Connect();
					if (connection.Settings.Read(connection.Settings.DeviceInformation.DeviceName) != CommunicationProcessResult.Succeeded
						|| connection.Settings.Read(connection.Settings.DeviceInformation.SerialNumber) != CommunicationProcessResult.Succeeded)
					{
						Raise(Error, "No device answered on " + portName, null);
						return;
					}
					string descriptor = connection.Settings.DeviceInformation.DeviceName.GetValue() + " - " + connection.Settings.DeviceInformation.SerialNumber.GetValue();
					AddResult(descriptor, info, r => r.ConnectionInfo is SerialConnectionInfo && ((SerialConnectionInfo)r.ConnectionInfo).PortName == portName);
				}
			}
			catch (Exception e)
			{
				EventHandler<ExceptionEventArgs> handler = Exception;
				if (handler != null)
					handler(this, new ExceptionEventArgs("Could not ask " + portName, e));
			}
		}

		public IEnumerator<ConnectionSearchResult> GetEnumerator()
		{
			lock (m_results)
				return m_results.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
