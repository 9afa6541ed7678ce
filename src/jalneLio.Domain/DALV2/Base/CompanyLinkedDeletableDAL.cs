/*
 * Adds a deleted/not-deleted choice to the company lookups of CompanyLinkedDAL, for entities that
 * can be logically deleted. All overloads go through the two-argument GetEnumerableByCompanyId,
 * which resolves the company's ids through Cache. When getDeleted is false, that method drops
 * entities whose IsDeleted is set. Every result is materialized inside the read mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;

using Resto.Framework.Common;

namespace jalneLio.Domain.DALV2
{
	public abstract class CompanyLinkedDeletableDAL<T, TBase> : CompanyLinkedDAL<T, TBase> where T : CachedEntity<TBase>, ICompanyIdLinkedEntity, ILogicallyDeletableReadonly where TBase : class, IEntity, ILogicallyDeletableReadonly
	{
		protected CompanyLinkedDeletableDAL(ISessionManager sessionManager, IReadonlyRepository<TBase> baseRepository, ICacheConsistencyManager<TBase, T> consistencyManager) : base(sessionManager, baseRepository, consistencyManager) {}

		public ISet<T> GetByCompanyId( short companyId, bool getDeleted )
		{
			using (EnterReadMode())
			{
				return GetEnumerableByCompanyId( companyId, getDeleted ).ToHashSetOrEmpty();
			}
		}

		public T[] GetByCompanyIdAsArray( short companyId, bool getDeleted )
		{
			using (EnterReadMode())
			{
				return GetEnumerableByCompanyId( companyId, getDeleted ).ToArray();
			}
		}

		public Dictionary<Guid, T> GetByCompanyIdAsDictionary( short companyId, bool getDeleted )
		{
			using (EnterReadMode())
			{
				// Keys the result by entity Id. ToDictionary throws if the same id appears twice.
				return GetEnumerableByCompanyId( companyId, getDeleted ).ToDictionary( entity => entity.Id );
			}
		}
		public bool ExistsByCompanyId( short companyId, bool getDeleted )
		{
			using (EnterReadMode())
			{
				// With getDeleted, the index entry alone decides, so a company whose entities are
				// all deleted still counts as existing. Without it, the filtered sequence is
				// scanned until the first entity that is not deleted.
				return getDeleted ? EntitiesByCompanyId.TryGetValue( companyId, out var ids ) && ids.Count > 0 : GetEnumerableByCompanyId( companyId, false ).Any();
			}
		}

		protected IEnumerable<T> GetEnumerableByCompanyId( short companyId, bool getDeleted )
		{
			if (!EntitiesByCompanyId.TryGetValue( companyId, out var ids ))
				return Array.Empty<T>();
			IEnumerable<T> result = ids.Select( id => Cache[id] );
			if (!getDeleted)
			{
				result = result.Where(e => !e.IsDeleted);
			}
			return result;
		}
	}
}
