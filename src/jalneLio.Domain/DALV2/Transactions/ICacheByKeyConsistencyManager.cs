/*
 * Keyed counterpart of the cache consistency contract. Each member mirrors the single-cache one
 * but takes a TKey that selects which separate cache it acts on. This lets one manager track
 * updates, verification, locks and resets for each key.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// <see cref="ICacheConsistencyManager{TBase, TCached}"/> для отдельных кешей по значению ключа <typeparamref name="TKey"/>.
	/// </summary>
	public interface ICacheByKeyConsistencyManager<TBase, TCached, TKey>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		bool IsUpdateRequired(TKey key);

		bool IsVerifiedByKey(TKey key);

		CacheReadLockScope GetReadLock(TKey key);

		CacheReadLockScope GetUpgradableReadLock(TKey key);

		CacheWriteLockScope<TBase, TCached> GetWriteLock(TKey key, bool forReset = false);

		void Reset(TKey key);

		VerificationResult Verify(ISession session, TKey key, long cacheSize);

		void RefreshValue(TKey key, Guid id);
	}
}
