/*
 * Keeps an in-memory index from marketing campaign id to the ids of its action-condition bindings,
 * rebuilds it from the cache on each Reindex, and answers lookups by one or many campaigns through
 * it. Every index read happens inside EnterReadMode, so the ids and the Cache entries they point
 * to are read within the same scope. The combined methods first resolve bindings here, then pass
 * their binding ids to the company's Action and Condition DALs. Those results come back through
 * out parameters alongside the bindings.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Resto.Framework.Common;
using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.DAL;
using MarketingCampaignActionConditionBinding = jalneLio.Domain.BO.MarketingCampaign.MarketingCampaignActionConditionBinding;

namespace jalneLio.Domain.DALV2
{
	public class MarketingCampaignActionConditionBindingDAL : CompanyLinkedDAL<CachedMarketingCampaignActionConditionBinding, MarketingCampaignActionConditionBinding>
	{
		/// <summary>
		/// Campaign id to binding ids. A campaign with no bindings has no key, which
		/// ExistsByMarketingCampaignId reports as false and the lookups treat as empty.
		/// </summary>
		private Dictionary<System.Guid, List<System.Guid>> MarketingCampaignIdIndex = new Dictionary<System.Guid, List<System.Guid>>();

		internal MarketingCampaignActionConditionBindingDAL(ISessionManager sessionManager, ICacheConsistencyManager<MarketingCampaignActionConditionBinding, CachedMarketingCampaignActionConditionBinding> consistencyManager) : base(sessionManager, Repositories.MarketingCampaignActionConditionBinding, consistencyManager)
		{
		}

		/// <summary>
		/// Rebuilds both indexes from scratch by grouping the cached entities. For example,
		/// bindings A and B of campaign X and C of campaign Y give {X: [A, B], Y: [C]}. The
		/// dictionaries are replaced rather than edited, and ReindexCustom runs last so it sees the
		/// fresh indexes.
		/// </summary>
		protected override void Reindex()
		{
			MarketingCampaignIdIndex = Cache.Values.GroupBy(e => e.MarketingCampaignId).ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());
			// The base-class per-company index, built the same way but grouped by CompanyId.
			EntitiesByCompanyId = Cache.Values.GroupBy(e => e.CompanyId).ToDictionary(g => g.Key, g => g.Select(e => e.Id).ToList());

			ReindexCustom();
		}

		[PublicAPI]
		public ISet<CachedMarketingCampaignActionConditionBinding> GetAllByMarketingCampaignId(System.Guid key)
		{
			// ToHashSetOrEmpty materialises the deferred Select inside the read-mode scope, so
			// every Cache[id] lookup happens before the scope is disposed.
			using (EnterReadMode())
				return GetAllByMarketingCampaignIdAsEnumerable(key).ToHashSetOrEmpty();
		}

		public ISet<CachedMarketingCampaignActionConditionBinding> GetAllByMarketingCampaignId(System.Guid key, System.Func<CachedMarketingCampaignActionConditionBinding, bool> filter)
		{
			// The filter runs on each binding before the set is built. Where throws
			// ArgumentNullException for a null filter, so callers must pass one.
			using (EnterReadMode())
				return GetAllByMarketingCampaignIdAsEnumerable(key).Where(filter).ToHashSetOrEmpty();
		}

		/// <summary>
		/// Returns a lazy sequence that callers must enumerate while still in read mode, as both
		/// GetAllByMarketingCampaignId overloads do.
		/// </summary>
		private IEnumerable<CachedMarketingCampaignActionConditionBinding> GetAllByMarketingCampaignIdAsEnumerable(System.Guid key)
		{
			if (!MarketingCampaignIdIndex.TryGetValue(key, out var ids))
				return System.Array.Empty<CachedMarketingCampaignActionConditionBinding>();

			return ids.Select(id => Cache[id]);
		}

		[PublicAPI]
		public ICollection<System.Guid> GetAllIdsByMarketingCampaignId(System.Guid key)
		{
			using (EnterReadMode())
			{
				// An unknown campaign yields an empty array rather than null; otherwise the id
				// list held by the index is returned.
				if (!MarketingCampaignIdIndex.TryGetValue(key, out var ids))
					return System.Array.Empty<System.Guid>();

				return ids;
			}
		}

		[PublicAPI]
		public bool ExistsByMarketingCampaignId(System.Guid key)
		{
			using (EnterReadMode())
				return MarketingCampaignIdIndex.ContainsKey(key);
		}

		public HashSet<System.Guid> GetAllIdsByMarketingCampaignIds(IEnumerable<System.Guid> mcIds)
		{
			using (EnterReadMode())
			{
				// A HashSet, so repeated campaign ids in mcIds add nothing twice; unknown campaign
				// ids are skipped.
				var result = new HashSet<System.Guid>();
				foreach (var mcId in mcIds)
				{
					if (MarketingCampaignIdIndex.TryGetValue(mcId, out var ids))
						result.AddRange(ids);
				}
				return result;
			}
		}

		public ISet<CachedMarketingCampaignActionConditionBinding> GetBindingsWithActionsAndConditionsByMarketingCampaign(short companyId, System.Guid mcId, out Dictionary<System.Guid, CachedMarketingCampaignAction[]> actions, out Dictionary<System.Guid, CachedMarketingCampaignActionCondition[]> conditions, System.Func<CachedMarketingCampaignAction, bool> actionFilter = null, System.Func<CachedMarketingCampaignActionCondition, bool> conditionFilter = null)
		{
			// The bindings are read under their own read-mode scope. The Action and Condition
			// lookups run after that scope closes, each given the same binding ids, and a null
			// filter is passed straight through.
			var bindings = GetAllByMarketingCampaignId(mcId);
			actions = DALs.ByCompany.Action[companyId].GetAllByBindingIds(bindings.Select(binding => binding.Id), actionFilter);
			conditions = DALs.ByCompany.Condition[companyId].GetAllByBindingIds(bindings.Select(binding => binding.Id), conditionFilter);
			return bindings;
		}

		public Dictionary<System.Guid, List<CachedMarketingCampaignActionConditionBinding>> GetBindingsWithActionsAndConditionsByMarketingCampaigns(
			short companyId,
			IEnumerable<System.Guid> mcIds,
			out Dictionary<System.Guid, CachedMarketingCampaignAction[]> actions,
			out Dictionary<System.Guid, CachedMarketingCampaignActionCondition[]> conditions,
			System.Func<CachedMarketingCampaignAction, bool> actionFilter = null,
			System.Func<CachedMarketingCampaignActionCondition, bool> conditionFilter = null,
			System.Func<CachedMarketingCampaignActionConditionBinding, bool> bindingFilter = null)
		{
			// Binding filtering happens here, so only ids of bindings that pass bindingFilter
			// reach the action and condition lookups.
			var bindingsByMcId = GetBindingsByMarketingCampaigns(mcIds, bindingFilter);
			// Flattened to a List once, so both downstream lookups enumerate the same ids without
			// walking the dictionary again.
			var bindingIds = bindingsByMcId.Values.SelectMany(bindings => bindings.Select(binding => binding.Id)).ToList();

			actions = DALs.ByCompany.Action[companyId].GetAllByBindingIds(bindingIds, actionFilter);
			conditions = DALs.ByCompany.Condition[companyId].GetAllByBindingIds(bindingIds, conditionFilter);

			return bindingsByMcId;
		}

		/// <summary>
		/// Builds the whole result under one read-mode scope. A campaign absent from the index gets
		/// no entry, but one whose bindings all fail bindingFilter gets an empty list. A repeated
		/// campaign id overwrites its entry with the same content, and a null bindingFilter keeps
		/// every binding.
		/// </summary>
		public Dictionary<System.Guid, List<CachedMarketingCampaignActionConditionBinding>> GetBindingsByMarketingCampaigns(
			IEnumerable<System.Guid> mcIds,
			System.Func<CachedMarketingCampaignActionConditionBinding, bool> bindingFilter = null)
		{
			var result = new Dictionary<System.Guid, List<CachedMarketingCampaignActionConditionBinding>>();
			using (EnterReadMode())
			{
				foreach (var mcId in mcIds)
				{
					if (MarketingCampaignIdIndex.TryGetValue(mcId, out var ids))
						result[mcId] = ids
							.Select(id => Cache[id])
							.Where(binding => bindingFilter == null || bindingFilter(binding))
							.ToList();
				}
			}
			return result;
		}

		public Dictionary<System.Guid, List<CachedMarketingCampaignActionConditionBinding>> GetBindingsWithActionsByMarketingCampaigns(
			short companyId,
			IEnumerable<System.Guid> mcIds,
			out Dictionary<System.Guid, CachedMarketingCampaignAction[]> actions,
			System.Func<CachedMarketingCampaignAction, bool> actionFilter = null,
			System.Func<CachedMarketingCampaignActionConditionBinding, bool> bindingFilter = null)
		{
			// Same flow as the actions-and-conditions variant, but only the company's Action DAL
			// is queried.
			var bindingsByMcId = GetBindingsByMarketingCampaigns(mcIds, bindingFilter);
			var bindingIds = bindingsByMcId.Values.SelectMany(bindings => bindings.Select(binding => binding.Id)).ToList();

			actions = DALs.ByCompany.Action[companyId].GetAllByBindingIds(bindingIds, actionFilter);

			return bindingsByMcId;
		}

		public Dictionary<System.Guid, List<CachedMarketingCampaignActionConditionBinding>> GetBindingsWithConditionsByMarketingCampaigns(
			short companyId,
			IEnumerable<System.Guid> mcIds,
			out Dictionary<System.Guid, CachedMarketingCampaignActionCondition[]> conditions,
			System.Func<CachedMarketingCampaignActionCondition, bool> conditionFilter = null,
			System.Func<CachedMarketingCampaignActionConditionBinding, bool> bindingFilter = null)
		{
			// Same flow as the actions-and-conditions variant, but only the company's Condition
			// DAL is queried.
			var bindingsByMcId = GetBindingsByMarketingCampaigns(mcIds, bindingFilter);
			var bindingIds = bindingsByMcId.Values.SelectMany(bindings => bindings.Select(binding => binding.Id)).ToList();

			conditions = DALs.ByCompany.Condition[companyId].GetAllByBindingIds(bindingIds, conditionFilter);

			return bindingsByMcId;
		}

		public Dictionary<System.Guid, CachedMarketingCampaignAction[]> GetActionsByMarketingCampaigns(
			short companyId,
			IEnumerable<System.Guid> mcIds,
			System.Func<CachedMarketingCampaignAction, bool> actionFilter = null)
		{
			// Uses only the deduplicated binding ids and skips loading binding objects, so
			// bindings from different campaigns are merged into one lookup.
			var bindingIds = GetAllIdsByMarketingCampaignIds(mcIds);
			return DALs.ByCompany.Action[companyId].GetAllByBindingIds(bindingIds, actionFilter);
		}

		public Dictionary<System.Guid, CachedMarketingCampaignActionCondition[]> GetConditionsByMarketingCampaigns(
			short companyId,
			IEnumerable<System.Guid> mcIds,
			System.Func<CachedMarketingCampaignActionCondition, bool> conditionFilter = null)
		{
			var bindingIds = GetAllIdsByMarketingCampaignIds(mcIds);
			return DALs.ByCompany.Condition[companyId].GetAllByBindingIds(bindingIds, conditionFilter);
		}
	}
}
