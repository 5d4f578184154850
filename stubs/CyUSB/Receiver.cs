/*
 * A plain stand-in of a device: the USB receiver of the wireless acquisition system (vendor 0x04B4,
 * product 0x1002), as the CyUSB stand-in's device list shows it. It is not the vendor firmware;
 * it answers the command protocol that 006 speaks, from the state it holds.
 *
 * Configuration (what the user gives): a text file named by the environment variable
 * SOLBEVEL_RECEIVER (or Receiver.FromFile / Receiver.FromLines), one "key = value" a line, '#'
 * starts a comment:
 *   hardware = 1.2         board hardware version (D0 payload bytes 0/1)
 *   firmware = 2.5         firmware version (D0 bytes 2/3; the sensors' reply byte 27 = major)
 *   mode = 0               board mode code 0, 1 or 2 (D0 byte 4, the discovery probe)
 *   type = 0               board type: 0 = 8 sensors, 1 = 16 sensors, 10 = 4 sensors (D0 byte 5)
 *   fpga = 1               1: FPGA configured at power-up; 0: it waits for the image (DE)
 *   rf = 0                 receiver RF channel 0..7
 *   sensors = 1 2 3        the sensor numbers (1..16) that are switched on and answer
 *   footswitches = 1 2     the foot switches (1..2) that answer
 *   badelectrodes = 3      sensors whose electrode contact fails the impedance check
 * While the variable is set, the receiver is plugged when the first device list is made.
 * Plug()/Unplug() attach and remove it and raise DeviceAttached/DeviceRemoved on every open list.
 *
 * State it exposes (for the data side, Receiver.Data.cs), all read under the lock Sync: Config
 * (above; Config.RfChannel follows the D2 channel change); CaptureSetup (the last 38-byte D3
 * payload, rate code in the low bits of byte 2); ExternalTrigger (DA/DB); InternalTriggerOn (D7
 * on / D8 off); SyncOutPulses (DC count); FifoResets (D5 count, also the stop of a capture);
 * SensorFrame (the last 38-byte D2 frame as the sensors hold it: enable bits bytes 1-2, foot
 * switches bit 0 of byte 3, accelerometer/gyroscope full scales 2 bits a sensor in bytes 4-7 and
 * 15-18, acquisition type in the high nibble of byte 19, memory read-back bit 0x80 of byte 3 with
 * the trial address in bytes 8-10); EnabledSensor(n) (present, switched on in the frame and on
 * the receiver's RF channel); Answers(n) (present and on the receiver's RF channel); Recording,
 * MemoryMode, MemoryTrials (durations in seconds of the trials each sensor holds); LedsOn;
 * Requests (one "name address" entry per sensor request, e.g. "imu 5", "offset 0").
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CyUSB
{
	public partial class Receiver
	{
		public const ushort VendorId = 0x04B4;
		public const ushort ProductId = 0x1002;
		public const string ConfigVariable = "SOLBEVEL_RECEIVER";

		private static readonly object s_lock = new object();
		private static readonly List<USBDeviceList> s_lists = new List<USBDeviceList>();
		private static Receiver s_plugged;
		private static bool s_fromVariableTried;

		/// <summary>Guards the receiver state; held while a command is answered.</summary>
		public readonly object Sync = new object();

		public ReceiverConfig Config { get; private set; }
		internal CyUSBDevice UsbDevice { get; private set; }

		public byte[] CaptureSetup { get; private set; }
		public bool ExternalTrigger { get; private set; }
		public bool InternalTriggerOn { get; private set; }
		public int SyncOutPulses { get; private set; }
		public int FifoResets { get; private set; }
		public byte[] SensorFrame { get; private set; }
		public bool FpgaConfigured { get; private set; }
		public byte[] FpgaImage { get; private set; }
		public int SensorsRfChannel { get; private set; }
		public bool Recording { get; private set; }
		public bool MemoryMode { get; private set; }
		public readonly List<double> MemoryTrials = new List<double>();
		public readonly List<int> LedsOn = new List<int>();
		public readonly List<string> Requests = new List<string>();

		private readonly Queue<byte[]> _replies = new Queue<byte[]>();
		private DateTime _recordingSince;
		// Done bits of the last sensor request, bytes 30/31 of a status answer.
		private int _doneBits;

		public Receiver(ReceiverConfig config)
		{
			Config = config;
			FpgaConfigured = config.FpgaConfigured;
			SensorsRfChannel = config.RfChannel;
			CaptureSetup = new byte[38];
			SensorFrame = new byte[38];
			UsbDevice = new CyUSBDevice(VendorId, ProductId,
				new CyBulkEndPoint(0x01, 512, CommandOut),
				new CyBulkEndPoint(0x81, 512, CommandIn),
				new CyBulkEndPoint(0x82, 512, ReadData));
		}

		public static Receiver FromFile(string path) { return new Receiver(ReceiverConfig.Parse(File.ReadAllLines(path))); }
		public static Receiver FromLines(params string[] lines) { return new Receiver(ReceiverConfig.Parse(lines)); }

		/// <summary>The receiver on the bus, or null.</summary>
		public static Receiver Plugged
		{
			get { lock (s_lock) { return s_plugged; } }
		}

		/// <summary>A sensor (1..16) that is present and on the receiver's RF channel.</summary>
		public bool Answers(int sensor)
		{
			return Config.Sensors.Contains(sensor) && SensorsRfChannel == Config.RfChannel;
		}

		/// <summary>A sensor that answers and is switched on in the sensors' frame.</summary>
		public bool EnabledSensor(int sensor)
		{
			return Answers(sensor) && (SensorFrame[1 + (sensor - 1) / 8] & (1 << ((sensor - 1) % 8))) != 0;
		}

		/// <summary>Puts the receiver on the bus and raises DeviceAttached on every open list.</summary>
		public static void Plug(Receiver receiver)
		{
			foreach (USBDeviceList list in PutOnBus(receiver))
				list.RaiseAttached();
		}

		/// <summary>Takes the receiver off the bus and raises DeviceRemoved on every open list.</summary>
		public static void Unplug()
		{
			foreach (USBDeviceList list in PutOnBus(null))
				list.RaiseRemoved();
		}

		/// <summary>Makes this the receiver on the bus (none for null); gives the open lists.</summary>
		private static USBDeviceList[] PutOnBus(Receiver receiver)
		{
			lock (s_lock)
			{
				s_plugged = receiver;
				return s_lists.ToArray();
			}
		}

		internal static void Register(USBDeviceList list)
		{
			lock (s_lock)
			{
				if (s_plugged == null && !s_fromVariableTried)
				{
					s_fromVariableTried = true;
					string path = Environment.GetEnvironmentVariable(ConfigVariable);
					if (!string.IsNullOrEmpty(path))
						s_plugged = FromFile(path);
				}
				s_lists.Add(list);
			}
		}

		internal static void Unregister(USBDeviceList list)
		{
			lock (s_lock) { s_lists.Remove(list); }
		}

		private bool OnBus { get { return Plugged == this; } }

		/// <summary>Bulk OUT 0x01: one command frame.</summary>
		private bool CommandOut(CyUSBEndPoint endPoint, ref byte[] buf, ref int len)
		{
			if (!OnBus || endPoint.Aborted || len < 1)
				return false;
			byte[] frame = new byte[len];
			Array.Copy(buf, frame, len);
			lock (Sync)
			{
				byte[] reply = Execute(frame);
				if (reply != null)
					_replies.Enqueue(reply);
			}
			return true;
		}

		/// <summary>Bulk IN 0x81: the answer to the last long command.</summary>
		private bool CommandIn(CyUSBEndPoint endPoint, ref byte[] buf, ref int len)
		{
			if (!OnBus || endPoint.Aborted)
				return false;
			lock (Sync)
			{
				if (_replies.Count == 0)
					return false;
				byte[] reply = _replies.Dequeue();
				len = Math.Min(len, reply.Length);
				Array.Copy(reply, buf, len);
				return true;
			}
		}

		/// <summary>Answers one frame; null for the one-byte commands, which have no answer.</summary>
		private byte[] Execute(byte[] frame)
		{
			byte cmd = frame[0];
			if (frame.Length == 1)
			{
				switch (cmd)
				{
					case 0xDA: ExternalTrigger = false; break;
					case 0xDB: ExternalTrigger = true; break;
					case 0xDC: SyncOutPulses++; break;
					case 0xD5: FifoResets++; break;
					case 0xD7: InternalTriggerOn = true; break;
					case 0xD8: InternalTriggerOn = false; break;
				}
				return null;
			}
			if (cmd == 0xDE)
				return LoadFpga(frame);
			if (frame.Length != 40)
				return new byte[] { cmd, 0xFF };

			byte[] payload = new byte[38];
			Array.Copy(frame, 2, payload, 0, 38);
			byte[] answer = new byte[38];
			switch (cmd)
			{
				case 0xD0:
					answer[0] = Config.HwMajor;
					answer[1] = Config.HwMinor;
					answer[2] = Config.FwMajor;
					answer[3] = Config.FwMinor;
					answer[4] = Config.Mode;
					answer[5] = Config.Type;
					break;
				case 0xD1:
					Config.HwMajor = payload[0];
					Config.HwMinor = payload[1];
					Config.FwMajor = payload[2];
					Config.FwMinor = payload[3];
					Config.Mode = payload[4];
					Config.Type = payload[5];
					Array.Copy(payload, answer, 38);
					break;
				case 0xD9:
					Array.Copy(payload, answer, 38);
					break;
				case 0xDF:
					answer[0] = (byte)(FpgaConfigured ? 1 : 0);
					break;
				case 0xD3:
					CaptureSetup = payload;
					Array.Copy(payload, answer, 38);
					break;
				case 0xD2:
					SensorCommand(payload);
					answer = Status();
					break;
				case 0xE0:
					answer = Status();
					break;
				default:
					return new byte[] { cmd, 0xFF };
			}
			byte[] reply = new byte[40];
			reply[0] = cmd;
			Array.Copy(answer, 0, reply, 2, 38);
			return reply;
		}

		/// <summary>DE: [cmd, 0, offset lo/hi, length lo/hi, image]; the FPGA comes up with a whole image.</summary>
		private byte[] LoadFpga(byte[] frame)
		{
			int length = frame.Length < 6 ? -1 : frame[4] | (frame[5] << 8);
			if (length <= 0 || frame.Length != length + 6)
				return new byte[] { 0xDE, 0xFF };
			FpgaImage = new byte[length];
			Array.Copy(frame, 6, FpgaImage, 0, length);
			FpgaConfigured = true;
			return new byte[] { 0xDE, 0, frame[2], frame[3], frame[4], frame[5] };
		}

		/// <summary>
		/// D2: the frame the sensors take. Byte 0 addresses them (0 all, 1..16 one, 17/18 a foot
		/// switch) and carries the LED (0x80), start recording (0x40) and impedance (0x20)
		/// requests; byte 3 offset detection (0x04), stop recording (0x20), clear (0x40) and memory
		/// mode (0x10); byte 14 format (0x01), IMU calibration (0x40) and receiver channel (0x80);
		/// byte 19 sensors' channel (0x08, code 7 - channel in the low bits); byte 20 gyroscope
		/// calibration (0x01) and motion-process save (0x02).
		/// </summary>
		private void SensorCommand(byte[] f)
		{
			SensorFrame = f;
			int address = f[0] & 0x1F;
			bool led = (f[0] & 0x80) != 0;
			bool startRecording = (f[0] & 0x40) != 0;
			bool impedance = (f[0] & 0x20) != 0;
			bool offset = (f[3] & 0x04) != 0;
			bool stopRecording = (f[3] & 0x20) != 0;
			bool clear = (f[3] & 0x40) != 0;
			bool format = (f[14] & 0x01) != 0;
			bool imuCalibration = (f[14] & 0x40) != 0;
			bool receiverChannel = (f[14] & 0x80) != 0;
			bool sensorsChannel = (f[19] & 0x08) != 0;
			bool gyroCalibration = (f[20] & 0x01) != 0;
			bool mpSave = (f[20] & 0x02) != 0;

			if (clear || format)
				_fileTrialsCleared = true;
			string[] names = { "led", "record", "impedance", "offset", "stop", "clear", "format", "imu", "rf", "sensorsrf", "gyro", "mpsave" };
			bool[] asked = { led, startRecording, impedance, offset, stopRecording, clear, format, imuCalibration, receiverChannel, sensorsChannel, gyroCalibration, mpSave };
			for (int i = 0; i < names.Length; i++)
				if (asked[i])
					Requests.Add(names[i] + " " + address);

			if (receiverChannel)
				Config.RfChannel = (byte)(7 - (f[19] & 0x07));
			if (sensorsChannel)
				SensorsRfChannel = 7 - (f[19] & 0x07);
			MemoryMode = (f[3] & 0x10) != 0;

			LedsOn.Clear();
			if (led)
			{
				for (int n = 1; n <= 16; n++)
					if ((address == 0 || address == n) && Answers(n))
						LedsOn.Add(n);
				for (int n = 1; n <= 2; n++)
					if ((address == 0 || address == 16 + n) && Config.FootSwitches.Contains(n))
						LedsOn.Add(16 + n);
			}

			bool allAnswer = true;
			for (int n = 1; n <= 16; n++)
				if ((f[1 + (n - 1) / 8] & (1 << ((n - 1) % 8))) != 0 && !Answers(n))
					allAnswer = false;
			if (startRecording && allAnswer && !Recording)
			{
				Recording = true;
				_recordingSince = DateTime.UtcNow;
			}
			if (stopRecording && allAnswer && Recording)
			{
				Recording = false;
				MemoryTrials.Add(Math.Round((DateTime.UtcNow - _recordingSince).TotalSeconds, 1));
			}
			if ((clear || format) && allAnswer)
				MemoryTrials.Clear();

			_doneBits = 0;
			if (offset || impedance || clear || format || imuCalibration || gyroCalibration || mpSave || sensorsChannel)
			{
				for (int n = 1; n <= 16; n++)
				{
					if ((address == 0 || address == n || sensorsChannel) && Answers(n))
					{
						if (impedance && Config.BadElectrodes.Contains(n))
							continue;
						_doneBits |= 1 << (n - 1);
					}
				}
			}
		}

		/// <summary>
		/// The sensors' frame with the status bytes: 26 the mode code the micro reports (0 master,
		/// 1 master-slave, 2 slave), 27 the firmware major, 28 the receiver channel code, 29
		/// recording (0x01) / not recording (0x02) / memory mode (0x04), 30/31 the done bits.
		/// </summary>
		private byte[] Status()
		{
			byte[] s = new byte[38];
			Array.Copy(SensorFrame, s, 38);
			s[26] = (byte)(Config.Mode == 1 ? 2 : Config.Mode == 2 ? 1 : Config.Mode);
			s[27] = Config.FwMajor;
			s[28] = (byte)(7 - Config.RfChannel);
			s[29] = (byte)((Recording ? 0x01 : 0x02) | (MemoryMode ? 0x04 : 0));
			s[30] = (byte)(_doneBits & 0xFF);
			s[31] = (byte)(_doneBits >> 8);
			return s;
		}
	}

	/// <summary>What the user gives the receiver: board identity and sensor set.</summary>
	public class ReceiverConfig
	{
		public byte HwMajor = 1, HwMinor = 0, FwMajor = 2, FwMinor = 0, Mode = 0, Type = 0, RfChannel = 0;
		public bool FpgaConfigured = true;
		public readonly List<int> Sensors = new List<int>();
		public readonly List<int> FootSwitches = new List<int>();
		public readonly List<int> BadElectrodes = new List<int>();

		public static ReceiverConfig Parse(IEnumerable<string> lines)
		{
			ReceiverConfig c = new ReceiverConfig();
			foreach (string raw in lines)
			{
				string line = raw;
				int hash = line.IndexOf('#');
				if (hash >= 0)
					line = line.Substring(0, hash);
				int eq = line.IndexOf('=');
				if (eq < 0)
					continue;
				string key = line.Substring(0, eq).Trim().ToLowerInvariant();
				string value = line.Substring(eq + 1).Trim();
				switch (key)
				{
					case "hardware": Version(value, out c.HwMajor, out c.HwMinor); break;
					case "firmware": Version(value, out c.FwMajor, out c.FwMinor); break;
					case "mode": c.Mode = byte.Parse(value, CultureInfo.InvariantCulture); break;
					case "type": c.Type = byte.Parse(value, CultureInfo.InvariantCulture); break;
					case "fpga": c.FpgaConfigured = value != "0"; break;
					case "rf": c.RfChannel = byte.Parse(value, CultureInfo.InvariantCulture); break;
					case "sensors": Numbers(value, c.Sensors, 16); break;
					case "footswitches": Numbers(value, c.FootSwitches, 2); break;
					case "badelectrodes": Numbers(value, c.BadElectrodes, 16); break;
					default: throw new FormatException("unknown receiver setting: " + key);
				}
			}
			if (c.Mode > 2 || c.RfChannel > 7)
				throw new FormatException("mode is 0..2 and rf 0..7");
			return c;
		}

		private static void Version(string value, out byte major, out byte minor)
		{
			string[] parts = value.Split('.');
			major = byte.Parse(parts[0], CultureInfo.InvariantCulture);
			minor = parts.Length > 1 ? byte.Parse(parts[1], CultureInfo.InvariantCulture) : (byte)0;
		}

		private static void Numbers(string value, List<int> into, int max)
		{
			into.Clear();
			foreach (string part in value.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				into.Add(ReceiverData.Number(part, 1, max));
		}
	}
}
