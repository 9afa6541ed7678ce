/*
 * Keeps a company-number index over a cached entity set, so entities, their ids, counts and
 * existence can be looked up per company without scanning the whole cache. Reindex lets the base
 * class rebuild its cache first. It then regroups every cached entity by CompanyId into
 * EntitiesByCompanyId and finally calls ReindexCustom for subclass indexes. Each public lookup
 * takes the read mode from EnterReadMode and fully materializes its result inside that scope,
 * because GetEnumerableByCompanyId is lazy and reads Cache only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;

using Resto.Framework.Common;

namespace jalneLio.Domain.DALV2
{	
	public abstract class CompanyLinkedDAL<T, TBase> : DAL<T, TBase> where T : CachedEntity<TBase>, ICompanyIdLinkedEntity where TBase : class, IEntity
	{
		/// <summary>
		/// Maps a company number to the ids of its cached entities. A key exists only if at least
		/// one entity had that CompanyId at the last Reindex, because grouping creates no empty
		/// groups. The whole map is replaced on each Reindex rather than edited in place.
		/// </summary>
		protected Dictionary<short, List<Guid>> EntitiesByCompanyId = new Dictionary<short, List<Guid>>();

		protected CompanyLinkedDAL(ISessionManager sessionManager, IReadonlyRepository<TBase> baseRepository, ICacheConsistencyManager<TBase, T> consistencyManager) : base(sessionManager, baseRepository, consistencyManager) {}

		protected override void Reindex()
		{
			base.Reindex();
			// Runs after base.Reindex so it sees the refreshed Cache. Example: cached A and B with
			// CompanyId 3 and C with CompanyId 5 give {3: [A, B], 5: [C]}.
			EntitiesByCompanyId = Cache.Values.GroupBy( e => e.CompanyId ).ToDictionary( g => g.Key, g => g.Select( e => e.Id ).ToList() );
			ReindexCustom();
		}

		public ISet<T> GetByCompanyId( short companyId )
		{
			using (EnterReadMode())
			{				
				return GetEnumerableByCompanyId( companyId ).ToHashSetOrEmpty();
			}
		}

		public ISet<T> GetByCompanyId( short companyId, Func<T, bool> filter )
		{
			using (EnterReadMode())
			{
				return GetEnumerableByCompanyId( companyId ).Where( filter ).ToHashSetOrEmpty();
			}
		}
		
		public T[] GetByCompanyIdAsArray( short companyId )
		{
			using (EnterReadMode())
			{
				return GetEnumerableByCompanyId( companyId ).ToArray();
			}
		}

		public T[] GetByCompanyIdAsArray( short companyId, Func<T, bool> filter )
		{
			using (EnterReadMode())
			{
				return GetEnumerableByCompanyId( companyId ).Where( filter ).ToArray();
			}
		}

		/// <summary>
		/// An unknown company yields an empty array. Otherwise each id is resolved through Cache
		/// only when the sequence is enumerated, so callers must enumerate while still inside the
		/// read mode.
		/// </summary>
		protected IEnumerable<T> GetEnumerableByCompanyId( short companyId )
		{
			if (!EntitiesByCompanyId.TryGetValue( companyId, out var ids ))
				return Array.Empty<T>();
			return ids.Select( id => Cache[id] );
		}

		public ICollection<Guid> GetIdsByCompanyId( short companyId )
		{
			using (EnterReadMode())
			{
				if (!EntitiesByCompanyId.TryGetValue( companyId, out var ids ))
					return Array.Empty<Guid>();
				// Returns a copy so callers cannot change the index list.
				return ids.ToList();
			}
		}

		public Guid[] GetIdsByCompanyIdAsArray( short companyId )
		{
			using (EnterReadMode())
			{
				if (!EntitiesByCompanyId.TryGetValue( companyId, out var ids ))
					return Array.Empty<Guid>();
				return ids.ToArray();
			}
		}

		public bool ExistsByCompanyId( short companyId )
		{
			using (EnterReadMode())
			{
				// True only when the company had at least one cached entity at the last
				// regrouping.
				return EntitiesByCompanyId.ContainsKey( companyId );
			}
		}

		public int GetCountByCompanyId( short companyId )
		{
			using (EnterReadMode())
			{
				if (!EntitiesByCompanyId.TryGetValue( companyId, out var ids ))
					return 0;
				return ids.Count;
			}
		}
	}
}
