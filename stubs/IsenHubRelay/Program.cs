// Stands in for the TCP relay (the "iSenHub" box that GyroSensorAPI's HardwareComms_TcpUdp talks
// to) with one motion sensor behind it. Written from the callers in 005_GyroSensorAPICSSpace: the
// relay answers the UDP "Knoc Knoc" probe on port 2205 and serves btDiscover / btConnect / btWrite /
// btRead / btDisconnect on TCP port 1909; the sensor answers both command sets the API speaks to it
// from one byte memory: the IRN ASCII commands of DeviceComms_IRN (CommsType.iSenHub) and the
// "$..%" commands of DeviceComms_IXVATO_IBS (CommsType.IiSenHub). After a start command ("G" or
// "$g%") it streams, in that protocol's raw frame format (SerialConverter_11_bin_v2 or
// SerialConverter_11_INV_bin), the frames of an input file written in SaveRawData's format (count,
// acc XYZ, mag XYZ, gyro XYZ, temp per line, raw counts; an IXVATO sensor's values sit around
// 32768, its accelerometer within 2047 of it). After "$p%" or "$t%" (calculation on the sensor) it
// streams instead, for each frame of the file, its count and the orientation it computes from that
// frame: the tilt that turns the accelerometer's reading (counts less 32768) onto +Z, as the
// frames of SerialConverter_11_INV_Proc_bin or, with a 0.1 ms timestamp, _ProcTimed_bin, at
// 200 Hz over the "wfs" counter. A .cal file (SensorData XML) given as the fourth argument is put
// in the memory the way WriteCalibrationParametersToSensor writes it. It listens on 127.0.0.1 only.
//
//   mono IsenHubRelay.exe <frames file> [address (12 chars)] [serial (letters only for IXVATO)] [.cal file]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace IsenHubRelay
{
	/// <summary>
	/// The sensor: memory, ranges, user data, and the frames it streams.
	/// </summary>
	class Sensor
	{
		readonly object m_lock = new object();
		readonly byte[] m_memory = new byte[2049];
		readonly List<ushort[]> m_frames;
		readonly List<byte> m_output = new List<byte>();
		readonly StringBuilder m_command = new StringBuilder();
		readonly string m_serial;
		string m_userData = "";
		char m_accRange = '0', m_gyroRange = '0';
		bool m_streaming, m_ixvato, m_clockWaits;
		char m_ixvatoStart = 'g';
		int m_rawCounter = 4, m_procCounter = 1;
		int m_nextFrame;
		Stopwatch m_streamClock = new Stopwatch();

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
			if (m_ixvato)
				return m_ixvatoStart == 'g' ? 1000.0 / m_rawCounter : 200.0 / m_procCounter;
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
					if (m_command[0] == '$')
					{
						if (b == '%')
						{
							AnswerIxvato(m_command.ToString(1, m_command.Length - 2));
							m_command.Clear();
						}
					}
					else if (b == 0x0D)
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
				Start(false);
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

		void Start(bool ixvato)
		{
			m_ixvato = ixvato;
			m_streaming = true;
			m_nextFrame = 0;
			// The frames start once the start's answer has been read, so none is read with it.
			m_clockWaits = true;
		}

		/// <summary>
		/// An IXVATO answer: five bytes, the command between '$' and '%', one byte, the data, one
		/// byte.
		/// </summary>
		void ReplyIxvato(string body, byte[] data)
		{
			foreach (char c in "ANS: " + body + ":")
				m_output.Add((byte)c);
			m_output.AddRange(data);
			m_output.Add((byte)'%');
		}

		static byte[] Text(string text, int length)
		{
			return Encoding.ASCII.GetBytes(text.PadRight(length).Substring(0, length));
		}

		void AnswerIxvato(string body)
		{
			byte[] data = new byte[0];
			if (body == "g" || body == "p" || body == "t")
			{
				Start(true);
				m_ixvatoStart = body[0];
			}
			else if (body == "~")
			{
				m_streaming = false;
				data = Text("stopped", 15);
			}
			else if (body == "i")
				data = Text("Stand in sensor firmware 0.0.7", 128);
			else if (body == "s")
				data = Text(m_serial, 16);
			else if (body == "rfc")
				data = Text(m_rawCounter.ToString("000"), 3);
			else if (body == "rfs")
				data = Text(m_procCounter.ToString("000"), 3);
			else if (body.StartsWith("wfc "))
				m_rawCounter = int.Parse(body.Substring(4, 3));
			else if (body.StartsWith("wfs "))
				m_procCounter = int.Parse(body.Substring(4, 3));
			else if (body.StartsWith("rmr "))
			{
				int position = int.Parse(body.Substring(4, 3));
				data = new byte[int.Parse(body.Substring(8, 3))];
				Array.Copy(m_memory, position, data, 0, data.Length);
			}
			else if (body.StartsWith("wmr "))
				m_memory[int.Parse(body.Substring(4, 3))] = (byte)int.Parse(body.Substring(12, 3));
			else if (body == "accel" || body == "magnet" || body == "gyro")
				data = Text("OK", 2);
			else if (body == "time")
				data = new byte[2];
			ReplyIxvato(body, data);
		}

		/// <summary>
		/// The words of one frame on the wire. IRN: the file's order, 14 bits each. IXVATO: count
		/// (13 bits), then gyro XYZ, acc XYZ times 16, mag Y X Z, temp, signed around 32768.
		/// </summary>
		ushort[] Wire(ushort[] frame)
		{
			if (!m_ixvato)
				return frame;
			ushort[] f = new ushort[11];
			for (int i = 0; i < 11; i++)
				f[i] = i < frame.Length ? frame[i] : (ushort)32768;
			int[] order = { 7, 8, 9, 1, 2, 3, 5, 4, 6, 10 };
			ushort[] wire = new ushort[frame.Length];
			wire[0] = (ushort)(f[0] & 0x1FFF);
			for (int i = 1; i < wire.Length; i++)
			{
				int k = order[i - 1];
				int value = f[k] - 32768;
				if (k >= 1 && k <= 3)
					value *= 16;
				wire[i] = (ushort)(short)value;
			}
			return wire;
		}

		/// <summary>
		/// The words of one processed frame: the count (13 bits), then the quaternion w x y z from
		/// 0..65535 onto -1..1 (at most 65534, since FF FF reads as a separator), and for "$t%" the
		/// time since the start in 0.1 ms, big-endian (each word goes low byte first).
		/// </summary>
		ushort[] Processed(ushort[] frame)
		{
			double[] a = new double[3];
			for (int i = 0; i < 3; i++)
				a[i] = i + 1 < frame.Length ? frame[i + 1] - 32768.0 : 0.0;
			double[] q = { Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2]) + a[2], a[1], -a[0], 0.0 };
			double norm = Math.Sqrt(q[0] * q[0] + q[1] * q[1] + q[2] * q[2]);
			if (norm == 0.0)
				q = new[] { 0.0, 1.0, 0.0, 0.0 };
			else
				q = q.Select(v => v / norm).ToArray();
			uint time = (uint)(m_nextFrame * 10000.0 / Frequency());
			ushort[] words = new ushort[m_ixvatoStart == 't' ? 7 : 5];
			words[0] = (ushort)(frame[0] & 0x1FFF);
			for (int i = 0; i < 4; i++)
				words[i + 1] = (ushort)Math.Min(65534.0, Math.Round((q[i] + 1) / 2 * 65535));
			if (words.Length == 7)
			{
				words[5] = (ushort)((time >> 24) | ((time >> 16) & 0xFF) << 8);
				words[6] = (ushort)(((time >> 8) & 0xFF) | (time & 0xFF) << 8);
			}
			return words;
		}

		/// <summary>
		/// Puts a .cal file into the memory as WriteCalibrationParametersToSensor lays it out:
		/// format 1 (the scales R K of each sensor as three gains) when Ra, Rg and Rm are diagonal,
		/// else format 2 (R K by rows, six of the accelerometer's) and the sections up to the
		/// file's version, 3 to 6.
		/// </summary>
		public void LoadCalibration(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			Func<string, float[]> values = name => doc.GetElementsByTagName(name)[0].InnerText
				.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
			Func<string, float[]> scale = sensor =>
			{
				float[] r = values("R" + sensor), k = values("K" + sensor);
				return r.Select((v, i) => v * k[i % 3]).ToArray();
			};
			int version = (int)values("Version")[0];
			float[] a = scale("a"), m = scale("m"), g = scale("g");
			bool diagonal = new[] { "Ra", "Rg", "Rm" }.All(name => values(name).Where((v, i) => i % 4 != 0).All(v => v == 0));
			int[] cells = diagonal ? new[] { 0, 4, 8 } : new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
			List<byte> memory = new List<byte>();
			Action<IEnumerable<float>> put = floats => { foreach (float f in floats) memory.AddRange(BitConverter.GetBytes(f)); };
			put((diagonal ? cells : new[] { 0, 1, 2, 4, 5, 8 }).Select(i => a[i]));
			put(values("ba"));
			put(cells.Select(i => m[i]));
			put(values("bm"));
			put(cells.Select(i => g[i]));
			put(values("bg"));
			put(values("Kt").Concat(values("bt")));
			byte format = (byte)(diagonal ? 1 : 2);
			if (!diagonal && version >= 2)
			{
				put(values("Acc_Temperature_Deltas").Concat(values("Mag_Temperature_Deltas")).Concat(values("Gyro_Temperature_Deltas")));
				memory.AddRange(BitConverter.GetBytes((short)values("Reference_Temperature")[0]));
				string[] sections = { "Freq_temp_cal_data", "Case_Quaternion", "Correction_Bm" };
				format = (byte)Math.Min(6, version + 1);
				for (int i = 0; i < format - 3; i++)
					put(values(sections[i]));
			}
			lock (m_lock)
			{
				m_memory[50] = format;
				memory.CopyTo(m_memory, 51);
			}
		}

		/// <summary>Puts into the output the frames that are due by now.</summary>
		void StreamDueFrames()
		{
			if (!m_streaming || m_clockWaits)
				return;
			long due = (long)(m_streamClock.Elapsed.TotalSeconds * Frequency());
			while (m_nextFrame < due && m_nextFrame < m_frames.Count)
			{
				byte separator = m_ixvato ? (byte)0xFF : (byte)0x00;
				m_output.Add(separator);
				m_output.Add(separator);
				ushort[] wire = m_ixvato && m_ixvatoStart != 'g' ? Processed(m_frames[m_nextFrame]) : Wire(m_frames[m_nextFrame]);
				for (int i = 0; i < wire.Length; i++)
				{
					// IRN: high byte first, only the low 14 bits are data, bit 6 keeps the high byte
					// from being zero. IXVATO: the count high byte first, the other words low byte first.
					if (m_ixvato && i > 0)
					{
						m_output.Add((byte)(wire[i] & 0xFF));
						m_output.Add((byte)(wire[i] >> 8));
					}
					else
					{
						m_output.Add(m_ixvato ? (byte)(wire[i] >> 8) : (byte)(0x40 | ((wire[i] >> 8) & 0x3F)));
						m_output.Add((byte)(wire[i] & 0xFF));
					}
				}
				m_nextFrame++;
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
				if (m_clockWaits && m_output.Count == 0)
				{
					m_clockWaits = false;
					m_streamClock.Restart();
				}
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
				Console.Error.WriteLine("usage: IsenHubRelay.exe <frames file> [address] [serial] [.cal file]");
				return 2;
			}
			s_sensor = new Sensor(ReadFrames(args[0]), args.Length > 2 ? args[2] : "STANDIN");
			if (args.Length > 3)
				s_sensor.LoadCalibration(args[3]);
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
