using System;
using Rug.Osc;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Osc
{
	public class OscEncodingTests
	{
		static string Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", "");
		}

		[Fact]
		public void EachArgumentTypeIsWrittenAsOsc10AndReadBack()
		{
			OscMessage message = new OscMessage("/a", 1, 2L, 1.5f, 2.5, "abcd", new byte[] { 9, 8, 7 }, new OscTimeTag(0x0102030405060708), true, false, 'x', null);

			byte[] bytes = message.ToByteArray();

			Assert.Equal("2F610000" + "2C696866647362745446634E00000000" + "00000001" + "0000000000000002" + "3FC00000"
				+ "4004000000000000" + "6162636400000000" + "0000000309080700" + "0102030405060708" + "00000078", Hex(bytes));
			OscMessage back = (OscMessage)OscPacket.Read(bytes, bytes.Length);
			Assert.Equal("/a", back.Address);
			Assert.Equal(message.ToArray(), back.ToArray());
		}

		[Fact]
		public void BundlesNestAndCarryTheirTimeTag()
		{
			OscBundle bundle = new OscBundle(new OscTimeTag(5), new OscMessage("/q", 1f), new OscBundle(new OscTimeTag(1), new OscMessage("/b", "s")));

			byte[] bytes = bundle.ToByteArray();

			Assert.StartsWith("2362756E646C6500" + "0000000000000005" + "0000000C" + "2F710000", Hex(bytes));
			OscBundle back = (OscBundle)OscPacket.Read(bytes, bytes.Length);
			Assert.Equal(5UL, back.Timestamp.Value);
			Assert.Equal(1f, ((OscMessage)back[0])[0]);
			OscBundle inner = (OscBundle)back[1];
			Assert.Equal(1UL, inner.Timestamp.Value);
			Assert.Equal("s", ((OscMessage)inner[0])[0]);
			Assert.Equal(bundle.ToString(), OscPacket.Parse(bundle.ToString()).ToString());
		}

		[Fact]
		public void TextFormParsesTheAuxSerialBlobAndRoundTripsEveryType()
		{
			OscMessage aux = (OscMessage)OscPacket.Parse("/auxserial, { Blob: 0x24504D544B3232302C313030302A31460D0A }");

			Assert.Equal("/auxserial", aux.Address);
			Assert.Equal("$PMTK220,1000*1F\r\n", System.Text.Encoding.ASCII.GetString((byte[])aux[0]));

			OscMessage all = new OscMessage("/all", -3, 4L, 0.1f, 0.2, "q\"uote, \\ 'x'", new byte[] { 0xC0 }, new OscTimeTag(7), true, false, ',', null);
			OscMessage back = (OscMessage)OscPacket.Parse(all.ToString());
			Assert.Equal(all.ToArray(), back.ToArray());
		}

		[Fact]
		public void BadPacketsAreRefused()
		{
			byte[] good = new OscMessage("/a", 1).ToByteArray();

			Assert.Throws<FormatException>(() => OscPacket.Read(good, good.Length - 4));
			Assert.Throws<FormatException>(() => OscPacket.Read(good, 6));
			byte[] unknownTag = new OscMessage("/a", 1).ToByteArray();
			unknownTag[5] = (byte)'z';
			Assert.Throws<FormatException>(() => OscPacket.Read(unknownTag, unknownTag.Length));
			Assert.Throws<FormatException>(() => OscPacket.Parse("no/address, 1"));
			Assert.Throws<FormatException>(() => OscPacket.Parse("/a, { Blob: 0x123 }"));
		}

		[Fact]
		public void TimeTagsCountSecondsAndFractionsFrom1900()
		{
			OscTimeTag oneAndAHalf = new OscTimeTag((1UL << 32) | 0x80000000);

			Assert.Equal(1.5m, oneAndAHalf.SecondsDecimal);
			Assert.Equal(oneAndAHalf, OscTimeTag.FromDateTime(new DateTime(1900, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc)));
			Assert.Equal(2208988800u, OscTimeTag.FromDateTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Seconds);
		}
	}
}
