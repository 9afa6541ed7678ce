/*
 * Shared base for cache consistency managers driven by NHibernate session and transaction events.
 * Subclasses record changed keys per transaction name in ChangesByTransaction. Nested commits fold
 * their changes into the outer transaction, rollbacks discard them, and the main commit hands them
 * to AfterCommit. A cache calls GetWriteLock to refresh itself and gets a full-reload scope when a
 * full update is due or requested, or otherwise an id-based scope that pulls changed ids from
 * ChangedEntitiesIdsProvider. Verify compares the cache size with the database row count and
 * forces a full reload on a shortfall.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using jalneLio.Common;
using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Hibernate.DAL;
using jalneLio.Common.Logging;
using jalneLio.Domain.DAL;

using NHibernate;

using Resto.Framework.Common;

namespace jalneLio.Domain.DALV2
{
	public abstract class BaseTransactionSubscribedManager<TBase, TCached, TStoredKey> : EmptySessionNotificationListener, ICacheConsistencyManager<TBase, TCached>, ITransactionNotificationListener
	where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		private bool isVerified;
		private readonly bool isVerificationEnabled;

		protected ILog Logger;		

		protected const string LogExecutionTimeTemplate = "{message} {executionTime}";

		protected readonly string CachedTypeName = typeof( TCached ).Name;

		/// <summary>
		/// Recursion is allowed, so a thread already holding this lock may enter it again.
		/// </summary>
		protected readonly ReaderWriterLockSlim LockObj = new ReaderWriterLockSlim( LockRecursionPolicy.SupportsRecursion );
		
		/// <summary>
		/// Keyed by transaction name. Each bag collects the keys changed inside that transaction
		/// until it commits or rolls back.
		/// </summary>
		protected readonly ConcurrentDictionary<string, ConcurrentBag<TStoredKey>> ChangesByTransaction = new ConcurrentDictionary<string, ConcurrentBag<TStoredKey>>();
		
		protected volatile ConcurrentBag<TStoredKey> EntitiesToUpdate = new ConcurrentBag<TStoredKey>();

		/// <summary>
		/// Replaced by a new Guid whenever NeedFullUpdate is set to true, so a changed value shows
		/// that a full reload was scheduled.
		/// </summary>
		public Guid CacheId { get; private set; } = Guid.NewGuid();

		private bool needFullUpdate = true;

		protected BaseTransactionSubscribedManager( bool verificationEnabled )
		{
			isVerificationEnabled = verificationEnabled;
		}

		/// <summary>
		/// With verification disabled, the manager always reports itself as verified.
		/// </summary>
		public bool IsVerified => !isVerificationEnabled || isVerified;

		public bool UpdateRequired => needFullUpdate || !EntitiesToUpdate.IsEmpty;

		protected bool NeedFullUpdate
		{
			get { return needFullUpdate;}
			// Setting this to true also issues a new CacheId; setting it to false leaves CacheId
			// unchanged.
			set
			{
				needFullUpdate = value;
				if (value)
					ResetCacheId();
			}
		}

		protected abstract ICollection<Guid> ChangedEntitiesIdsProvider();

		public virtual CacheWriteLockScope<TBase, TCached> GetWriteLock( bool forReset = false )
		{
			try
			{
				var needTiming = RuntimeSettings.Instance.LogCacheLocksTime;
				var startTicks = needTiming ? SystemTime.UtcNow.Ticks : 0;

				if (Logger == null)
					Logger = needTiming ? BraratroBizLogManager.GetLogger( GetType(), "DALsCache" ) : null;
				Logger?.Debug( CachedTypeName + " DAL: Start getting write lock." );
				LockObj.EnterWriteLock();
				if (needTiming)
				{
					var passedTime = startTicks.GetTimePassedInMilliseconds(SystemTime.UtcNow.Ticks);
					Logger.Debug( LogExecutionTimeTemplate, $"{CachedTypeName} DAL: Write lock obtained in {passedTime} ms.", passedTime );
				}

				if (forReset)
				{
					NeedFullUpdate = true;
					return new CacheWriteLockScope<TBase, TCached>( LockObj, needTiming, startTicks );
				}

				// A full reload covers all pending changes, so the bag is replaced with an empty
				// one.
				if (NeedFullUpdate)
				{
					NeedFullUpdate = false;
					EntitiesToUpdate = new ConcurrentBag<TStoredKey>();
					return new CacheWriteLockScope<TBase, TCached>( LockObj, needTiming, startTicks );
				}

				return new IdBasedCacheWriteLockScope<TBase, TCached>( LockObj, ChangedEntitiesIdsProvider, needTiming, startTicks );
			}
			catch (Exception)
			{
				// Releases the lock if it was taken before the failure, so the cache is not left
				// locked.
				if (LockObj.IsWriteLockHeld) LockObj.ExitWriteLock();
				throw;
			}
		}

		public CacheReadLockScope GetReadLock() => new CacheReadLockScope( LockObj, false, false, null );

		public CacheReadLockScope GetUpgradableReadLock() =>
			new CacheReadLockScope( LockObj, true, RuntimeSettings.Instance.LogCacheLocksTime, CachedTypeName );

		protected void ResetCacheId()
		{
			CacheId = Guid.NewGuid();
		}

		/// <summary>
		/// Forces the next write lock to do a full reload and clears the verification result.
		/// </summary>
		public void Reset()
		{
			NeedFullUpdate = true;
			isVerified = false;
		}

		protected virtual long GetEntitiesCountInDb( ISession session )
		{
			return session.QueryOver<TBase>().RowCount();
		}

		public VerificationResult Verify( ISession session, long cacheSize )
		{
			var entitiesInDb = GetEntitiesCountInDb( session );
			var entitiesToFix = EntitiesToUpdate.Count;
			// Example: cacheSize 50 with 3 pending fixes against 53 rows passes. Against 54 rows
			// it fails and schedules a full reload.
			if (cacheSize + entitiesToFix >= entitiesInDb)
			{
				isVerified = true;
				return new VerificationResult( true, entitiesInDb, entitiesToFix );
			}
			NeedFullUpdate = true;
			return new VerificationResult( false, entitiesInDb, entitiesToFix );
		}

		public void AfterMainCommit( ISession session, TransactionContext context ) => AfterCommit( session, context.MainTransactionName );
		/// <summary>
		/// A rolled-back main transaction's recorded changes are discarded without touching the
		/// cache.
		/// </summary>
		void ITransactionNotificationListener.AfterMainRollback( ISession session, TransactionContext context ) => ChangesByTransaction.TryRemove(context.MainTransactionName, out _ );

		public void AfterInternalCommit( ISession session, TransactionContext context )
		{
			// On a nested commit, the inner transaction's changes move into the external
			// transaction's bag, or become that bag if none exists yet. They are applied only when
			// the main transaction commits.
			if (!ChangesByTransaction.TryRemove(context.CurrentTransactionName, out var innerChanges ) || innerChanges.IsEmpty )
				return;
			ChangesByTransaction.AddOrUpdate( context.ExternalTransactionName, _ => innerChanges, ( _, bag ) =>
			{
				foreach (var change in innerChanges)
					bag.Add( change );
				return bag;
			} );
		}
		public void AfterInternalRollback( ISession session, TransactionContext context ) => ChangesByTransaction.TryRemove(context.CurrentTransactionName, out _ );

		public abstract void RefreshValue( Guid key );

		protected abstract void AfterCommit(ISession session, string transactionName );

		public string CacheKey => null;
	}
}
