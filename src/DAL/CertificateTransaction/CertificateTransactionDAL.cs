/*
 * Caches certificate transactions. Each reindex rebuilds a per-company list of creation dates, and
 * cached entries created before CachingStartDate are reported as old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.BO.CertificateTransaction;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
	public class CertificateTransactionDAL : ShortDAL<CachedCertificateTransaction, CertificateTransaction>
	{
		protected override void ReindexCustom()
		{
			base.ReindexCustom();
			// Example: entries for companies 3, 3 and 5 give {3: [two dates], 5: [one date]}. The
			// whole dictionary is replaced, not merged.
			EntityDatesByCompany = Cache.Values
				.GroupBy(e => e.CompanyId)
				.ToDictionary(g => g.Key, g => g.Select(e => e.CreatedOn).ToList());
		}

		protected override IReadOnlyList<Guid> GetOldEntitiesIds()
		{
			return Cache.Values.Where(x => x.CreatedOn < CachingStartDate).Select(x => x.Id).ToList();
		}

		internal CertificateTransactionDAL(ISessionManager sessionManager, IPartialConsistencyManager<CertificateTransaction, CachedCertificateTransaction> consistencyManager)
			: base(sessionManager, Repositories.CertificateTransaction, consistencyManager)
		{
		}

		protected override void Reindex()
		{
			ReindexCustom();
		}
	}
}
