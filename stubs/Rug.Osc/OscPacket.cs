// Stands in for the OSC library's packet base (Rug.Osc.OscPacket), which is not served: OSC 1.0
// packets read from and written to bytes (big-endian, 4-byte aligned), formatted to text such as
// "#bundle, { Time: 1 }, { /a, 1 }", and parsed from the text of a message with blob arguments,
// "/auxserial, { Blob: 0x2450 }", the one form the code parses.
// Argument types: i int, h long, f float, d double, s string, b blob (byte[]), t time tag,
// T/F bool, c char, N null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Rug.Osc
{
	public abstract class OscPacket
	{
		/// <summary>
		/// Where a received packet came from; null for packets made here.
		/// </summary>
		public IPEndPoint Origin { get; set; }

		public abstract byte[] ToByteArray();

		internal abstract void Write(OscWriter writer);

		internal abstract string ToText();

		public override string ToString()
		{
			return ToText();
		}

		public static OscPacket Read(byte[] data, int count, IPEndPoint origin = null)
		{
			OscReader reader = new OscReader(data, 0, count);
			OscPacket packet = reader.ReadPacket(count, origin);
			return packet;
		}

		public static OscPacket Parse(string text)
		{
			List<string> parts = SplitTopLevel(text.Trim());
			if (parts.Count == 0 || parts[0].Length == 0)
				throw new FormatException("Empty OSC packet text.");
			if (!parts[0].StartsWith("/"))
				throw new FormatException("An OSC address starts with '/': " + parts[0]);
			object[] args = new object[parts.Count - 1];
			for (int i = 1; i < parts.Count; i++)
				args[i - 1] = ParseArgument(parts[i]);
			return new OscMessage(parts[0], args);
		}

		static List<string> SplitTopLevel(string text)
		{
			List<string> parts = new List<string>();
			StringBuilder current = new StringBuilder();
			int depth = 0;
			foreach (char c in text)
			{
				if (c == '{')
					depth++;
				else if (c == '}')
					depth--;
				else if (c == ',' && depth == 0)
				{
					parts.Add(current.ToString().Trim());
					current.Clear();
					continue;
				}
				current.Append(c);
			}
			if (depth != 0)
				throw new FormatException("Unbalanced braces in: " + text);
			string last = current.ToString().Trim();
			if (last.Length > 0 || parts.Count > 0)
				parts.Add(last);
			return parts;
		}

		static object ParseArgument(string token)
		{
			if (!token.StartsWith("{") || !token.EndsWith("}"))
				throw new FormatException("Bad OSC argument: " + token);
			string inner = token.Substring(1, token.Length - 2).Trim();
			int colon = inner.IndexOf(':');
			if (colon < 0 || inner.Substring(0, colon).Trim().ToLowerInvariant() != "blob")
				throw new FormatException("Bad argument: " + token);
			return ParseHex(inner.Substring(colon + 1).Trim());
		}

		static byte[] ParseHex(string value)
		{
			if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				value = value.Substring(2);
			if (value.Length % 2 != 0)
				throw new FormatException("Odd number of hex digits in blob.");
			byte[] bytes = new byte[value.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(value.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return bytes;
		}

		static string Escape(string s, char quote)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				if (c == '\\' || c == quote) sb.Append('\\').Append(c);
				else if (c == '\n') sb.Append("\\n");
				else if (c == '\r') sb.Append("\\r");
				else if (c == '\t') sb.Append("\\t");
				else if (c == '\0') sb.Append("\\0");
				else sb.Append(c);
			}
			return sb.ToString();
		}

		internal static string FormatArgument(object arg)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (arg == null) return "null";
			if (arg is int) return ((int)arg).ToString(inv);
			if (arg is long) return ((long)arg).ToString(inv) + "L";
			if (arg is float) return ((float)arg).ToString("R", inv) + "f";
			if (arg is double) return ((double)arg).ToString("R", inv) + "d";
			if (arg is string) return "\"" + Escape((string)arg, '"') + "\"";
			if (arg is bool) return (bool)arg ? "true" : "false";
			if (arg is char) return "'" + Escape(arg.ToString(), '\'') + "'";
			if (arg is byte[]) return "{ Blob: 0x" + BitConverter.ToString((byte[])arg).Replace("-", "") + " }";
			if (arg is OscTimeTag) return "{ Time: " + ((OscTimeTag)arg).Value.ToString(inv) + " }";
			throw new ArgumentException("Not an OSC argument type: " + arg.GetType());
		}
	}

	/// <summary>
	/// Big-endian, 4-byte aligned OSC output.
	/// </summary>
	internal class OscWriter
	{
		readonly MemoryStream m_stream = new MemoryStream();

		public byte[] ToArray()
		{
			return m_stream.ToArray();
		}

		public void WriteInt(int value)
		{
			WriteULong((ulong)(uint)value, 4);
		}

		public void WriteULong(ulong value, int size = 8)
		{
			for (int i = size - 1; i >= 0; i--)
				m_stream.WriteByte((byte)(value >> (8 * i)));
		}

		public void WriteString(string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			m_stream.Write(bytes, 0, bytes.Length);
			m_stream.WriteByte(0);
			Pad();
		}

		public void WriteBlob(byte[] value)
		{
			WriteInt(value.Length);
			m_stream.Write(value, 0, value.Length);
			Pad();
		}

		public void WriteBytes(byte[] value)
		{
			m_stream.Write(value, 0, value.Length);
		}

		void Pad()
		{
			while (m_stream.Length % 4 != 0)
				m_stream.WriteByte(0);
		}
	}

	internal class OscReader
	{
		readonly byte[] m_data;
		int m_pos;
		readonly int m_end;

		public OscReader(byte[] data, int start, int count)
		{
			m_data = data;
			m_pos = start;
			m_end = start + count;
		}

		public bool AtEnd
		{
			get { return m_pos >= m_end; }
		}

		public OscPacket ReadPacket(int count, IPEndPoint origin)
		{
			if (count <= 0 || count % 4 != 0)
				throw new FormatException("An OSC packet is a positive multiple of 4 bytes long.");
			OscReader reader = new OscReader(m_data, m_pos, count);
			m_pos += count;
			OscPacket packet;
			if (m_data[reader.m_pos] == '#')
			{
				if (reader.ReadString() != "#bundle")
					throw new FormatException("Not an OSC bundle.");
				OscTimeTag time = new OscTimeTag(reader.ReadULong());
				List<OscPacket> packets = new List<OscPacket>();
				while (!reader.AtEnd)
				{
					int size = reader.ReadInt();
					packets.Add(reader.ReadPacket(size, origin));
				}
				packet = new OscBundle(time, packets.ToArray());
			}
			else
			{
				string address = reader.ReadString();
				if (!address.StartsWith("/"))
					throw new FormatException("An OSC address starts with '/'.");
				List<object> args = new List<object>();
				if (!reader.AtEnd)
				{
					string tags = reader.ReadString();
					if (!tags.StartsWith(","))
						throw new FormatException("OSC type tags start with ','.");
					for (int i = 1; i < tags.Length; i++)
						args.Add(reader.ReadArgument(tags[i]));
				}
				packet = new OscMessage(address, args.ToArray());
			}
			packet.Origin = origin;
			return packet;
		}

		object ReadArgument(char tag)
		{
			switch (tag)
			{
				case 'i': return ReadInt();
				case 'h': return (long)ReadULong();
				case 'f': return BitConverter.ToSingle(BitConverter.GetBytes(ReadInt()), 0);
				case 'd': return BitConverter.Int64BitsToDouble((long)ReadULong());
				case 's': return ReadString();
				case 'b': return ReadBlob();
				case 't': return new OscTimeTag(ReadULong());
				case 'T': return true;
				case 'F': return false;
				case 'c': return (char)ReadInt();
				case 'N': return null;
			}
			throw new FormatException("Unknown OSC type tag '" + tag + "'.");
		}

		void Need(int count)
		{
			if (m_pos + count > m_end)
				throw new FormatException("OSC packet ends too early.");
		}

		public int ReadInt()
		{
			return (int)(uint)ReadULong(4);
		}

		public ulong ReadULong(int size = 8)
		{
			Need(size);
			ulong value = 0;
			for (int i = 0; i < size; i++)
				value = (value << 8) | m_data[m_pos++];
			return value;
		}

		public string ReadString()
		{
			int start = m_pos;
			while (m_pos < m_end && m_data[m_pos] != 0)
				m_pos++;
			Need(1);
			string value = Encoding.UTF8.GetString(m_data, start, m_pos - start);
			m_pos = start + ((m_pos - start) / 4 + 1) * 4;
			Need(0);
			return value;
		}

		byte[] ReadBlob()
		{
			int size = ReadInt();
			if (size < 0)
				throw new FormatException("Negative OSC blob size.");
			Need(size);
			byte[] value = new byte[size];
			Array.Copy(m_data, m_pos, value, 0, size);
			m_pos += (size + 3) / 4 * 4;
			Need(0);
			return value;
		}
	}
}
