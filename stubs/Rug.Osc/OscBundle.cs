// Stands in for the OSC library's bundle (Rug.Osc.OscBundle), which is not served: a time tag and
// the messages or bundles it holds.
using System.Collections.Generic;

namespace Rug.Osc
{
	public class OscBundle : OscPacket
	{
		readonly OscPacket[] m_packets;

		public OscTimeTag Timestamp { get; private set; }

		public OscBundle(OscTimeTag timestamp, params OscPacket[] packets)
		{
			Timestamp = timestamp;
			m_packets = packets;
		}

		public int Count
		{
			get { return m_packets.Length; }
		}

		public OscPacket this[int index]
		{
			get { return m_packets[index]; }
		}

		public override byte[] ToByteArray()
		{
			OscWriter writer = new OscWriter();
			Write(writer);
			return writer.ToArray();
		}

		internal override void Write(OscWriter writer)
		{
			writer.WriteString("#bundle");
			writer.WriteULong(Timestamp.Value);
			foreach (OscPacket packet in m_packets)
			{
				byte[] bytes = packet.ToByteArray();
				writer.WriteInt(bytes.Length);
				writer.WriteBytes(bytes);
			}
		}

		internal override string ToText()
		{
			List<string> parts = new List<string> { "#bundle", FormatArgument(Timestamp) };
			foreach (OscPacket packet in m_packets)
				parts.Add("{ " + packet.ToText() + " }");
			return string.Join(", ", parts);
		}
	}
}
