/*
 * Converts the distance between two tick counts to whole milliseconds.
 */
using System;

namespace jalneLio.Common
{
	public static class TimeSpanUtils
	{
		public static long GetTimePassedInMilliseconds(this long startTicks, long endTicks)
		{
			// Integer division truncates: 25,000 ticks give 2 ms.
			return (endTicks - startTicks) / TimeSpan.TicksPerMillisecond;
		}
	}
}
