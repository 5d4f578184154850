// Stands in for the OSC library's message (Rug.Osc.OscMessage), which is not served: an address
// and its arguments (see OscPacket for the types).
using System;
using System.Collections.Generic;
using System.Text;

namespace Rug.Osc
{
	public class OscMessage : OscPacket
	{
		readonly object[] m_arguments;

		public string Address { get; private set; }

		public OscMessage(string address, params object[] args)
		{
			if (address == null || !address.StartsWith("/"))
				throw new ArgumentException("An OSC address starts with '/'.", "address");
			Address = address;
			m_arguments = args ?? new object[] { null };
			foreach (object arg in m_arguments)
				TypeTag(arg);
		}

		public int Count
		{
			get { return m_arguments.Length; }
		}

		public object this[int index]
		{
			get { return m_arguments[index]; }
		}

		static char TypeTag(object arg)
		{
			if (arg == null) return 'N';
			if (arg is int) return 'i';
			if (arg is long) return 'h';
			if (arg is float) return 'f';
			if (arg is double) return 'd';
			if (arg is string) return 's';
			if (arg is byte[]) return 'b';
			if (arg is OscTimeTag) return 't';
			if (arg is bool) return (bool)arg ? 'T' : 'F';
			if (arg is char) return 'c';
			throw new ArgumentException("Not an OSC argument type: " + arg.GetType());
		}

		public override byte[] ToByteArray()
		{
			OscWriter writer = new OscWriter();
			Write(writer);
			return writer.ToArray();
		}

		internal override void Write(OscWriter writer)
		{
			writer.WriteString(Address);
			StringBuilder tags = new StringBuilder(",");
			foreach (object arg in m_arguments)
				tags.Append(TypeTag(arg));
			writer.WriteString(tags.ToString());
			foreach (object arg in m_arguments)
			{
				if (arg is int) writer.WriteInt((int)arg);
				else if (arg is long) writer.WriteULong((ulong)(long)arg);
				else if (arg is float) writer.WriteInt(BitConverter.ToInt32(BitConverter.GetBytes((float)arg), 0));
				else if (arg is double) writer.WriteULong((ulong)BitConverter.DoubleToInt64Bits((double)arg));
				else if (arg is string) writer.WriteString((string)arg);
				else if (arg is byte[]) writer.WriteBlob((byte[])arg);
				else if (arg is OscTimeTag) writer.WriteULong(((OscTimeTag)arg).Value);
				else if (arg is char) writer.WriteInt((char)arg);
			}
		}

		internal override string ToText()
		{
			List<string> parts = new List<string> { Address };
			foreach (object arg in m_arguments)
				parts.Add(FormatArgument(arg));
			return string.Join(", ", parts);
		}
	}
}
