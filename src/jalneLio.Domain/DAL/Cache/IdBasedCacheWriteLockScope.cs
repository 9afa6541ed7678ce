using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.DAL;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Блокировка кеша, при которой из базы извлекаются только измененные сущности.
	/// Сущность, которой в базе больше нет, возвращается с пустым значением: ее надо убрать из кеша.
	/// </summary>
	/// <inheritdoc cref="CacheWriteLockScope{TBase, TCached}" />.
	public class IdBasedCacheWriteLockScope<TBase, TCached> : CacheWriteLockScope<TBase, TCached>
		where TBase : class, IEntity
		where TCached : CachedEntity<TBase>
	{
		private readonly Func<ICollection<Guid>> changedEntitiesIdsProvider;

		public IdBasedCacheWriteLockScope(ReaderWriterLockSlim lockObj, Func<ICollection<Guid>> changedEntitiesIdsProvider, bool logLockTime = false, long startAtTicks = 0)
			: base(lockObj, logLockTime, startAtTicks)
		{
			this.changedEntitiesIdsProvider = changedEntitiesIdsProvider;
		}

		/// <summary>
		/// Ограничивает запрос измененных сущностей.
		/// </summary>
		protected virtual IQueryOver<TBase, TBase> Filter(IQueryOver<TBase, TBase> query) => query;

		/// <inheritdoc cref="CacheWriteLockScope{TBase, TCached}.GetUpdatedEntities(IReadonlyRepository{TBase}, ISession)"/>
		public override (IDictionary<Guid, TCached> entities, bool done) GetUpdatedEntities(IReadonlyRepository<TBase> repository, ISession session)
		{
			var ids = changedEntitiesIdsProvider();
			var result = ids.Distinct().ToDictionary(id => id, id => (TCached)null);

			var query = Filter(session.QueryOver<TBase>().Where(Restrictions.In(Projections.Id(), result.Keys.ToArray())));
			query.ApplyCachedEntityJoins<TBase>();
			var entities = query
				.Select(DALs.GetCachedEntityProjection(typeof(TCached)))
				.TransformUsing(Transformers.AliasToBean<TCached>())
				.ReadOnly()
				.List<TCached>();
			foreach (var entity in entities)
				result[entity.Id] = entity;
			return (result, false);
		}
	}
}
