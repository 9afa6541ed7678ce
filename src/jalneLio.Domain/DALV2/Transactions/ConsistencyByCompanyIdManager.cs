/*
 * Tracks, per company number, which cached entities changed, so that one cache per company can be
 * refreshed on its own. Save, update and delete events record (CompanyId, id) pairs under the main
 * transaction name. After that transaction commits, AfterCommit groups the pairs by company and
 * appends the ids to the company's UpdatesContext. Each company gets its own ReaderWriterLockSlim,
 * while the inherited LockObj guards only the contexts dictionary. A company's GetWriteLock
 * returns a full-reload scope the first time or after a reset, and otherwise an id-based scope
 * that drains the pending ids through UpdatesContext.Read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
	public class ConsistencyByCompanyIdManager<TBase, TCached> : BaseTransactionSubscribedManager<TBase, TCached, (short, Guid)>, ICacheByKeyConsistencyManager<TBase, TCached, short>
	where TBase : class, IEntity, ICompanyIdLinkedEntity where TCached : CachedEntity<TBase>, ICompanyIdLinkedEntity
	{
		/// <summary>
		/// Per-company state: the pending ids, whether a full reload is due, the verification flag,
		/// and the lock guarding that company's cache. A new context starts with NeedFullUpdate
		/// true, so a company's first write lock yields a full load.
		/// </summary>
		private class UpdatesContext
		{
			private short Key { get; }

			public bool UpdateRequired => NeedFullUpdate || EntitiesToUpdate.Count > 0;

			public bool IsVerified { get; set; }

			private List<Guid> EntitiesToUpdate { get; set; } = new List<Guid>();

			public ReaderWriterLockSlim InnerLock { get; }

			public bool NeedFullUpdate { get; set; } = true;

			public UpdatesContext( short key, ReaderWriterLockSlim innerLock = null )
			{
				Key = key;
				InnerLock = innerLock ?? new ReaderWriterLockSlim();
			}

			/// <summary>
			/// When nothing is pending, it adopts the given list itself instead of copying it, so
			/// the caller must not reuse that list afterwards.
			/// </summary>
			public void Add(List<Guid> entitiesToUpdate )
			{
				if (EntitiesToUpdate.Count == 0)
					EntitiesToUpdate = entitiesToUpdate;
				else
					EntitiesToUpdate.AddRange( entitiesToUpdate );
			}

			/// <summary>
			/// Swaps in a fresh list and returns the old one, so ids returned here are not handed
			/// out again.
			/// </summary>
			public List<Guid> Read()
			{
				var result = EntitiesToUpdate;
				EntitiesToUpdate = new List<Guid>();
				return result;
			}

			public override string ToString()
			{
				return $"Key:{Key}, Count:{EntitiesToUpdate.Count}.";
			}
		}

		private readonly Dictionary<short, UpdatesContext> contexts = new Dictionary<short, UpdatesContext>();

		public ConsistencyByCompanyIdManager( bool verificationEnabled ) : base( verificationEnabled )
		{
		}

		protected override ICollection<Guid> ChangedEntitiesIdsProvider() => throw new NotImplementedException("This method shouldn't be used with current consistency manager.");

		public override void OnSaveOrUpdate( ISession session, object entity, Guid id, object[] currentState, object[] previousState, string[] propertyNames, NHibernate.Type.IType[] types )
		{
            // Ignores entities of other types and changes made outside a named main transaction.
            if( !( entity is TBase companyIdLinkedEntity ) )
                return;

            var transactionName = HibernateSessionManager.GetMainTransactionName( session );
			if (string.IsNullOrEmpty(transactionName))
				return;
			// The first change in a transaction creates the bag, and later changes are appended to
			// it.
			ChangesByTransaction.AddOrUpdate( transactionName, _ => new ConcurrentBag<(short, Guid)> { ( companyIdLinkedEntity.CompanyId, id ) }, ( _, bag ) =>
			{
				bag.Add( ( companyIdLinkedEntity.CompanyId, id ) );
				return bag;
			} );
		}

		public override void OnDelete( ISession session, object entity, Guid id )
		{
            if( !( entity is TBase companyIdLinkedEntity ) )
                return;

            var transactionName = HibernateSessionManager.GetMainTransactionName( session );
			if (string.IsNullOrEmpty(transactionName))
				return;
			// Deletes are recorded the same way as saves, so the deleted id is also queued for its
			// company.
			ChangesByTransaction.AddOrUpdate( transactionName, _ => new ConcurrentBag<(short, Guid)> { ( companyIdLinkedEntity.CompanyId, id ) }, ( _, bag ) =>
			{
				bag.Add( ( companyIdLinkedEntity.CompanyId, id ) );
				return bag;
			} );
		}

		/// <summary>
		/// Queues one id for the company's next id-based refresh.
		/// </summary>
		public void RefreshValue( short key, Guid id ) => GetContextByKey( key ).Add( new List<Guid> { id } );
		public override void RefreshValue( Guid key ) { }

		protected override void AfterCommit( ISession session, string transactionName )
		{
            // Removes the changes before processing them, so a commit cannot replay them. A
            // missing or empty bag means there is nothing to do.
            if( !ChangesByTransaction.TryRemove( transactionName, out var changes ) || changes.IsEmpty )
				return;

			var groupedChanges = new Dictionary<short, List<Guid>>();
			// Example: a bag holding (5, A), (5, B) and (7, C) becomes {5: [A, B], 7: [C]}. The
			// order inside each list follows TryTake and is not guaranteed.
			while (changes.TryTake( out var pair ))
			{
				groupedChanges.AddOrModify( pair.Item1, () => new List<Guid> { pair.Item2 }, list => list.Add( pair.Item2 ) );
			}

			foreach (var keyValue in groupedChanges)
			{
				var (key, updates) = (keyValue.Key, keyValue.Value);
				var context = GetContextByKey( key );
				// The company's write lock keeps this append from overlapping a cache refresh that
				// holds the same lock.
				using (context.InnerLock.GetWriteLock())
				{
					context.Add( updates );
				}
			}
		}

		public bool IsUpdateRequired( short key ) => GetContextByKey( key ).UpdateRequired;

		public CacheReadLockScope GetReadLock( short key ) => new CacheReadLockScope( GetInnerLockByKey( key ), false, false, null );

		public CacheReadLockScope GetUpgradableReadLock( short key ) => new CacheReadLockScope( GetInnerLockByKey( key ), true, RuntimeSettings.Instance.LogCacheLocksTime, CachedTypeName );

		/// <summary>
		/// Takes the company's own lock, not LockObj, so refreshes of different companies do not
		/// block each other. forReset marks the context for a full reload and returns a full scope.
		/// A pending full reload is consumed here and also returns a full scope. Otherwise the
		/// id-based scope receives context.Read to collect the pending ids.
		/// </summary>
		public CacheWriteLockScope<TBase, TCached> GetWriteLock( short key, bool forReset = false )
		{
			var context = GetContextByKey( key );
			var innerLock = context.InnerLock;
			try
			{
				var needTiming = RuntimeSettings.Instance.LogCacheLocksTime;
				var startTicks = needTiming ? SystemTime.UtcNow.Ticks : 0;

				// Creates the logger lazily, and only while lock timing is enabled. With timing
				// off and no logger, the debug calls are skipped.
				if (Logger == null)
					Logger = needTiming ? BraratroBizLogManager.GetLogger( GetType(), "DALsCache" ) : null;
				Logger?.Debug( $"{CachedTypeName} DAL: Start getting write lock by key {key}." );
				innerLock.EnterWriteLock();
				if (needTiming)
				{
					var passedTime = startTicks.GetTimePassedInMilliseconds(SystemTime.UtcNow.Ticks);
					Logger.Debug( LogExecutionTimeTemplate, $"{CachedTypeName} DAL: Write lock obtained in {passedTime} ms.", passedTime );
				}

				if (forReset)
				{
					context.NeedFullUpdate = true;
					return new CacheWriteLockScopeByCompanyId<TBase, TCached>( key, innerLock, needTiming, startTicks );
				}

				if (context.NeedFullUpdate)
				{
					context.NeedFullUpdate = false;
					return new CacheWriteLockScopeByCompanyId<TBase, TCached>( key, innerLock, needTiming, startTicks );
				}

				return new IdBasedCacheWriteLockScopeByCompanyId<TBase, TCached>( key, innerLock, context.Read, needTiming, startTicks );
			}
			catch (Exception)
			{
				// If anything throws after the lock was entered, the lock is released here so the
				// company's cache does not stay locked.
				if (innerLock.IsWriteLockHeld) innerLock.ExitWriteLock();
				throw;
			}
		}

		/// <summary>
		/// Replaces every context with a fresh one that keeps its existing lock, so threads holding
		/// or waiting on that lock stay coordinated. Pending ids and both flags return to their
		/// starting values. The ToList copy is needed because assigning into contexts while
		/// enumerating it would throw.
		/// </summary>
		public void ResetAll()
		{
			using (LockObj.GetWriteLock())
			{
				foreach (var pair in contexts.ToList())
					contexts[pair.Key] = new UpdatesContext( pair.Key, pair.Value.InnerLock );
			}
		}

		public void Reset( short key )
		{
			using (LockObj.GetWriteLock())
			{
				// Reuses the company's existing lock if it already has a context, and otherwise
				// creates a new lock.
				contexts[key] = new UpdatesContext( key, contexts.TryGetValue( key, out var context ) ? context.InnerLock : null );
			}
		}

		public bool IsVerifiedByKey( short key )=> GetContextByKey( key ).IsVerified;

		public VerificationResult Verify( ISession session, short key, long cacheSize )
		{
			var entitiesInDb = GetEntitiesCountInDb( session, key );
			var entitiesToFix = EntitiesToUpdate.Count;
			// Passes when the cached count plus pending fixes reaches the database count. Example:
			// cache 98 with 2 pending against 100 rows passes; cache 97 fails and schedules a full
			// reload for this company.
			if (cacheSize + entitiesToFix >= entitiesInDb)
			{
				GetContextByKey( key ).IsVerified = true;
				return new VerificationResult( true, entitiesInDb, entitiesToFix );
			}
			GetContextByKey( key ).NeedFullUpdate = true;
			return new VerificationResult( false, entitiesInDb, entitiesToFix );
		}

		private static long GetEntitiesCountInDb( ISession session, short key ) =>
			session.QueryOver<TBase>().FilterByLinkedCompanyId(key).RowCount();

		private ReaderWriterLockSlim GetInnerLockByKey( short key ) => GetContextByKey( key ).InnerLock;

		/// <summary>
		/// Double-checked lookup: most calls find the context under the read lock. A miss is
		/// rechecked under the write lock, because another thread may have added the context in
		/// between.
		/// </summary>
		private UpdatesContext GetContextByKey( short key )
		{
			using (LockObj.GetReadLock())
			{
				if (contexts.TryGetValue(key, out var result))
					return result;
			}

			using (LockObj.GetWriteLock())
			{
				if (contexts.TryGetValue(key, out var result))
					return result;

				result = new UpdatesContext(key);
				contexts[key] = result;
				return result;
			}
		}
	}
}
