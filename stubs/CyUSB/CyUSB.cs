/*
 * Stand-in for the vendor USB library (CyUSB.dll), which is not served: only the members that
 * 006/007 call, written from their callers. The device list holds the stand-in receiver of
 * Receiver.cs while it is plugged; endpoint transfers are handed to that receiver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace CyUSB
{
	public static class CyConst
	{
		public const byte DEVICES_CYUSB = 0x01;
	}

	/// <summary>The USB devices present; raises DeviceAttached/DeviceRemoved when the receiver is plugged or unplugged.</summary>
	public class USBDeviceList : IEnumerable, IDisposable
	{
		private readonly byte _deviceMask;
		private bool _disposed;

		public event EventHandler DeviceAttached;
		public event EventHandler DeviceRemoved;

		public USBDeviceList(byte deviceMask)
		{
			_deviceMask = deviceMask;
			Receiver.Register(this);
		}

		private List<CyUSBDevice> Devices()
		{
			List<CyUSBDevice> devices = new List<CyUSBDevice>();
			Receiver receiver = Receiver.Plugged;
			if (!_disposed && receiver != null && (_deviceMask & CyConst.DEVICES_CYUSB) != 0)
				devices.Add(receiver.UsbDevice);
			return devices;
		}

		public int Count { get { return Devices().Count; } }

		public IEnumerator GetEnumerator() { return Devices().GetEnumerator(); }

		internal void RaiseAttached() { EventHandler h = DeviceAttached; if (h != null && !_disposed) h(this, EventArgs.Empty); }
		internal void RaiseRemoved() { EventHandler h = DeviceRemoved; if (h != null && !_disposed) h(this, EventArgs.Empty); }

		public void Dispose()
		{
			_disposed = true;
			Receiver.Unregister(this);
		}
	}

	public abstract class USBDevice
	{
		public ushort VendorID { get; protected set; }
		public ushort ProductID { get; protected set; }
	}

	public class CyUSBDevice : USBDevice
	{
		private readonly CyUSBEndPoint[] _endPoints;

		internal CyUSBDevice(ushort vendorId, ushort productId, params CyUSBEndPoint[] endPoints)
		{
			VendorID = vendorId;
			ProductID = productId;
			_endPoints = endPoints;
		}

		public byte AltIntfc { get; set; }

		public CyUSBEndPoint EndPointOf(byte addr)
		{
			foreach (CyUSBEndPoint ep in _endPoints)
				if (ep.Address == addr)
					return ep;
			return null;
		}
	}

	/// <summary>An endpoint; XferData hands the transfer to the device behind it.</summary>
	public abstract class CyUSBEndPoint
	{
		internal delegate bool Transfer(CyUSBEndPoint endPoint, ref byte[] buf, ref int len);
		private readonly Transfer _transfer;

		internal CyUSBEndPoint(byte address, byte attributes, int maxPktSize, Transfer transfer)
		{
			Address = address;
			Attributes = attributes;
			MaxPktSize = maxPktSize;
			XferSize = maxPktSize;
			TimeOut = 10000;
			_transfer = transfer;
		}

		public byte Address { get; private set; }
		public byte Attributes { get; private set; }
		public int MaxPktSize { get; private set; }
		public int XferSize { get; set; }
		public uint TimeOut { get; set; }

		/// <summary>Set by Abort, cleared by Reset: a transfer waiting on the device gives up.</summary>
		internal volatile bool Aborted;

		public bool Abort() { Aborted = true; return true; }
		public bool Reset() { Aborted = false; return true; }

		public bool XferData(ref byte[] buf, ref int len)
		{
			if (buf == null || len < 0 || len > buf.Length)
				return false;
			return _transfer(this, ref buf, ref len);
		}
	}

	public class CyBulkEndPoint : CyUSBEndPoint
	{
		internal CyBulkEndPoint(byte address, int maxPktSize, Transfer transfer)
			: base(address, 2, maxPktSize, transfer)
		{
		}
	}

	public static class Util
	{
		/// <summary>Largest image ParseHexData fills.</summary>
		public static int MaxFwSize = 0x2000;

		/// <summary>
		/// Parses Intel HEX text lines into fwBuf: data records (type 00) are placed at their
		/// address less the lowest address seen, which is returned in fwOffset; fwLen is the span
		/// from there to the end of the highest record. False on a malformed line, a bad checksum,
		/// an image larger than fwBuf, or no end record.
		/// </summary>
		public static bool ParseHexData(ArrayList rawHexData, byte[] fwBuf, ref ushort fwLen, ref ushort fwOffset)
		{
			List<KeyValuePair<int, byte[]>> records = new List<KeyValuePair<int, byte[]>>();
			int baseAddress = 0;
			bool end = false;
			foreach (object item in rawHexData)
			{
				string line = (item as string ?? "").Trim();
				if (line.Length == 0)
					continue;
				if (line[0] != ':' || line.Length < 11 || (line.Length - 1) % 2 != 0)
					return false;
				byte[] rec = new byte[(line.Length - 1) / 2];
				for (int i = 0; i < rec.Length; i++)
				{
					if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rec[i]))
						return false;
				}
				int count = rec[0];
				if (rec.Length != count + 5)
					return false;
				byte sum = 0;
				foreach (byte b in rec)
					sum += b;
				if (sum != 0)
					return false;
				int address = (rec[1] << 8) | rec[2];
				switch (rec[3])
				{
					case 0x00:
						byte[] data = new byte[count];
						Array.Copy(rec, 4, data, 0, count);
						records.Add(new KeyValuePair<int, byte[]>(baseAddress + address, data));
						break;
					case 0x01:
						end = true;
						break;
					case 0x02:
						baseAddress = ((rec[4] << 8) | rec[5]) << 4;
						break;
					case 0x04:
						baseAddress = ((rec[4] << 8) | rec[5]) << 16;
						break;
				}
				if (end)
					break;
			}
			if (!end || records.Count == 0)
				return false;
			int low = int.MaxValue, high = 0;
			foreach (KeyValuePair<int, byte[]> r in records)
			{
				low = Math.Min(low, r.Key);
				high = Math.Max(high, r.Key + r.Value.Length);
			}
			if (high - low > fwBuf.Length || high - low > MaxFwSize || low > ushort.MaxValue)
				return false;
			foreach (KeyValuePair<int, byte[]> r in records)
				Array.Copy(r.Value, 0, fwBuf, r.Key - low, r.Value.Length);
			fwLen = (ushort)(high - low);
			fwOffset = (ushort)low;
			return true;
		}
	}
}
