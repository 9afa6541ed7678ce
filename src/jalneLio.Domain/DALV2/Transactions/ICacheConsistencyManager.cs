using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Следит за согласованностью кеша DAL с базой: знает, когда кеш надо обновить, и выдает блокировки для чтения и обновления.
	/// </summary>
	public interface ICacheConsistencyManager<TBase, TCached>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		bool UpdateRequired { get; }

		Guid CacheId { get; }

		string CacheKey { get; }

		bool IsVerified { get; }

		CacheReadLockScope GetReadLock();

		CacheReadLockScope GetUpgradableReadLock();

		CacheWriteLockScope<TBase, TCached> GetWriteLock(bool forReset = false);

		void Reset();

		VerificationResult Verify(ISession session, long cacheSize);

		void RefreshValue(Guid entityId);
	}
}
