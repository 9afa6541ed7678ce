/*
 * Consistency manager for caches that hold only a recent window of data, the last daysToCache
 * days. Each write lock first recomputes CachingStartDate. It then asks the subclass for a scope
 * through GetLockScope, passing null as the changed-ids provider for a full reload and
 * ChangedEntitiesIdsProvider for an incremental one.
 */
using System;
using System.Collections.Generic;

using jalneLio.Common;
using jalneLio.Common.Domain.BO.DB;

namespace jalneLio.Domain.DALV2
{
	public abstract class PartialConsistencyManager<TBase, TCached> : TransactionSubscribedManager<TBase, TCached>, IPartialConsistencyManager<TBase, TCached>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		private readonly int daysToCache;

		public DateTimeOffset CachingStartDate { get; private set; }

		protected PartialConsistencyManager( int daysToCache, bool isVerificationEnabled ) : base( isVerificationEnabled )
		{
			this.daysToCache = daysToCache;
			ResetDate();
		}

		/// <summary>
		/// Unlike the base version, this override does no lock-time logging.
		/// </summary>
		public override CacheWriteLockScope<TBase, TCached> GetWriteLock( bool forReset = false )
		{
			try
			{
				LockObj.EnterWriteLock();
				// Recomputed on every refresh, so the window moves forward as days pass.
				ResetDate();

				if (forReset)
				{
					NeedFullUpdate = true;
					return GetLockScope(LockObj, CachingStartDate, null );
				}

				if (NeedFullUpdate)
				{
					NeedFullUpdate = false;
					return GetLockScope(LockObj, CachingStartDate, null );
				}

				return GetLockScope(LockObj, CachingStartDate, ChangedEntitiesIdsProvider );
			}
			catch (Exception)
			{
				if (LockObj.IsWriteLockHeld) LockObj.ExitWriteLock();
				throw;
			}
		}

		protected abstract CacheWriteLockScope<TBase, TCached> GetLockScope(System.Threading.ReaderWriterLockSlim lockObj, DateTimeOffset cachingStartDate, Func<ICollection<Guid>> changedEntitiesIdsProvider );

		public void ResetDate()
		{
			// Example: with daysToCache 30, any time on a given day gives midnight thirty days
			// before that date, and repeated calls on the same day produce the same value.
			var newCachingStartDate = SystemTime.NowOffset.Date.AddDays( -daysToCache );
			if (newCachingStartDate == CachingStartDate)
				return;
			CachingStartDate = newCachingStartDate;
		}
    }
}
