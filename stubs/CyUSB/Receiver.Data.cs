/*
 * Part of the stand-in receiver (Receiver.cs): what it sends on the bulk IN data endpoint 0x82, in
 * the packet layout written at the top of 006 DataTransfer.Stream.cs (89 words a scan, 2000 scans a
 * second).
 *
 * What the sensors send comes from a data file that the user gives, named by the environment
 * variable SOLBEVEL_RECEIVER_DATA (or Receiver.LoadData). '#' starts a comment. Lines:
 *   columns = trigger 1:emg 2:emg 3:imu A
 *                the fields of a scan line: the external trigger line (0 or 1), a sensor by number
 *                and kind (emg or imu), a foot switch (A or B)
 *   <fields>     one scan, values as the sensors send them (counts):
 *                emg: the EMG count (32768 = 0 uV), optionally ",ax,ay,az" accelerometer counts;
 *                imu: ax,ay,az,gx,gy,gz,mx,my,mz,qw,qx,qy,qz (quaternion 16384 = 1.0), or "." for
 *                the values of the scan before; "-" for either: no sample came over the radio;
 *                foot switch: ta,t1,t5,tt, the four transducer counts 0-255
 *   gap N        the next N packets are lost on USB (the packet counter jumps by N)
 *   trial        the scan lines after it are the next trial in the sensors' memory; the first
 *                value of each sensor is its memory word, and an IMU's values go in its frames as
 *                live (trials recorded while the receiver runs follow them, made of the live
 *                scans; a clear or format drops both)
 *   header B V   byte B of sensor 1's memory header is sent as V (a corrupted header)
 * Live scans are sent while the endpoint is read, 2000 a second; after the file's last one the
 * packets go on with no sensor sending, and a FIFO reset (D5) starts the scans again from the
 * first. Sensors send while present, switched on and on the receiver's channel (EnabledSensor).
 * An IMU sensor sends its values in 14-packet frames as the acquisition type of the last sensor
 * frame (D2 byte 19) asks, from the scan at each frame start. While the last sensor frame asks for memory read-back (D2 byte 3 bit 0x80), the memory is
 * sent instead, as fast as it is read: a 224-byte header per sensor after its 0xFFFF marker (after
 * FE01 EE11 DE21 CE31 0xFFFF when sensor 1 is inertial), then the trials from the one whose page,
 * sector and segment the frame names (bytes 8-10), each ended by 0xFFFF (inertial: FE01 EE11 DE21
 * CE31 0xFFFF and the 5936 scans the sensors leave before the next trial); memory packets carry
 * bit 0x4000 in word 2 and, like live ones, the IMU frames of the trials' scans, a frame starting
 * with each trial.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace CyUSB
{
	public partial class Receiver
	{
		public const string DataVariable = "SOLBEVEL_RECEIVER_DATA";

		private const int PacketWords = 89;
		private const int SensorsNumber = 16;
		private const int ImuFrameWords = 14;

		private ReceiverData _data;
		private bool _dataTried;
		private readonly List<byte> _pending = new List<byte>();
		private int _fifoResetsSeen = -1;
		private int _livePosition;
		private bool _triggerLine;
		private ushort _packetCounter;
		private int _packetInFrame;
		private int _frameIndex;
		private readonly short[][] _imuWords = new short[SensorsNumber][];
		private int? _memoryRequest;
		private List<ushort[]> _memory;
		private int _memoryPosition;
		// A clear or format has been asked for since the memory was last built.
		private bool _fileTrialsCleared;

		/// <summary>Takes what the sensors send from these lines (the data file's format).</summary>
		public void LoadData(params string[] lines)
		{
			lock (Sync)
			{
				_data = ReceiverData.Parse(lines);
				_dataTried = true;
			}
		}

		/// <summary>
		/// One read of the data endpoint: fills buf with len bytes of packets, live ones as fast as
		/// the receiver makes them (2000 a second), and sets len to the count sent. False when there
		/// is nothing to send.
		/// </summary>
		internal bool ReadData(CyUSBEndPoint endPoint, ref byte[] buf, ref int len)
		{
			DateTime start = DateTime.Now;
			int made = 0;
			int count = -1;
			while (count < 0)
			{
				if (!OnBus || endPoint.Aborted)
					return false;
				lock (Sync)
				{
					bool memory = Prepare();
					int due = (int)((DateTime.Now - start).TotalMilliseconds * 2) + 1;
					while (_pending.Count < len && (memory || made < due))
					{
						ushort[] packet = memory ? NextMemoryPacket() : NextLivePacket();
						if (packet == null)
							break;
						made++;
						foreach (ushort word in packet)
						{
							_pending.Add((byte)word);
							_pending.Add((byte)(word >> 8));
						}
					}
					if (_pending.Count >= len || memory || _data == null)
					{
						count = Math.Min(len, _pending.Count);
						_pending.CopyTo(0, buf, 0, count);
						_pending.RemoveRange(0, count);
					}
				}
				if (count < 0)
					Thread.Sleep(2);
			}
			if (count == 0)
				Thread.Sleep(20);
			len = count;
			return count > 0;
		}

		/// <summary>
		/// Loads the data file on first use, starts the live scans again after a FIFO reset and the
		/// memory when a read-back is asked for; true while it is.
		/// </summary>
		private bool Prepare()
		{
			if (!_dataTried)
			{
				_dataTried = true;
				string path = Environment.GetEnvironmentVariable(DataVariable);
				if (!string.IsNullOrEmpty(path))
					_data = ReceiverData.Parse(File.ReadAllLines(path));
			}
			bool memory = (SensorFrame[3] & 0x80) != 0;
			if (FifoResets != _fifoResetsSeen)
			{
				_fifoResetsSeen = FifoResets;
				_livePosition = 0;
				_triggerLine = false;
				_packetInFrame = 0;
				_frameIndex = 0;
				_pending.Clear();
			}
			int? request = memory ? SensorFrame[8] | SensorFrame[9] << 8 | SensorFrame[10] << 16 : (int?)null;
			if (request != _memoryRequest)
			{
				// The packet partly sent is finished; the rest of what was made waits no more.
				_memoryRequest = request;
				int partial = _pending.Count % (2 * PacketWords);
				_pending.RemoveRange(partial, _pending.Count - partial);
				_memory = memory && _data != null ? BuildMemory(request.Value) : null;
				_memoryPosition = 0;
			}
			return memory;
		}

		private ushort[] NextLivePacket()
		{
			if (_data == null)
				return null;
			while (_livePosition < _data.Live.Count && _data.Live[_livePosition].Gap > 0)
				_packetCounter += (ushort)_data.Live[_livePosition++].Gap;
			// After the last scan the receiver goes on with packets in which no sensor sends.
			ReceiverData.Scan scan = _livePosition < _data.Live.Count ? _data.Live[_livePosition++] : null;
			int acqType = AcquisitionType;

			if (scan != null)
				_triggerLine = scan.Trigger;
			ushort[] p = new ushort[PacketWords];
			p[0] = (ushort)((InternalTriggerOn ? 0 : 0x20) | (_triggerLine ? 0x80 : 0));
			p[1] = _packetCounter++;
			p[2] = (ushort)(_packetInFrame == 0 ? 0x8000 : 0);
			for (int i = 0; i < SensorsNumber; i++)
			{
				p[3 + i] = 32768;
				if (scan == null || _data.Kind[i] == 0 || !EnabledSensor(i + 1))
					continue;
				if (_data.Kind[i] == 1 && !scan.Lost[i])
					p[3 + i] = (ushort)scan.Values[i][0];
				p[19 + i] = ImuWord(_imuWords, i, scan.Values[i], acqType, _packetInFrame, _frameIndex);
				p[35 + i] = (ushort)(scan.Lost[i] ? 0x0101 : 0x0001);
			}
			for (int f = 0; f < 2; f++)
			{
				int[] t = scan != null ? scan.FootSw[f] : null;
				bool answers = t != null && Config.FootSwitches.Contains(f + 1);
				p[51 + 2 * f] = answers ? (ushort)(t[0] | t[1] << 8) : (ushort)0xFFFF;
				p[52 + 2 * f] = answers ? (ushort)(t[2] | t[3] << 8) : (ushort)0xFFFF;
				p[55 + f] = (ushort)(answers ? 1 : 0);
			}
			if (++_packetInFrame == ImuFrameWords)
			{
				_packetInFrame = 0;
				_frameIndex++;
			}
			return p;
		}

		/// <summary>The acquisition type the last sensor frame asks for (0 RawData .. 5 Mixed6xData_142Hz).</summary>
		private int AcquisitionType
		{
			get { return (SensorFrame[19] >> 4) - 3; }
		}

		/// <summary>
		/// Word n of sensor i's IMU frame in frames (frame frameIndex of the scans), the frame built
		/// from the scan at its start (Fused6xData_284Hz: and at its middle).
		/// </summary>
		private ushort ImuWord(short[][] frames, int i, int[] values, int acqType, int n, int frameIndex)
		{
			if (n == 0 || (n == 7 && acqType == 2))
				BuildImuFrame(frames[i] = frames[i] ?? new short[ImuFrameWords], _data.Kind[i], values, acqType, n, frameIndex);
			return frames[i] != null ? (ushort)frames[i][n] : (ushort)0;
		}

		/// <summary>Fills w, a sensor's IMU frame, by acquisition type (0 RawData .. 5 Mixed6xData_142Hz).</summary>
		private static void BuildImuFrame(short[] w, int kind, int[] v, int acqType, int packetInFrame, int frameIndex)
		{
			if (packetInFrame == 0)
				Array.Clear(w, 0, w.Length);
			if (v == null)
				return;
			if (kind == 1)
			{
				if (v.Length >= 4)
					Copy(v, 1, w, 0, 3);
				return;
			}
			bool everyOther = frameIndex % 2 == 0;
			switch (acqType)
			{
				case 0: Copy(v, 0, w, 0, 9); break;
				case 1: case 4: Copy(v, 9, w, 0, 4); break;
				case 2: Copy(v, 9, w, packetInFrame == 0 ? 0 : 7, 4); break;
				case 3: if (everyOther) Copy(v, 9, w, 0, 4); break;
				case 5:
					Copy(v, 9, w, 0, 4);
					Copy(v, 0, w, 4, 6);
					if (everyOther)
					{
						Copy(v, 6, w, 10, 3);
						w[13] = 1;
					}
					break;
			}
		}

		private static void Copy(int[] from, int fromIndex, short[] to, int toIndex, int count)
		{
			for (int k = 0; k < count; k++)
				to[toIndex + k] = (short)from[fromIndex + k];
		}

		private ushort[] NextMemoryPacket()
		{
			if (_memory == null || _memoryPosition >= _memory.Count)
				return null;
			ushort[] words = _memory[_memoryPosition++];
			ushort[] p = new ushort[PacketWords];
			p[1] = _packetCounter++;
			p[2] = (ushort)(0x4000 | words[2 * SensorsNumber]);
			for (int i = 0; i < SensorsNumber; i++)
			{
				p[3 + i] = words[i];
				p[19 + i] = words[SensorsNumber + i];
				p[35 + i] = (ushort)(_data.Kind[i] != 0 && Answers(i + 1) ? 1 : 0);
			}
			p[51] = p[52] = p[53] = p[54] = 0xFFFF;
			return p;
		}

		/// <summary>
		/// The memory as the sensors send it when read from the given address (page | sector << 8
		/// | segment << 16): one word a sensor a scan, then the sensors' IMU frame words of the scan
		/// and its IMU sync bit (a frame starts with each trial). Each trial takes the pages that
		/// the code's own size formula turns back into its length.
		/// </summary>
		private List<ushort[]> BuildMemory(int address)
		{
			// The trials of the data file (until a clear or format), then those recorded since
			// (StartSensorMemoryRecording), each holding the live scans its duration covers.
			if (_fileTrialsCleared)
			{
				_data.Trials.Clear();
				_fileTrialsCleared = false;
			}
			List<List<ReceiverData.Scan>> trials = new List<List<ReceiverData.Scan>>(_data.Trials);
			List<ReceiverData.Scan> live = _data.Live.FindAll(scan => scan.Gap == 0);
			foreach (double seconds in MemoryTrials)
			{
				List<ReceiverData.Scan> recorded = new List<ReceiverData.Scan>();
				for (int k = 0; live.Count > 0 && k < seconds * 2000; k++)
					recorded.Add(live[k % live.Count]);
				trials.Add(recorded);
			}
			bool inertial = _data.Kind[0] == 2;
			int acqType = AcquisitionType;
			int[] start = new int[trials.Count + 1];
			start[0] = 16;
			for (int t = 0; t < trials.Count; t++)
			{
				double bytes = (trials[t].Count / 2000.0 + 0.0075) * 4571.428 + 491.42851;
				start[t + 1] = start[t] + 51 + (int)Math.Ceiling(bytes / 256);
			}
			int first = Array.IndexOf(start, address);
			if (first < 0)
				first = trials.Count;

			byte[] header = new byte[224];
			header[0] = header[1] = 0xFF;
			header[2] = header[4] = header[6] = header[8] = 0xF0;
			header[3] = (byte)start[trials.Count];
			header[5] = (byte)(start[trials.Count] >> 8);
			header[7] = (byte)(start[trials.Count] >> 16);
			header[9] = (byte)trials.Count;
			header[10] = header[11] = 0xAA;
			header[12] = Config.FwMinor;
			header[13] = Config.FwMajor;
			header[15] = Config.HwMajor;
			for (int t = 0, at = inertial ? 20 : 28; t <= trials.Count && at + 5 < header.Length; t++, at += 6)
			{
				header[at] = header[at + 2] = header[at + 4] = 0xF0;
				header[at + 1] = (byte)start[t];
				header[at + 3] = (byte)(start[t] >> 8);
				header[at + 5] = (byte)(start[t] >> 16);
			}

			List<ushort[]> m = new List<ushort[]>();
			Fill(m, 0x1111, 16);
			if (inertial)
				Separator(m, false);
			byte[] header1 = (byte[])header.Clone();
			foreach (KeyValuePair<int, byte> b in _data.HeaderBytes)
				header1[b.Key] = b.Value;
			// An inertial sensor beside an EMG sensor 1 keeps its header fields 8 bytes further on.
			byte[] shifted = new byte[224];
			shifted[0] = shifted[1] = 0xFF;
			Array.Copy(header, 2, shifted, 10, 18);
			for (int k = 0; k < 112; k++)
			{
				ushort[] words = new ushort[2 * SensorsNumber + 1];
				for (int i = 0; i < SensorsNumber; i++)
				{
					byte[] h = i == 0 ? header1 : (_data.Kind[i] == 2 && !inertial) ? shifted : header;
					words[i] = _data.Kind[i] != 0 ? (ushort)(h[2 * k] | h[2 * k + 1] << 8) : (ushort)0;
				}
				m.Add(words);
			}
			Fill(m, 0x2222, 113);
			for (int t = first; t < trials.Count; t++)
			{
				short[][] frames = new short[SensorsNumber][];
				for (int k = 0; k < trials[t].Count; k++)
				{
					ReceiverData.Scan scan = trials[t][k];
					ushort[] words = new ushort[2 * SensorsNumber + 1];
					words[2 * SensorsNumber] = (ushort)(k % ImuFrameWords == 0 ? 0x8000 : 0);
					for (int i = 0; i < SensorsNumber; i++)
					{
						words[i] = scan.Values[i] != null ? (ushort)scan.Values[i][0] : (ushort)0;
						words[SensorsNumber + i] = _data.Kind[i] != 0 ? ImuWord(frames, i, scan.Values[i], acqType, k % ImuFrameWords, k / ImuFrameWords) : (ushort)0;
					}
					m.Add(words);
				}
				if (inertial)
				{
					Separator(m, true);
					Fill(m, 0x2222, t + 1 < trials.Count ? 5936 : 100);
				}
				else
				{
					Fill(m, 0xFFFF, t + 1 < trials.Count ? 1 : 100);
				}
			}
			return m;
		}

		private static void Fill(List<ushort[]> m, ushort word, int scans)
		{
			for (int k = 0; k < scans; k++)
			{
				ushort[] words = new ushort[2 * SensorsNumber + 1];
				for (int i = 0; i < SensorsNumber; i++)
					words[i] = word;
				m.Add(words);
			}
		}

		private static void Separator(List<ushort[]> m, bool withMarker)
		{
			Fill(m, 0xFE01, 1);
			Fill(m, 0xEE11, 1);
			Fill(m, 0xDE21, 1);
			Fill(m, 0xCE31, 1);
			if (withMarker)
				Fill(m, 0xFFFF, 1);
		}
	}

	/// <summary>What the sensors send: the data file (see Receiver.Data.cs), parsed.</summary>
	public class ReceiverData
	{
		internal class Scan
		{
			internal bool Trigger;
			internal int Gap;
			internal readonly int[][] Values = new int[16][];
			internal readonly bool[] Lost = new bool[16];
			internal readonly int[][] FootSw = new int[2][];
		}

		/// <summary>Per sensor: 0 none, 1 emg, 2 imu.</summary>
		internal readonly int[] Kind = new int[16];
		internal readonly List<Scan> Live = new List<Scan>();
		internal readonly List<List<Scan>> Trials = new List<List<Scan>>();
		internal readonly Dictionary<int, byte> HeaderBytes = new Dictionary<int, byte>();

		public static ReceiverData Parse(IEnumerable<string> lines)
		{
			ReceiverData d = new ReceiverData();
			List<Scan> into = d.Live;
			List<string> columns = null;
			int[][] previous = new int[16][];
			foreach (string raw in lines)
			{
				string line = raw;
				int hash = line.IndexOf('#');
				if (hash >= 0)
					line = line.Substring(0, hash);
				string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 0)
					continue;
				switch (tokens[0])
				{
					case "columns":
						columns = new List<string>(tokens);
						columns.RemoveAll(t => t == "columns" || t == "=");
						foreach (string column in columns)
						{
							string[] parts = column.Split(':');
							if (parts.Length == 2)
								d.Kind[Number(parts[0], 1, 16) - 1] = parts[1] == "emg" ? 1 : parts[1] == "imu" ? 2 : Fail(column);
							else if (column != "trigger" && column != "A" && column != "B")
								Fail(column);
						}
						break;
					case "gap":
						into.Add(new Scan { Gap = Number(tokens[1], 1, 65535) });
						break;
					case "trial":
						into = new List<Scan>();
						d.Trials.Add(into);
						break;
					case "header":
						d.HeaderBytes[Number(tokens[1], 0, 223)] = (byte)Number(tokens[2], 0, 255);
						break;
					default:
						if (columns == null || tokens.Length != columns.Count)
							throw new FormatException("scan line does not match the columns: " + raw);
						Scan scan = new Scan();
						for (int c = 0; c < columns.Count; c++)
						{
							string column = columns[c], token = tokens[c];
							if (column == "trigger")
								scan.Trigger = token != "0";
							else if (column == "A" || column == "B")
								scan.FootSw[column == "A" ? 0 : 1] = Numbers(token);
							else
							{
								int i = Number(column.Split(':')[0], 1, 16) - 1;
								scan.Lost[i] = token == "-";
								scan.Values[i] = token == "-" || token == "." ? previous[i] : Numbers(token);
								// An IMU sends 13 values, an EMG sensor 1 or 4 (with its accelerometer).
								if (token != "-" && token != "." && (d.Kind[i] == 2 ? scan.Values[i].Length != 13 : scan.Values[i].Length != 1 && scan.Values[i].Length != 4))
									throw new FormatException("wrong number of values for sensor " + (i + 1) + ": " + token);
								previous[i] = scan.Values[i];
							}
						}
						into.Add(scan);
						break;
				}
			}
			return d;
		}

		private static int Fail(string what)
		{
			throw new FormatException("unknown data column: " + what);
		}

		internal static int Number(string token, int min, int max)
		{
			int n = int.Parse(token, CultureInfo.InvariantCulture);
			if (n < min || n > max)
				throw new FormatException("number out of range " + min + ".." + max + ": " + n);
			return n;
		}

		private static int[] Numbers(string token)
		{
			string[] parts = token.Split(',');
			int[] values = new int[parts.Length];
			for (int k = 0; k < parts.Length; k++)
				values[k] = int.Parse(parts[k], CultureInfo.InvariantCulture);
			return values;
		}
	}
}
