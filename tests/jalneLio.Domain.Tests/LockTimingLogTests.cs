/*
 * Tests that turning on the runtime setting makes cache updates log lock wait and hold times to
 * the DALsCache logger, captured in memory.
 */
using System;
using System.Text.RegularExpressions;

using jalneLio.Common;
using jalneLio.Domain.BO;
using jalneLio.Domain.DAL;

using NLog;
using NLog.Config;
using NLog.Targets;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class LockTimingLogTests : TestDatabase
	{
		[Fact]
		public void LockTimesAreLoggedToDALsCacheWhenSwitchedOn()
		{
			var target = new MemoryTarget { Layout = "${logger}|${message}" };
			var configuration = new LoggingConfiguration();
			// Only the DALsCache logger is captured, because that is the category lock timings go
			// to.
			configuration.AddRule(LogLevel.Debug, LogLevel.Fatal, target, "DALsCache");
			LogManager.Configuration = configuration;
			RuntimeSettings.Instance.LogCacheLocksTime = true;
			// Both settings are global, so they are restored in finally even if the test fails, to
			// keep other tests unaffected.
			try
			{
				Save(new Network { Id = Guid.NewGuid(), CompanyId = 1, Name = "North" });
				// The read after the save needs a cache update, which takes the upgradable read
				// lock and the write lock whose times are checked below.
				DALs.Network.GetByCompanyId(1);
			}
			finally
			{
				RuntimeSettings.Instance.LogCacheLocksTime = false;
				LogManager.Configuration = null;
			}

			Assert.Contains(target.Logs, line => Regex.IsMatch(line, @"^DALsCache\|CachedNetwork DAL: Upgradable read lock obtained in \d+ ms\. \d+$"));
			Assert.Contains(target.Logs, line => Regex.IsMatch(line, @"^DALsCache\|CachedNetwork DAL: Write lock was held for \d+ ms\. \d+$"));
		}
	}
}
