using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Framework.Common;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
    /// <summary>
    /// Cached actions, indexed by binding id and by company id. Both indexes are rebuilt together
    /// in Reindex.
    /// </summary>
    public class MarketingCampaignActionDAL : CompanyLinkedDAL<CachedMarketingCampaignAction, MarketingCampaignAction>
    {
        /// <summary>
        /// Keyed by Guid? because BindingId is nullable. Lookups pass a plain Guid, which converts
        /// to it.
        /// </summary>
        private Dictionary<Guid?, List<Guid>> BindingIdIndex = new Dictionary<Guid?, List<Guid>>();

        internal MarketingCampaignActionDAL(ISessionManager sessionManager,
            ICacheConsistencyManager<MarketingCampaignAction, CachedMarketingCampaignAction> consistencyManager)
            : base(sessionManager, Repositories.MarketingCampaignAction, consistencyManager)
        {
        }

        protected override void Reindex()
        {
            BindingIdIndex = Cache.Values.GroupBy(e => e.BindingId)
                .ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());

            EntitiesByCompanyId = Cache.Values.GroupBy(e => e.CompanyId)
                .ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());
            
            ReindexCustom();
        }

        public ISet<CachedMarketingCampaignAction> GetAllByBindingId(Guid key)
        {
            using (EnterReadMode())
            {
                return GetAllByBindingIdAsEnumerable(key).ToHashSetOrEmpty();
            }
        }

        public ISet<CachedMarketingCampaignAction> GetAllByBindingId(Guid key, Func<CachedMarketingCampaignAction, bool> filter)
        {
            using (EnterReadMode())
            {
                return GetAllByBindingIdAsEnumerable(key).Where(filter).ToHashSetOrEmpty();
            }
        }

        /// <summary>
        /// The caller must hold the read lock and materialize this lazy result before releasing it.
        /// </summary>
        private IEnumerable<CachedMarketingCampaignAction> GetAllByBindingIdAsEnumerable(Guid key)
        {
            if (!BindingIdIndex.TryGetValue(key, out var ids))
            {
                return Array.Empty<CachedMarketingCampaignAction>();
            }
            return ids.Select(id => Cache[id]);
        }

        public ICollection<Guid> GetAllIdsByBindingId(Guid key)
        {
            using (EnterReadMode())
            {
                if (!BindingIdIndex.TryGetValue(key, out var ids))
                {
                    return Array.Empty<Guid>();
                }
                // The index's own list is returned, not a copy.
                return ids;
            }
        }

        public bool ExistsByBindingId(Guid key)
        {
            using (EnterReadMode())
            {
                return BindingIdIndex.ContainsKey(key);
            }
        }

        /// <summary>
        /// Text after the last dot: "A.B.Action" gives "Action". A name without a dot is returned
        /// whole, and null gives null.
        /// </summary>
        public string GetTypeNameShort(string typeName)
        {
            return typeName?.Split('.').Last();
        }

        /// <summary>
        /// Keyed by binding id. Unknown ids are skipped. An id whose actions all fail the filter
        /// maps to an empty array.
        /// </summary>
        public Dictionary<Guid, CachedMarketingCampaignAction[]> GetAllByBindingIds(IEnumerable<Guid> bindingIds, Func<CachedMarketingCampaignAction, bool> filter = null)
        {
            var result = new Dictionary<Guid, CachedMarketingCampaignAction[]>();
            using (EnterReadMode())
            {
                foreach (var bindingId in bindingIds)
                {
                    if (!BindingIdIndex.TryGetValue(bindingId, out var ids))
                    {
                        continue;
                    }
                    result[bindingId] = ids
                        .Select(id => Cache[id])
                        .Where(action => filter == null || filter(action))
                        .ToArray();
                }
                return result;
            }
        }
    }
}
