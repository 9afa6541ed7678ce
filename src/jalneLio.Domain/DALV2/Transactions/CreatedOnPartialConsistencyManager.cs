/*
 * Consistency manager for a cache that holds only rows whose createdOn property is on or after the
 * caching start date. When a provider of changed ids is given, a write lock targets those ids.
 * Otherwise the lock reloads by date through CreatedSinceScope. The same date filter also produces
 * the row count that GetEntitiesCountInDb returns to the base.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;

using jalneLio.Common.Domain.BO.DB;

using NHibernate;
using NHibernate.Criterion;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Менеджер кеша записей, у которых дата создания (<c>createdOn</c>) не раньше начала кеширования.
	/// </summary>
	public class CreatedOnPartialConsistencyManager<TBase, TCached> : PartialConsistencyManager<TBase, TCached>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		private readonly Expression<Func<TBase, object>> createdOn;

		public CreatedOnPartialConsistencyManager(int daysToCache, bool isVerificationEnabled, Expression<Func<TBase, object>> createdOn)
			: base(daysToCache, isVerificationEnabled)
		{
			this.createdOn = createdOn;
		}

		/// <summary>
		/// A non-null provider means a targeted update of the changed ids. Otherwise the scope is
		/// keyed on the start date and receives only its DateTime part, so the offset is dropped.
		/// </summary>
		protected override CacheWriteLockScope<TBase, TCached> GetLockScope(ReaderWriterLockSlim lockObj, DateTimeOffset cachingStartDate, Func<ICollection<Guid>> changedEntitiesIdsProvider)
		{
			if (changedEntitiesIdsProvider != null)
				return new IdBasedCacheWriteLockScope<TBase, TCached>(lockObj, changedEntitiesIdsProvider);
			return new CreatedSinceScope(cachingStartDate.DateTime, lockObj, FilterByCreatedSince);
		}

		protected override long GetEntitiesCountInDb(ISession session)
		{
			return FilterByCreatedSince(session.QueryOver<TBase>(), CachingStartDate.DateTime).RowCount();
		}

		/// <summary>
		/// The bound is inclusive: Ge means &gt;=, so a row created exactly at startDate is kept.
		/// </summary>
		private IQueryOver<TBase, TBase> FilterByCreatedSince(IQueryOver<TBase, TBase> query, DateTime startDate)
		{
			return query.Where(Restrictions.Ge(Projections.Property(createdOn), startDate));
		}

		private class CreatedSinceScope : CacheWriteLockScopeByKey<TBase, TCached, DateTime>
		{
			public CreatedSinceScope(DateTime startDate, ReaderWriterLockSlim lockObj, Func<IQueryOver<TBase, TBase>, DateTime, IQueryOver<TBase, TBase>> filterByKey)
				: base(startDate, lockObj)
			{
				FilterByKey = filterByKey;
			}

			protected override Func<IQueryOver<TBase, TBase>, DateTime, IQueryOver<TBase, TBase>> FilterByKey { get; }
		}
	}
}
