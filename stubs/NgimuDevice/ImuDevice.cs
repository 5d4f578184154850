// A plain stand-in of a wireless IMU, for running the code that talks to one without the device.
// It speaks what stubs/NgimuApi speaks, OSC over UDP on this machine's loopback only:
// - it receives on ip:port and sends everything (answers, data) to its send address, at first
//   127.0.0.1:8000, changed through the settings /wifi/send/ip and /wifi/send/port;
// - every 250 ms it announces itself ("/announce" name, serial number) to 127.255.255.255:8000,
//   where the search listens;
// - a message at a setting's address without arguments is answered with the value, with an
//   argument it sets the value and is answered with it; a command is done and answered with its
//   arguments (/sleep mutes it like /data/mute, and it wakes at once); anything else gets no
//   answer;
// - unless muted, it sends each data kind at its send rate (/rate/...), one row of the input file
//   per message, in a bundle stamped with its clock; the rows of a kind are used in turn, over and
//   over. A GPS receiver sits behind the auxiliary serial port: its lines (the file's auxserial
//   rows) pass when the port is enabled and both run at the same baud rate, at the interval set by
//   $PMTK220, and $PMTK251 changes its baud rate;
// - while it is synchronisation master it sends "/sync" with its clock to 127.0.0.1:9000 twice a
//   second.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rug.Osc;

namespace NgimuDevice
{
	public class ImuDevice : IDisposable
	{
		public const int DiscoveryPort = 8000;
		public const int SyncPort = 9000;

		/// <summary>
		/// Input file kinds: the message address, its send-rate setting and the number of values.
		/// </summary>
		static readonly string[,] s_kinds =
		{
			{ "quaternion", "/rate/quaternion", "4" },
			{ "sensors", "/rate/sensors", "10" },
			{ "temperature", "/rate/temperature", "1" },
			{ "battery", "/rate/battery", "1" },
			{ "humidity", "/rate/humidity", "1" },
			{ "rssi", "/rate/rssi", "1" },
			{ "analogue", "/rate/analogueinputs", "8" },
		};

		readonly object m_lock = new object();
		readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();
		readonly Dictionary<string, List<object[]>> m_rows = new Dictionary<string, List<object[]>>();
		readonly List<string> m_gpsLines = new List<string>();
		readonly Dictionary<string, int> m_nextRow = new Dictionary<string, int>();
		readonly Dictionary<string, double> m_nextSend = new Dictionary<string, double>();
		readonly Stopwatch m_watch = Stopwatch.StartNew();
		readonly Socket m_socket;
		readonly Thread m_receiveThread, m_sendThread;
		volatile bool m_running = true;
		bool m_muted;
		OscTimeTag? m_syncTime;
		double m_syncAt;
		int m_gpsBaud = 9600;
		int m_gpsInterval = 1000;
		double m_nextGps, m_nextAnnounce, m_nextSync;

		public IPEndPoint EndPoint { get; private set; }

		public ImuDevice(string inputFile, IPAddress ip, int port, string name, string serialNumber, bool syncMaster)
		{
			ReadInput(inputFile);
			m_settings["/device/name"] = name;
			m_settings["/device/serialnumber"] = serialNumber;
			m_settings["/device/firmwareversion"] = "stand-in 1.0";
			foreach (string rate in new[] { "rotationmatrix", "eulerangles", "linearacceleration", "earthacceleration", "analogueinputs", "quaternion", "sensors", "temperature", "humidity", "battery", "rssi" })
				m_settings["/rate/" + rate] = 0f;
			m_settings["/wifi/mode"] = 0;
			m_settings["/wifi/client/ssid"] = "";
			m_settings["/wifi/client/key"] = "";
			m_settings["/wifi/maximisethroughput"] = false;
			m_settings["/wifi/send/ip"] = "127.0.0.1";
			m_settings["/wifi/send/port"] = DiscoveryPort;
			m_settings["/mutedonstartup"] = false;
			m_settings["/synchronisation/masterenabled"] = syncMaster;
			m_settings["/ahrs/ignoremagnetometer"] = false;
			m_settings["/auxserial/enabled"] = false;
			m_settings["/auxserial/baudrate"] = 115200;
			m_settings["/auxserial/rtscts"] = false;
			m_settings["/auxserial/invert"] = false;
			m_settings["/auxserial/passthrough"] = false;
			m_settings["/auxserial/sendasstring"] = false;
			m_settings["/auxserial/buffersize"] = 256;
			m_settings["/auxserial/timeout"] = 0;
			m_settings["/auxserial/framing"] = (int)'\n';

			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_socket.EnableBroadcast = true;
			m_socket.Bind(new IPEndPoint(ip, port));
			EndPoint = (IPEndPoint)m_socket.LocalEndPoint;
			m_receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "Device receive" };
			m_sendThread = new Thread(SendLoop) { IsBackground = true, Name = "Device send" };
			m_receiveThread.Start();
			m_sendThread.Start();
		}

		void ReadInput(string inputFile)
		{
			int lineNumber = 0;
			foreach (string raw in File.ReadAllLines(inputFile))
			{
				lineNumber++;
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				int space = line.IndexOfAny(new[] { ' ', '\t' });
				string kind = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
				string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
				if (kind == "auxserial")
				{
					m_gpsLines.Add(rest);
					continue;
				}
				int k = Enumerable.Range(0, s_kinds.GetLength(0)).Where(i => s_kinds[i, 0] == kind).DefaultIfEmpty(-1).First();
				if (k < 0)
					throw new FormatException(inputFile + ":" + lineNumber + ": unknown kind '" + kind + "'");
				string[] values = rest.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (values.Length != int.Parse(s_kinds[k, 2]))
					throw new FormatException(inputFile + ":" + lineNumber + ": " + kind + " takes " + s_kinds[k, 2] + " values");
				string address = "/" + kind;
				if (!m_rows.ContainsKey(address))
					m_rows[address] = new List<object[]>();
				m_rows[address].Add(values.Select(v => (object)float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
			}
		}

		double Now
		{
			get { return m_watch.Elapsed.TotalSeconds; }
		}

		/// <summary>
		/// The device clock: the time of day, or the time tag it was last synchronised to plus the
		/// time since.
		/// </summary>
		OscTimeTag Clock()
		{
			if (m_syncTime == null)
				return OscTimeTag.Now;
			return new OscTimeTag(m_syncTime.Value.Value + (ulong)((Now - m_syncAt) * 4294967296.0));
		}

		IPEndPoint SendTarget()
		{
			return new IPEndPoint(IPAddress.Parse((string)m_settings["/wifi/send/ip"]), (int)m_settings["/wifi/send/port"]);
		}

		void Send(OscPacket packet, IPEndPoint target)
		{
			byte[] bytes = packet.ToByteArray();
			try
			{
				m_socket.SendTo(bytes, target);
			}
			catch (SocketException)
			{
			}
		}

		void ReceiveLoop()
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
					OscMessage message = OscPacket.Read(buffer, count, (IPEndPoint)from) as OscMessage;
					if (message != null)
						lock (m_lock)
							Handle(message);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (Exception e)
				{
					Console.WriteLine("Bad packet: " + e.Message);
				}
			}
		}

		void Handle(OscMessage message)
		{
			string address = message.Address.ToLowerInvariant();
			object value;
			if (m_settings.TryGetValue(address, out value))
			{
				if (message.Count > 0)
				{
					value = Convert.ChangeType(message[0], value.GetType(), CultureInfo.InvariantCulture);
					m_settings[address] = value;
					Console.WriteLine("{0} = {1}", address, value);
					if (address.StartsWith("/rate/"))
						m_nextSend.Clear();
				}
				Send(new OscMessage(address, value), SendTarget());
				return;
			}
			switch (address)
			{
				case "/data/mute":
				case "/sleep":
					m_muted = true;
					break;
				case "/data/unmute":
					m_muted = false;
					m_nextSend.Clear();
					m_nextGps = Now;
					break;
				case "/synchronisation/synchronise/now":
					if (message.Count < 1 || !(message[0] is OscTimeTag))
						return;
					m_syncTime = (OscTimeTag)message[0];
					m_syncAt = Now;
					break;
				case "/send/heartbeat":
				case "/calibrate/magnetometer":
					break;
				case "/auxserial":
					if (message.Count > 0 && message[0] is byte[])
						ToGps(Encoding.ASCII.GetString((byte[])message[0]));
					return;
				default:
					Console.WriteLine("No answer to " + message);
					return;
			}
			Console.WriteLine(message);
			Send(message, SendTarget());
		}

		/// <summary>
		/// The GPS receiver and the auxiliary serial port hear each other while the port is enabled
		/// at the receiver's baud rate.
		/// </summary>
		bool GpsLinked
		{
			get { return (bool)m_settings["/auxserial/enabled"] && (int)m_settings["/auxserial/baudrate"] == m_gpsBaud; }
		}

		/// <summary>
		/// The GPS receiver reads what comes through the auxiliary serial port.
		/// </summary>
		void ToGps(string text)
		{
			if (!GpsLinked)
				return;
			Match match = Regex.Match(text, @"^\$PMTK(220|251),(\d+)\*");
			if (!match.Success)
				return;
			int value = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
			if (match.Groups[1].Value == "220" && value > 0)
				m_gpsInterval = value;
			else if (match.Groups[1].Value == "251" && value > 0)
				m_gpsBaud = value;
			Console.WriteLine("GPS: " + text.Trim());
		}

		void SendLoop()
		{
			while (m_running)
			{
				lock (m_lock)
					SendDue(Now);
				Thread.Sleep(1);
			}
		}

		void SendDue(double now)
		{
			if (now >= m_nextAnnounce)
			{
				m_nextAnnounce = now + 0.25;
				Send(new OscMessage("/announce", m_settings["/device/name"], m_settings["/device/serialnumber"]), new IPEndPoint(IPAddress.Parse("127.255.255.255"), DiscoveryPort));
			}
			if ((bool)m_settings["/synchronisation/masterenabled"] && now >= m_nextSync)
			{
				m_nextSync = now + 0.5;
				Send(new OscMessage("/sync", Clock()), new IPEndPoint(IPAddress.Loopback, SyncPort));
			}
			if (m_muted)
				return;
			for (int k = 0; k < s_kinds.GetLength(0); k++)
			{
				string address = "/" + s_kinds[k, 0];
				float rate = (float)m_settings[s_kinds[k, 1]];
				List<object[]> rows;
				if (rate <= 0 || !m_rows.TryGetValue(address, out rows))
					continue;
				double next;
				if (!m_nextSend.TryGetValue(address, out next) || next < now - 0.5)
					next = now;
				if (now < next)
					continue;
				m_nextSend[address] = next + 1.0 / rate;
				Send(new OscBundle(Clock(), new OscMessage(address, rows[NextRow(address, rows.Count)])), SendTarget());
			}
			if (m_gpsLines.Count > 0 && now >= m_nextGps && GpsLinked)
			{
				m_nextGps = now + m_gpsInterval / 1000.0;
				string line = m_gpsLines[NextRow("/auxserial", m_gpsLines.Count)];
				object data = (bool)m_settings["/auxserial/sendasstring"] ? (object)line : Encoding.ASCII.GetBytes(line);
				Send(new OscBundle(Clock(), new OscMessage("/auxserial", data)), SendTarget());
			}
		}

		/// <summary>The row of a kind to send now; the rows are used in turn.</summary>
		int NextRow(string address, int count)
		{
			int row;
			m_nextRow.TryGetValue(address, out row);
			m_nextRow[address] = (row + 1) % count;
			return row;
		}

		public void Dispose()
		{
			m_running = false;
			m_receiveThread.Join(1000);
			m_sendThread.Join(1000);
			m_socket.Close();
		}
	}
}
