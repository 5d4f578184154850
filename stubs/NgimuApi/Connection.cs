// Stands in for the IMU vendor API's connection (NgimuApi.Connection), which is not served: OSC
// packets to and from one device over UDP or over a serial port (SLIP framed). Incoming data
// messages update the data objects and raise their Received events (with the enclosing bundle's
// time tag, or the time of arrival); replies update the settings and wake the request waiting
// for that address.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NgimuApi.Data;
using Rug.Osc;

namespace NgimuApi
{
	public class Connection : IDisposable
	{
		public const int DefaultTimeout = 100;
		public const int DefaultRetries = 3;

		class Waiter
		{
			public string Address;
			public OscMessage Reply;
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
		}

		readonly List<Waiter> m_waiters = new List<Waiter>();
		readonly Dictionary<string, DataBase> m_data = new Dictionary<string, DataBase>();
		Transport m_transport;

		public IConnectionInfo ConnectionInfo { get; private set; }
		public Settings Settings { get; private set; }
		public QuaternionData Quaternion { get; private set; }
		public SensorsData Sensors { get; private set; }
		public TemperatureData Temperature { get; private set; }
		public BatteryData Battery { get; private set; }
		public HumidityData Humidity { get; private set; }
		public RssiData Rssi { get; private set; }
		public AnalogueInputsData AnalogueInputs { get; private set; }
		public AuxiliarySerialData AuxiliarySerial { get; private set; }

		public Connection(IConnectionInfo connectionInfo)
		{
			if (!(connectionInfo is UdpConnectionInfo) && !(connectionInfo is SerialConnectionInfo))
				throw new ArgumentException("A UDP or serial connection info is needed.", "connectionInfo");
			ConnectionInfo = connectionInfo;
			Settings = new Settings(this);
			Quaternion = Add(new QuaternionData());
			Sensors = Add(new SensorsData());
			Temperature = Add(new TemperatureData());
			Battery = Add(new BatteryData());
			Humidity = Add(new HumidityData());
			Rssi = Add(new RssiData());
			AnalogueInputs = Add(new AnalogueInputsData());
			AuxiliarySerial = Add(new AuxiliarySerialData());
		}

		T Add<T>(T data) where T : DataBase
		{
			m_data[data.OscAddress] = data;
			return data;
		}

		public bool IsConnected
		{
			get { return m_transport != null; }
		}

		public void Connect()
		{
			if (m_transport != null)
				return;
			UdpConnectionInfo udp = ConnectionInfo as UdpConnectionInfo;
			if (udp != null)
				m_transport = new UdpTransport(udp, OnPacket);
			else
				m_transport = new SerialTransport((SerialConnectionInfo)ConnectionInfo, OnPacket);
		}

		public void Send(OscPacket packet)
		{
			Transport transport = m_transport;
			if (transport == null)
				throw new InvalidOperationException("The connection is not open.");
			transport.Send(packet.ToByteArray());
		}

		public CommunicationProcessResult SendCommand(Command command)
		{
			return Commands.Send(this, command, DefaultTimeout, DefaultRetries);
		}

		/// <summary>
		/// Sends the command with the time tag as its argument.
		/// </summary>
		public CommunicationProcessResult SendCommand(Command command, OscTimeTag timeTag)
		{
			OscMessage reply;
			return Request(new OscMessage(Commands.GetAddress(command), timeTag), DefaultTimeout, DefaultRetries, out reply);
		}

		/// <summary>
		/// Sends the message and waits up to timeout ms for a message at the same address, sending
		/// again up to retries more times. Failed when it cannot be sent.
		/// </summary>
		internal CommunicationProcessResult Request(OscMessage message, int timeout, int retries, out OscMessage reply)
		{
			reply = null;
			Waiter waiter = new Waiter { Address = message.Address };
			lock (m_waiters)
				m_waiters.Add(waiter);
			try
			{
				for (int attempt = 0; attempt <= retries; attempt++)
				{
					try
					{
						Send(message);
					}
					catch (Exception)
					{
						return CommunicationProcessResult.Failed;
					}
					if (waiter.Done.WaitOne(timeout))
					{
						reply = waiter.Reply;
						return CommunicationProcessResult.Succeeded;
					}
				}
				return CommunicationProcessResult.RetriesExceedLimit;
			}
			finally
			{
				lock (m_waiters)
					m_waiters.Remove(waiter);
				waiter.Done.Close();
			}
		}

		void OnPacket(OscPacket packet, OscTimeTag? time)
		{
			OscBundle bundle = packet as OscBundle;
			if (bundle != null)
			{
				for (int i = 0; i < bundle.Count; i++)
					OnPacket(bundle[i], bundle.Timestamp);
				return;
			}
			OscMessage message = (OscMessage)packet;
			DataBase data;
			if (m_data.TryGetValue(message.Address, out data))
			{
				data.OnReceived(message, time ?? OscTimeTag.Now);
				return;
			}
			Settings.Receive(message);
			lock (m_waiters)
			{
				foreach (Waiter waiter in m_waiters)
				{
					if (waiter.Reply == null && string.Equals(waiter.Address, message.Address, StringComparison.OrdinalIgnoreCase))
					{
						waiter.Reply = message;
						waiter.Done.Set();
					}
				}
			}
		}

		/// <summary>
		/// Has the device send to a port of its own on this side: a free port is taken on the
		/// adapter address (adapterIPAddress, else the one in connectionInfo), the device is told to
		/// send there, and its answer must arrive there. Throws when it never does.
		/// </summary>
		public static UdpConnectionInfo ConfigureUniqueUdpConnection(UdpConnectionInfo connectionInfo, IPAddress adapterIPAddress, int timeout, int retries)
		{
			UdpConnectionInfo unique = new UdpConnectionInfo
			{
				SendIPAddress = connectionInfo.SendIPAddress,
				SendPort = connectionInfo.SendPort,
				AdapterIPAddress = adapterIPAddress ?? connectionInfo.AdapterIPAddress ?? IPAddress.Loopback,
				ReceivePort = 0,
			};
			using (Connection connection = new Connection(unique))
			{
				connection.Connect();
				for (int attempt = 0; attempt <= retries; attempt++)
				{
					OscMessage reply;
					connection.Send(new OscMessage(Settings.WifiSendIPAddressAddress, unique.AdapterIPAddress.ToString()));
					if (connection.Request(new OscMessage(Settings.WifiSendPortAddress, unique.ReceivePort), timeout, 0, out reply) == CommunicationProcessResult.Succeeded)
						return unique;
				}
			}
			throw new TimeoutException("The device at " + connectionInfo.SendIPAddress + ":" + connectionInfo.SendPort + " did not take a unique send port.");
		}

		public void Dispose()
		{
			Transport transport = m_transport;
			m_transport = null;
			if (transport != null)
				transport.Close();
		}

		abstract class Transport
		{
			readonly Action<OscPacket, OscTimeTag?> m_onPacket;
			Thread m_thread;
			protected volatile bool m_running = true;

			protected Transport(Action<OscPacket, OscTimeTag?> onPacket)
			{
				m_onPacket = onPacket;
			}

			protected void Start(string name)
			{
				m_thread = new Thread(ReceiveLoop) { IsBackground = true, Name = name };
				m_thread.Start();
			}

			protected abstract void ReceiveLoop();

			protected void Deliver(byte[] data, int count, IPEndPoint origin)
			{
				try
				{
					m_onPacket(OscPacket.Read(data, count, origin), null);
				}
				catch (Exception)
				{
					// A malformed packet or a failing handler must not stop the connection.
				}
			}

			public abstract void Send(byte[] data);

			public void Close()
			{
				m_running = false;
				if (m_thread != Thread.CurrentThread)
					m_thread.Join(1000);
				Release();
			}

			protected abstract void Release();
		}

		class UdpTransport : Transport
		{
			readonly Socket m_socket;
			readonly IPEndPoint m_target;

			public UdpTransport(UdpConnectionInfo info, Action<OscPacket, OscTimeTag?> onPacket) : base(onPacket)
			{
				m_target = new IPEndPoint(info.SendIPAddress, info.SendPort);
				m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				m_socket.Bind(new IPEndPoint(info.AdapterIPAddress ?? IPAddress.Loopback, info.ReceivePort));
				info.ReceivePort = ((IPEndPoint)m_socket.LocalEndPoint).Port;
				Start("Connection UDP " + info.ReceivePort);
			}

			public override void Send(byte[] data)
			{
				m_socket.SendTo(data, m_target);
			}

			protected override void ReceiveLoop()
			{
				byte[] buffer = new byte[65536];
				while (m_running)
				{
					try
					{
						if (!m_socket.Poll(50000, SelectMode.SelectRead))
							continue;
						EndPoint from = new IPEndPoint(IPAddress.Any, 0);
						int count = m_socket.ReceiveFrom(buffer, ref from);
						Deliver(buffer, count, (IPEndPoint)from);
					}
					catch (SocketException)
					{
					}
				}
			}

			protected override void Release()
			{
				m_socket.Close();
			}
		}

		/// <summary>
		/// OSC over a serial port, each packet framed with SLIP (END 0xC0, ESC 0xDB).
		/// </summary>
		class SerialTransport : Transport
		{
			const byte End = 0xC0, Esc = 0xDB, EscEnd = 0xDC, EscEsc = 0xDD;
			readonly SerialPort m_port;

			public SerialTransport(SerialConnectionInfo info, Action<OscPacket, OscTimeTag?> onPacket) : base(onPacket)
			{
				m_port = new SerialPort(info.PortName, info.BaudRate);
				m_port.Handshake = info.RtsCtsEnabled ? Handshake.RequestToSend : Handshake.None;
				m_port.ReadTimeout = 50;
				m_port.Open();
				Start("Connection serial " + info.PortName);
			}

			public override void Send(byte[] data)
			{
				List<byte> framed = new List<byte>(data.Length + 2);
				foreach (byte b in data)
				{
					if (b == End) { framed.Add(Esc); framed.Add(EscEnd); }
					else if (b == Esc) { framed.Add(Esc); framed.Add(EscEsc); }
					else framed.Add(b);
				}
				framed.Add(End);
				m_port.Write(framed.ToArray(), 0, framed.Count);
			}

			protected override void ReceiveLoop()
			{
				List<byte> packet = new List<byte>();
				bool escaped = false;
				while (m_running)
				{
					int b;
					try
					{
						b = m_port.ReadByte();
					}
					catch (TimeoutException)
					{
						continue;
					}
					catch (Exception)
					{
						return;
					}
					if (escaped)
					{
						packet.Add(b == EscEnd ? End : b == EscEsc ? Esc : (byte)b);
						escaped = false;
					}
					else if (b == Esc)
						escaped = true;
					else if (b == End)
					{
						if (packet.Count > 0)
							Deliver(packet.ToArray(), packet.Count, null);
						packet.Clear();
					}
					else
						packet.Add((byte)b);
				}
			}

			protected override void Release()
			{
				m_port.Close();
			}
		}
	}
}
