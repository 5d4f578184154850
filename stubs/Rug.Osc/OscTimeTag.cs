// Stands in for the OSC library's time tag (Rug.Osc.OscTimeTag), which is not served: an OSC 1.0
// time tag, seconds since 1 January 1900 UTC in the upper 32 bits and the fraction of a second in
// the lower 32.
using System;

namespace Rug.Osc
{
	public struct OscTimeTag
	{
		static readonly DateTime BaseDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public readonly ulong Value;

		public OscTimeTag(ulong value)
		{
			Value = value;
		}

		public static OscTimeTag Now
		{
			get { return FromDateTime(DateTime.UtcNow); }
		}

		public uint Seconds
		{
			get { return (uint)(Value >> 32); }
		}

		public uint Fraction
		{
			get { return (uint)Value; }
		}

		/// <summary>
		/// Seconds since 1900 with the fraction, exact to the tag's resolution (2^-32 s).
		/// </summary>
		public decimal SecondsDecimal
		{
			get { return Seconds + Fraction / 4294967296m; }
		}

		public static OscTimeTag FromDateTime(DateTime time)
		{
			long ticks = (time.ToUniversalTime() - BaseDate).Ticks;
			ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
			ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 4294967296UL / TimeSpan.TicksPerSecond;
			return new OscTimeTag((seconds << 32) | fraction);
		}
	}
}
