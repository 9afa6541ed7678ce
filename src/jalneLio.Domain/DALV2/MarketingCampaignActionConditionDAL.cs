/*
 * Serves marketing campaign action conditions from the cache, looked up by binding id through an
 * in-memory index. Reindex rebuilds that index and the company index from the cached values. Every
 * public lookup runs inside EnterReadMode. Each lookup resolves the binding id to a list of
 * condition ids, then fetches each condition from Cache by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Framework.Common;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
    public class MarketingCampaignActionConditionDAL : CompanyLinkedDAL<CachedMarketingCampaignActionCondition, MarketingCampaignActionCondition>
    {
        /// <summary>
        /// Maps each binding id to the ids of the cached conditions that carry it. Reindex replaces
        /// the whole dictionary rather than editing it in place.
        /// </summary>
        private Dictionary<Guid?, List<Guid>> BindingIdIndex = new Dictionary<Guid?, List<Guid>>();

        internal MarketingCampaignActionConditionDAL(ISessionManager sessionManager,
            ICacheConsistencyManager<MarketingCampaignActionCondition, CachedMarketingCampaignActionCondition> consistencyManager)
            : base(sessionManager, Repositories.MarketingCampaignActionCondition, consistencyManager)
        {
        }

        /// <summary>
        /// Groups the cached values to build both indexes, then runs ReindexCustom. For example,
        /// conditions 1 and 2 with binding A and condition 3 with binding B give A→[1,2] and B→[3].
        /// </summary>
        protected override void Reindex()
        {
            BindingIdIndex = Cache.Values.GroupBy(e => e.BindingId)
                .ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());

            EntitiesByCompanyId = Cache.Values.GroupBy(e => e.CompanyId)
                .ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());

            ReindexCustom();
        }

        public ISet<CachedMarketingCampaignActionCondition> GetAllByBindingId(Guid key)
        {
            using (EnterReadMode())
            {
                return GetAllByBindingIdAsEnumerable(key).ToHashSetOrEmpty();
            }
        }

        public ISet<CachedMarketingCampaignActionCondition> GetAllByBindingId(Guid key, Func<CachedMarketingCampaignActionCondition, bool> filter)
        {
            using (EnterReadMode())
            {
                return GetAllByBindingIdAsEnumerable(key).Where(filter).ToHashSetOrEmpty();
            }
        }

        /// <summary>
        /// The result is lazy, so the Cache lookups run only when it is enumerated. The public
        /// callers therefore materialize it while still inside the read-mode block.
        /// </summary>
        private IEnumerable<CachedMarketingCampaignActionCondition> GetAllByBindingIdAsEnumerable(Guid key)
        {
            if (!BindingIdIndex.TryGetValue(key, out var ids))
            {
                return Array.Empty<CachedMarketingCampaignActionCondition>();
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
                // Hands back the list stored in the index itself, not a copy.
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
        /// Binding ids missing from the index get no entry in the result. A binding whose
        /// conditions all fail the filter gets an empty array. A null filter keeps every condition.
        /// </summary>
        public Dictionary<Guid, CachedMarketingCampaignActionCondition[]> GetAllByBindingIds(IEnumerable<Guid> bindingIds, Func<CachedMarketingCampaignActionCondition, bool> filter = null)
        {
            var result = new Dictionary<Guid, CachedMarketingCampaignActionCondition[]>();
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
                        .Where(condition => filter == null || filter(condition))
                        .ToArray();
                }
                return result;
            }
        }
    }
}
