/*
 * Base for DAL caches that keep only recent records. After the inherited reindex, it asks the
 * subclass for the ids of cached entries created before CachingStartDate and removes them from
 * Cache. The start date is read from the partial consistency manager on every access, so it
 * follows that manager's current value.
 */
using System;
using System.Collections.Generic;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// DAL, который держит только записи последних дней: созданные не раньше <see cref="CachingStartDate"/>.
	/// </summary>
	public abstract class ShortDAL<TCached, TBase> : DAL<TCached, TBase> where TCached : CachedEntity<TBase> where TBase : class, IEntity
	{
		/// <summary>
		/// This is the same instance that is passed to the base as consistencyManager. It is kept
		/// here with its partial type so that CachingStartDate can be reached.
		/// </summary>
		private readonly IPartialConsistencyManager<TBase, TCached> partialConsistencyManager;

		protected Dictionary<short, List<DateTime>> EntityDatesByCompany = new Dictionary<short, List<DateTime>>();

		protected DateTimeOffset CachingStartDate => partialConsistencyManager.CachingStartDate;

		protected ShortDAL(ISessionManager sessionManager, IReadonlyRepository<TBase> baseRepository, IPartialConsistencyManager<TBase, TCached> consistencyManager)
			: base(sessionManager, baseRepository, consistencyManager)
		{
			partialConsistencyManager = consistencyManager;
		}

		/// <summary>
		/// Идентификаторы записей кеша, созданных раньше <see cref="CachingStartDate"/>.
		/// </summary>
		protected abstract IReadOnlyList<Guid> GetOldEntitiesIds();

		protected override void ReindexCustom()
		{
			base.ReindexCustom();
			foreach (var id in GetOldEntitiesIds())
				Cache.Remove(id);
		}
	}
}
