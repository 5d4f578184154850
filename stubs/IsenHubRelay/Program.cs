// Stands in for the TCP relay (the "iSenHub" box that GyroSensorAPI's HardwareComms_TcpUdp talks
// to) with one IRN motion sensor behind it. Written from the callers in
// 005_GyroSensorAPICSSpace: the relay answers the UDP "Knoc Knoc" probe on port 2205 and serves
// btDiscover / btConnect / btWrite / btRead / btDisconnect on TCP port 1909; the sensor answers the
// IRN ASCII commands of DeviceComms_IRN from a small byte memory and streams, after "G", the frames
// of an input file written in SaveRawData's format (count, acc XYZ, mag XYZ, gyro XYZ, temp per
// line) as SerialConverter_11_bin_v2 reads them. It listens on 127.0.0.1 only.
//
//   mono IsenHubRelay.exe <frames file> [address (12 chars)] [serial]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IsenHubRelay
{
	/// <summary>
	/// The sensor: memory, ranges, user data, and the frames it streams.
	/// </summary>
	class Sensor
	{
		readonly object m_lock = new object();
		readonly byte[] m_memory = new byte[1000];
		readonly List<ushort[]> m_frames;
		readonly List<byte> m_output = new List<byte>();
		readonly StringBuilder m_command = new StringBuilder();
		readonly string m_serial;
		string m_userData = "";
		char m_accRange = '0', m_gyroRange = '0';
		bool m_streaming;
		int m_nextFrame;
		Stopwatch m_streamClock = new Stopwatch();
		long m_framesSent;

		public Sensor(List<ushort[]> frames, string serial)
		{
			m_frames = frames;
			m_serial = serial;
			// 250 Hz: 7.37e6 / ((0 + 1) * (256 * 0x73 + 0x28))
			m_memory[42] = 0x28;
			m_memory[43] = 0x73;
			m_memory[44] = 0;
		}

		double Frequency()
		{
			return 7.37e6 / ((m_memory[44] + 1) * (256.0 * m_memory[43] + m_memory[42]));
		}

		/// <summary>Bytes the host writes to the sensor.</summary>
		public void Receive(byte[] data, int offset, int count)
		{
			lock (m_lock)
			{
				for (int i = offset; i < offset + count; i++)
				{
					byte b = data[i];
					if (b == 0x1B)
					{
						m_streaming = false;
						m_command.Clear();
						continue;
					}
					m_command.Append((char)b);
					if (b == 0x0D)
					{
						Answer(m_command.ToString());
						m_command.Clear();
					}
				}
			}
		}

		void Reply(string echo, string payload)
		{
			foreach (char c in echo + payload + "\r\n")
				m_output.Add((byte)c);
		}

		static string Record(int position, int value)
		{
			return position.ToString("000") + " = " + value.ToString("000");
		}

		void Answer(string cmd)
		{
			string body = cmd.TrimEnd('\r');
			if (body == "G")
			{
				m_streaming = true;
				m_nextFrame = 0;
				m_framesSent = 0;
				m_streamClock.Restart();
			}
			else if (body == "R VER")
				Reply(cmd, "IRN stand-in v1.0.0");
			else if (body == "R SER")
				Reply(cmd, "SER = " + m_serial.PadRight(14));
			else if (body == "CAL")
				Reply(cmd, "\rReady for Calibration");
			else if (body == "R ARG")
				Reply(cmd, "ARG = " + m_accRange);
			else if (body == "R GRG")
				Reply(cmd, "GRG = " + m_gyroRange);
			else if (body.StartsWith("S ARG "))
			{
				m_accRange = body[6];
				Reply(cmd, "ARG = " + m_accRange);
			}
			else if (body.StartsWith("S GRG "))
			{
				m_gyroRange = body[6];
				Reply(cmd, "GRG = " + m_gyroRange);
			}
			else if (body == "R UD1")
				Reply(cmd, m_userData + "\r");
			else if (body.StartsWith("S UD1 "))
			{
				m_userData = body.Substring(6);
				m_memory[41] = (byte)m_userData.Length;
				Reply(cmd, m_userData + "\r");
			}
			else if (body.StartsWith("W ") && body.Length == 11)
			{
				int position = int.Parse(body.Substring(2, 3));
				int value = int.Parse(body.Substring(8, 3));
				m_memory[position] = (byte)value;
				Reply(cmd, Record(position, m_memory[position]));
			}
			else if (body.StartsWith("M ") && body.Length == 9 && body[5] == '-')
			{
				int first = int.Parse(body.Substring(2, 3));
				int last = int.Parse(body.Substring(6, 3));
				var sb = new StringBuilder();
				for (int p = first; p <= last; p++)
				{
					if (p > first)
						sb.Append("\r\n");
					sb.Append(Record(p, m_memory[p]));
				}
				Reply(cmd, sb.ToString());
			}
			else if (body.StartsWith("M ") && body.Length == 5)
			{
				int position = int.Parse(body.Substring(2, 3));
				Reply(cmd, Record(position, m_memory[position]));
			}
			else
				Reply(cmd, "?");
		}

		/// <summary>Puts into the output the frames that are due by now.</summary>
		void StreamDueFrames()
		{
			if (!m_streaming)
				return;
			long due = (long)(m_streamClock.Elapsed.TotalSeconds * Frequency()) + 1;
			while (m_framesSent < due && m_nextFrame < m_frames.Count)
			{
				m_output.Add(0x00);
				m_output.Add(0x00);
				foreach (ushort word in m_frames[m_nextFrame])
				{
					// Only the low 14 bits are data; bit 6 of the high byte keeps it from being zero.
					m_output.Add((byte)(0x40 | ((word >> 8) & 0x3F)));
					m_output.Add((byte)(word & 0xFF));
				}
				m_nextFrame++;
				m_framesSent++;
			}
		}

		/// <summary>Bytes the sensor has sent since the last read, at most max.</summary>
		public byte[] Take(int max)
		{
			lock (m_lock)
			{
				StreamDueFrames();
				int n = Math.Min(max, m_output.Count);
				byte[] data = m_output.GetRange(0, n).ToArray();
				m_output.RemoveRange(0, n);
				return data;
			}
		}

		public void Disconnect()
		{
			lock (m_lock)
			{
				m_streaming = false;
				m_output.Clear();
				m_command.Clear();
			}
		}
	}

	class Program
	{
		static Sensor s_sensor;
		static string s_address;

		public static List<ushort[]> ReadFrames(string fileName)
		{
			var frames = new List<ushort[]>();
			foreach (string line in File.ReadAllLines(fileName))
			{
				// A line with fewer than 11 numbers goes out as a frame cut short.
				string[] items = line.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (items.Length == 0)
					continue;
				var frame = new ushort[Math.Min(items.Length, 11)];
				for (int i = 0; i < frame.Length; i++)
					frame[i] = (ushort)double.Parse(items[i], CultureInfo.InvariantCulture);
				frames.Add(frame);
			}
			return frames;
		}

		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: IsenHubRelay.exe <frames file> [address] [serial]");
				return 2;
			}
			s_sensor = new Sensor(ReadFrames(args[0]), args.Length > 2 ? args[2] : "IRN000001");
			s_address = (args.Length > 1 ? args[1] : "00066601A0B1").ToUpper();

			var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2205));
			var tcp = new TcpListener(IPAddress.Loopback, 1909);
			// A relay started again right after the last one may find the port still lingering.
			tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			tcp.Start();
			new Thread(() => AnswerProbes(udp)) { IsBackground = true }.Start();
			Console.WriteLine("relay listening on 127.0.0.1 (UDP 2205, TCP 1909), sensor " + s_address);

			while (true)
			{
				Socket client = tcp.AcceptSocket();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static void AnswerProbes(UdpClient udp)
		{
			byte[] answer = Encoding.ASCII.GetBytes("Who's there");
			while (true)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] probe = udp.Receive(ref from);
				if (Encoding.ASCII.GetString(probe) == "Knoc Knoc")
					udp.Send(answer, answer.Length, from);
			}
		}

		static void Serve(Socket client)
		{
			byte[] buffer = new byte[4096];
			try
			{
				while (true)
				{
					int n = client.Receive(buffer);
					if (n <= 0)
						break;
					string text = Encoding.ASCII.GetString(buffer, 0, n);
					if (text == "btDiscover")
					{
						client.Send(BitConverter.GetBytes(1));
						client.Send(Encoding.ASCII.GetBytes(s_address));
					}
					else if (text.StartsWith("btConnect"))
						client.Send(Encoding.ASCII.GetBytes(text.Substring(9).ToUpper() == s_address ? "OK" : "NO"));
					else if (text.StartsWith("btWrite"))
					{
						s_sensor.Receive(buffer, 7, n - 7);
						client.Send(Encoding.ASCII.GetBytes("DONE"));
					}
					else if (text == "btRead")
					{
						byte[] data = s_sensor.Take(1024);
						client.Send(data.Length > 0 ? data : Encoding.ASCII.GetBytes("NO"));
					}
					else if (text == "btDisconnect")
						s_sensor.Disconnect();
				}
			}
			catch (SocketException)
			{
			}
			client.Close();
		}
	}
}
