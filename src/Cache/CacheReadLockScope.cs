/*
 * Wraps a ReaderWriterLockSlim read lock or upgradeable-read lock in a disposable scope: a using
 * block enters the lock in the constructor, and Dispose exits the same mode. For upgradeable locks
 * the scope can also log, through a shared logger created on first use, how long entering took and
 * how long the scope lasted.
 */
using System;
using System.Threading;
using jalneLio.Common;
using jalneLio.Common.Logging;
using Resto.Framework.Common;

namespace jalneLio.Domain.DALV2
{
	public class CacheReadLockScope : IDisposable
	{
        /// <summary>
        /// The scope does not own this lock; it only enters and exits it. Dispose must run on the
        /// thread that entered, because ReaderWriterLockSlim ties lock ownership to threads.
        /// </summary>
        private readonly ReaderWriterLockSlim lockObj;
        private readonly bool isUpgradable;
        private readonly bool logLockTime;
        private readonly long startAtTicks;
        private readonly string cachedTypeName;

        private static ILog logger;
        private const string LogExecutionTimeTemplate = "{message} {executionTime}";

        public CacheReadLockScope(ReaderWriterLockSlim lockObj, bool isUpgradable = false, bool logLockTime = false, string cachedTypeName = null)
        {
            this.lockObj = lockObj;
            this.isUpgradable = isUpgradable;
            // Timing applies only to upgradeable locks. For a plain read lock the logLockTime
            // argument is ignored and the field stays false, so Dispose logs nothing.
            if (isUpgradable)
            {
                if (logLockTime)
                {
                    logger ??= BraratroBizLogManager.GetLogger(GetType(), "DALsCache");
                    startAtTicks = SystemTime.UtcNow.Ticks;
                    this.logLockTime = true;
                    this.cachedTypeName = cachedTypeName;
                    logger.Debug($"{cachedTypeName} DAL: Start getting upgradable read lock.");
                }

                this.lockObj.EnterUpgradeableReadLock();

                if (logLockTime)
                {
                    var elapsedTimeMilliseconds = TimeSpanUtils.GetTimePassedInMilliseconds(startAtTicks, SystemTime.UtcNow.Ticks);
                    logger?.Debug(LogExecutionTimeTemplate, $"{cachedTypeName} DAL: Upgradable read lock obtained in {elapsedTimeMilliseconds} ms.", elapsedTimeMilliseconds);
                }
            }
            else
            {
                this.lockObj.EnterReadLock();
            }
        }

        public void Dispose()
		{
            // The exit mirrors the mode chosen in the constructor. A second Dispose would exit a
            // lock that is no longer held, and ReaderWriterLockSlim rejects that with
            // SynchronizationLockException.
            if (isUpgradable)
            {
                lockObj.ExitUpgradeableReadLock();
            }
            else
            {
                lockObj.ExitReadLock();
            }

            if (isUpgradable && logLockTime)
            {
                var elapsedTimeMilliseconds = TimeSpanUtils.GetTimePassedInMilliseconds(startAtTicks, SystemTime.UtcNow.Ticks);
                logger?.Debug(LogExecutionTimeTemplate, $"{cachedTypeName} DAL: Upgradable read lock was held for {elapsedTimeMilliseconds} ms.", elapsedTimeMilliseconds);
            }
        }
	}
}
