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
 * While the variable is set, the receiver is plugged when the first device list is made.
 * Plug()/Unplug() attach and remove it and raise DeviceAttached/DeviceRemoved on every open list.
 *
 * State it exposes (for the data side, Receiver.Data.cs): Config (above); CaptureSetup (the last
 * 38-byte D3 payload, rate code in the low bits of byte 2); ExternalTrigger (DA/DB);
 * InternalTriggerOn (D7 on / D8 off); SyncOutPulses (DC count); FifoResets (D5 count, also the
 * stop of a capture); SensorFrame (the last 38-byte D2 frame as the sensors hold it: enable bits
 * bytes 1-2, foot switches bit 0 of byte 3, full scales bytes 4-7/15-18, acquisition type in the
 * high nibble of byte 19); Answers(sensor) whether a sensor is present; State lock: Sync.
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

		private readonly Queue<byte[]> _replies = new Queue<byte[]>();

		public Receiver(ReceiverConfig config)
		{
			Config = config;
			FpgaConfigured = config.FpgaConfigured;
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

		public bool Answers(int sensor) { return Config.Sensors.Contains(sensor); }

		/// <summary>Puts the receiver on the bus and raises DeviceAttached on every open list.</summary>
		public static void Plug(Receiver receiver)
		{
			USBDeviceList[] lists;
			lock (s_lock)
			{
				s_plugged = receiver;
				lists = s_lists.ToArray();
			}
			foreach (USBDeviceList list in lists)
				list.RaiseAttached();
		}

		/// <summary>Takes the receiver off the bus and raises DeviceRemoved on every open list.</summary>
		public static void Unplug()
		{
			USBDeviceList[] lists;
			lock (s_lock)
			{
				s_plugged = null;
				lists = s_lists.ToArray();
			}
			foreach (USBDeviceList list in lists)
				list.RaiseRemoved();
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
			byte[] reply = new byte[frame.Length];
			Array.Copy(frame, reply, frame.Length);
			reply[1] = 0;
			return reply;
		}
	}

	/// <summary>What the user gives the receiver: board identity and sensor set.</summary>
	public class ReceiverConfig
	{
		public byte HwMajor = 1, HwMinor = 0, FwMajor = 2, FwMinor = 0, Mode = 0, Type = 0, RfChannel = 0;
		public bool FpgaConfigured = true;
		public readonly List<int> Sensors = new List<int>();
		public readonly List<int> FootSwitches = new List<int>();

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
					default: throw new FormatException("unknown receiver setting: " + key);
				}
			}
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
			{
				int n = int.Parse(part, CultureInfo.InvariantCulture);
				if (n < 1 || n > max)
					throw new FormatException("number out of range 1.." + max + ": " + n);
				into.Add(n);
			}
		}
	}
}
