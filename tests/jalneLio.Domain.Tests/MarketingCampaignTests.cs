/*
 * Tests the marketing campaign DALs. Bindings are looked up with their company's actions and
 * conditions, and action DALs are kept one per company. Tests cover filtered and unfiltered
 * lookups, a change that refreshes only the affected company's cache, and a reset that must wait
 * while a writer holds the company.
 */
using System;
using System.Linq;
using System.Threading;

using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Domain.DAL;
using jalneLio.Domain.DALV2;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class MarketingCampaignTests : TestDatabase
	{
		private readonly Guid campaignId = Guid.NewGuid();
		private readonly Guid otherCampaignId = Guid.NewGuid();
		private readonly MarketingCampaignActionConditionBinding binding;
		private readonly MarketingCampaignActionConditionBinding otherBinding;
		private readonly MarketingCampaignAction action;

		public MarketingCampaignTests()
		{
			binding = new MarketingCampaignActionConditionBinding { Id = Guid.NewGuid(), CompanyId = 1, MarketingCampaignId = campaignId };
			otherBinding = new MarketingCampaignActionConditionBinding { Id = Guid.NewGuid(), CompanyId = 1, MarketingCampaignId = otherCampaignId };
			action = new MarketingCampaignAction { Id = Guid.NewGuid(), CompanyId = 1, BindingId = binding.Id };
			// Company 1 gets one action on each binding and one condition on the first binding;
			// company 2 gets an action whose binding id matches no saved binding.
			Save(binding, otherBinding, action,
				new MarketingCampaignAction { Id = Guid.NewGuid(), CompanyId = 1, BindingId = otherBinding.Id },
				new MarketingCampaignActionCondition { Id = Guid.NewGuid(), CompanyId = 1, BindingId = binding.Id },
				new MarketingCampaignAction { Id = Guid.NewGuid(), CompanyId = 2, BindingId = Guid.NewGuid() });
		}

		[Fact]
		public void BindingsComeWithTheirCompanysActionsAndConditions()
		{
			// Actions and conditions come back grouped by binding id.
			var bindings = DALs.MarketingCampaignActionConditionBinding.GetBindingsWithActionsAndConditionsByMarketingCampaign(1, campaignId, out var actions, out var conditions);
			Assert.Equal(binding.Id, bindings.Single().Id);
			Assert.Equal(action.Id, actions[binding.Id].Single().Id);
			Assert.Single(conditions[binding.Id]);

			var byCampaign = DALs.MarketingCampaignActionConditionBinding.GetBindingsWithActionsAndConditionsByMarketingCampaigns(
				1, new[] { campaignId, otherCampaignId }, out actions, out conditions, actionFilter: a => a.Id != action.Id);
			Assert.Equal(2, byCampaign.Count);
			Assert.Empty(actions[binding.Id]);
			Assert.Single(actions[otherBinding.Id]);
			Assert.False(conditions.ContainsKey(otherBinding.Id));

			// Each company's DAL holds only that company's rows, so the DAL for company 1 counts
			// none for company 2.
			Assert.Equal(2, DALs.ByCompany.Action[1].GetCountByCompanyId(1));
			Assert.Equal(0, DALs.ByCompany.Action[1].GetCountByCompanyId(2));
			Assert.Single(DALs.ByCompany.Action[2].GetByCompanyId(2));
			// The short type name is the last segment of the dotted name.
			Assert.Equal("Discount", DALs.ByCompany.Action[1].GetTypeNameShort("jalneLio.Actions.Discount"));
		}

		[Fact]
		public void ChangeToOneCompanysActionsRefreshesOnlyThatCompanysDAL()
		{
			// Kept so the test can check by reference that company 2's cache is not rebuilt.
			var untouched = DALs.ByCompany.Action[2].GetByCompanyIdAsArray(2).Single();
			Assert.Single(DALs.ByCompany.Action[1].GetAllByBindingId(binding.Id));

			var added = new MarketingCampaignAction { Id = Guid.NewGuid(), CompanyId = 1, BindingId = binding.Id };
			Save(added);
			InTransaction(session => session.Delete(session.Get<MarketingCampaignAction>(action.Id)));

			var refreshed = DALs.ByCompany.Action[1].GetAllByBindingId(binding.Id).Single();
			Assert.Equal(added.Id, refreshed.Id);
			// The action saved for company 1 never appears in company 2's DAL.
			Assert.Null(DALs.ByCompany.Action[2].TryGetById(added.Id));
			Assert.Same(untouched, DALs.ByCompany.Action[2].GetByCompanyIdAsArray(2).Single());
		}

		[Fact]
		public void ResetKeepsReadersOutWhileAWriterHoldsTheCompany()
		{
			// The manager is built directly and not registered as a listener; the write lock for
			// company 1 is taken on the test thread.
			var manager = new ConsistencyByCompanyIdManager<MarketingCampaignAction, CachedMarketingCampaignAction>(true);
			var writer = manager.GetWriteLock(1);
			manager.Reset(1);
			manager.ResetAll();

			// While the writer holds company 1, the reader gets no read lock within 300 ms, and
			// gets it once the writer is released.
			var reader = new Thread(() => manager.GetReadLock(1).Dispose());
			reader.Start();
			Assert.False(reader.Join(300));
			writer.Dispose();
			Assert.True(reader.Join(5000));
			// The resets leave company 1 marked as needing an update.
			Assert.True(manager.IsUpdateRequired(1));
		}
	}
}
