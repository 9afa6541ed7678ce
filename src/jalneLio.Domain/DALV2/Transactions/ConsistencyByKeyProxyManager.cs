/*
 * Presents one key's slice of a keyed consistency manager as an ordinary single-cache consistency
 * manager. Every member forwards to the wrapped manager together with the stored key, so a DAL
 * written against ICacheConsistencyManager can serve one key without handling keys itself.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

namespace jalneLio.Domain.DALV2
{
	public class ConsistencyByKeyProxyManager<TBase, TCached, TKey> : ICacheConsistencyManager<TBase, TCached>
	where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		private readonly TKey key;
		private readonly ICacheByKeyConsistencyManager<TBase, TCached, TKey> consistencyManager;

		public ConsistencyByKeyProxyManager( TKey key, ICacheByKeyConsistencyManager<TBase, TCached, TKey> consistencyManager )
		{
			this.key = key;
			this.consistencyManager = consistencyManager;
			CacheKey = key.ToString();
		}

		public bool UpdateRequired => consistencyManager.IsUpdateRequired( key );

		/// <summary>
		/// Always Guid.Empty, so this proxy exposes no id that changes on a full reload, unlike the
		/// base manager's CacheId.
		/// </summary>
		public Guid CacheId => Guid.Empty;

		public CacheReadLockScope GetReadLock() => consistencyManager.GetReadLock( key );
		public CacheReadLockScope GetUpgradableReadLock() => consistencyManager.GetUpgradableReadLock( key );

		public CacheWriteLockScope<TBase, TCached> GetWriteLock(bool forReset = false ) => consistencyManager.GetWriteLock(key, forReset);

		public void Reset() => consistencyManager.Reset(key);

		public bool IsVerified => consistencyManager.IsVerifiedByKey(key);

		public VerificationResult Verify(NHibernate.ISession session, long cacheSize) => consistencyManager.Verify(session, key, cacheSize);

		/// <summary>
		/// Routes the entity id to the keyed overload together with the stored key.
		/// </summary>
		public void RefreshValue(Guid entityId) => consistencyManager.RefreshValue(key, entityId);

		public string CacheKey { get; }
	}
}
