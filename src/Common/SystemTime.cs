/*
 * Application clock giving the current UTC time and local time with offset.
 */
using System;

namespace jalneLio.Common
{
	/// <summary>
	/// Часы приложения.
	/// </summary>
	public static class SystemTime
	{
		public static DateTime UtcNow => DateTime.UtcNow;

		public static DateTimeOffset NowOffset => DateTimeOffset.Now;
	}
}
