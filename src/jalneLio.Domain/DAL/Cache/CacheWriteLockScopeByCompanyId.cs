using System;
using System.Threading;
using jalneLio.Common;
using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;
using jalneLio.Common.Logging;
using jalneLio.Domain.DAL;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Реализует блокировку кеша по идентификатору компании (организации или сети).
	/// Для использоваия этой реализации базовый тип <typeparamref name="TBase"/>
	/// должен поддерживать привязку к компании через соответствующий интерфейс.
	/// </summary>
	/// <typeparam name="TBase">Базовый тип объекта хранения родительского DAL.</typeparam>
	/// <inheritdoc cref="CacheWriteLockScope{TBase, TCached}" />.
	public class CacheWriteLockScopeByCompanyId<TBase, TCached> : CacheWriteLockScopeByKey<TBase, TCached, short>
		where TBase : class, IEntity, ICompanyIdLinkedEntity
		where TCached : CachedEntity<TBase>, ICompanyIdLinkedEntity
	{
		/// <summary>
		/// key is the company id. Only rows linked to that company are reloaded, through
		/// FilterByLinkedCompanyId, under this scope's write lock.
		/// </summary>
		public CacheWriteLockScopeByCompanyId(short key, ReaderWriterLockSlim lockObj, bool logLockTime = false, long startAtTicks = 0)
			: base(key, lockObj, logLockTime, startAtTicks)
		{
		}

		/// <inheritdoc cref="ICollectionOrientedOperationAdapter{TEntity, TKey, TBase}.FilterByKey"/>
		protected override Func<IQueryOver<TBase, TBase>, short, IQueryOver<TBase, TBase>> FilterByKey =>
			(query, companyId) => query.FilterByLinkedCompanyId(companyId);
	}
}
