/*
 * Caches guest-category change transactions. Each reindex replaces a map from company id to the
 * creation dates of that company's cached entries, and old entries are those created before
 * CachingStartDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.BO.GuestCategory;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
	public class ChangeGuestCategoryTransactionDAL : ShortDAL<CachedChangeGuestCategoryTransaction, ChangeGuestCategoryTransaction>
	{
		protected override void ReindexCustom()
		{
			base.ReindexCustom();
			EntityDatesByCompany = Cache.Values
				.GroupBy(e => e.CompanyId)
				.ToDictionary(g => g.Key, g => g.Select(e => e.CreatedOn).ToList());
		}

		protected override IReadOnlyList<Guid> GetOldEntitiesIds()
		{
			// The comparison is strict, so an entry created exactly at CachingStartDate is not
			// counted as old.
			return Cache.Values.Where(x => x.CreatedOn < CachingStartDate).Select(x => x.Id).ToList();
		}

		internal ChangeGuestCategoryTransactionDAL(ISessionManager sessionManager, IPartialConsistencyManager<ChangeGuestCategoryTransaction, CachedChangeGuestCategoryTransaction> consistencyManager)
			: base(sessionManager, Repositories.ChangeGuestCategoryTransaction, consistencyManager)
		{
		}

		protected override void Reindex()
		{
			ReindexCustom();
		}
	}
}
