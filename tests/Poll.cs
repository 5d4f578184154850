using System;
using System.Diagnostics;
using System.Threading;

namespace EmbeddedHardwareRobotics.Tests
{
	static class Poll
	{
		/// <summary>
		/// Checks the condition every 20 ms until it holds or the time is up; tells whether it holds.
		/// </summary>
		internal static bool Until(Func<bool> condition, int milliseconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition() && clock.ElapsedMilliseconds < milliseconds)
				Thread.Sleep(20);
			return condition();
		}
	}
}
