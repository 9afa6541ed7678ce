/*
 * Narrows the write-lock scope's cache reload to the records that share one key value. A subclass
 * supplies FilterByKey, which turns the key into a query restriction, and GetUpdatedEntities
 * applies it before the joins and projection that the base scope uses. The returned entities
 * therefore cover only that group of records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
	/// Реализует блокировку кеша по общему ключевому полю группы записей.
	/// </summary>
	/// <typeparam name="TKey">Тип ключевого поля.</typeparam>
	/// <typeparam name="TBase">Базовый тип объекта хранения родительского DAL.</typeparam>
	/// <inheritdoc cref="CacheWriteLockScope{TBase, TCached}" />.
	public abstract class CacheWriteLockScopeByKey<TBase, TCached, TKey> : CacheWriteLockScope<TBase, TCached>
		where TBase : class, IEntity
		where TCached : CachedEntity<TBase>
	{
		private readonly TKey key;

		protected CacheWriteLockScopeByKey(TKey key, ReaderWriterLockSlim lockObj, bool logLockTime = false, long startAtTicks = 0)
			: base(lockObj, logLockTime, startAtTicks)
		{
			this.key = key;
		}

		/// <inheritdoc cref="ICollectionOrientedOperationAdapter{TEntity, TKey, TBase}.FilterByKey"/>
		protected abstract Func<IQueryOver<TBase, TBase>, TKey, IQueryOver<TBase, TBase>> FilterByKey { get; }

		/// <inheritdoc cref="CacheWriteLockScope{TBase, TCached}.GetUpdatedEntities(IReadonlyRepository{TBase}, ISession)"/>
		public override (IDictionary<Guid, TCached> entities, bool done) GetUpdatedEntities(IReadonlyRepository<TBase> repository, ISession session)
		{
			// The filter is applied to the bare root query before ApplyCachedEntityJoins adds its
			// joins.
			var query = FilterByKey(session.QueryOver<TBase>(), key);
			query.ApplyCachedEntityJoins<TBase>();
			var result = query.Select(DALs.GetCachedEntityProjection(typeof(TCached)))
				.TransformUsing(Transformers.AliasToBean<TCached>())
				.ReadOnly()
				.List<TCached>();
			// ToDictionary throws on a repeated Id, so the projection must yield one row per
			// entity. Done is always true, so one call returns the full filtered set.
			return (result.ToDictionary(e => e.Id, be => be), true);
		}
	}
}
