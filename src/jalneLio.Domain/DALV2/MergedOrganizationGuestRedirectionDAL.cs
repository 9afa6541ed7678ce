/*
 * Indexes cached merged-organization guest redirections by OrganizationId, rebuilding that index
 * from the cache in Reindex. It serves lookups of entities, ids or existence for one organization,
 * each under EnterReadMode.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Resto.Framework.Common;
using jalneLio.Domain.BO;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
	public class MergedOrganizationGuestRedirectionDAL : DAL<CachedMergedOrganizationGuestRedirection, MergedOrganizationGuestRedirection>
	{
		/// <summary>
		/// Organization id to redirection ids. Organizations without any redirection have no key.
		/// </summary>
		private Dictionary<System.Guid, List<System.Guid>> OrganizationIdIndex = new Dictionary<System.Guid, List<System.Guid>>();

		internal MergedOrganizationGuestRedirectionDAL(ISessionManager sessionManager, ICacheConsistencyManager<MergedOrganizationGuestRedirection, CachedMergedOrganizationGuestRedirection> consistencyManager) : base(sessionManager, Repositories.MergedOrganizationGuestRedirection, consistencyManager)
		{
		}

		protected override void Reindex()
		{
			// Replaced wholesale from Cache.Values; for example, redirections R1 and R2 of
			// organization O become {O: [R1, R2]}. ReindexCustom follows so it sees this index.
			OrganizationIdIndex = Cache.Values.GroupBy(e => e.OrganizationId).ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());
			ReindexCustom();
		}

		[PublicAPI]
		public ISet<CachedMergedOrganizationGuestRedirection> GetAllByOrganizationId(System.Guid key)
		{
			// The deferred Cache[id] lookups are forced by ToHashSetOrEmpty before the read-mode
			// scope ends.
			using (EnterReadMode())
				return GetAllByOrganizationIdAsEnumerable(key).ToHashSetOrEmpty();
		}

		public ISet<CachedMergedOrganizationGuestRedirection> GetAllByOrganizationId(System.Guid key, System.Func<CachedMergedOrganizationGuestRedirection, bool> filter)
		{
			// Where throws ArgumentNullException for a null filter.
			using (EnterReadMode())
				return GetAllByOrganizationIdAsEnumerable(key).Where(filter).ToHashSetOrEmpty();
		}

		private IEnumerable<CachedMergedOrganizationGuestRedirection> GetAllByOrganizationIdAsEnumerable(System.Guid key)
		{
			if (!OrganizationIdIndex.TryGetValue(key, out var ids))
				return System.Array.Empty<CachedMergedOrganizationGuestRedirection>();

			return ids.Select(id => Cache[id]);
		}

		[PublicAPI]
		public ICollection<System.Guid> GetAllIdsByOrganizationId(System.Guid key)
		{
			using (EnterReadMode())
			{
				// An unknown organization gives an empty array rather than null.
				if (!OrganizationIdIndex.TryGetValue(key, out var ids))
					return System.Array.Empty<System.Guid>();

				return ids;
			}
		}

		[PublicAPI]
		public bool ExistsByOrganizationId(System.Guid key)
		{
			using (EnterReadMode())
				return OrganizationIdIndex.ContainsKey(key);
		}
	}
}
