/*
 * Cache row types for the DALs, each mirroring the mapped properties of its entity by name.
 * DALs.GetCachedEntityProjection projects every writable property under its own name, and
 * AliasToBean fills the row from those aliases. A property added here must therefore be mapped on
 * the entity with the same name, or the update query cannot project it.
 */
using System;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Domain.BO;
using jalneLio.Domain.BO.GuestCategory;
using jalneLio.Domain.BO.MarketingCampaign;

namespace jalneLio.Domain.DAL
{
	// Строки кешей DAL: свойства с теми же именами, что у отображенных свойств сущности.

	public class CachedNetwork : CachedEntity<Network>
	{
		public short CompanyId { get; set; }

		public string Name { get; set; }
	}

	public class CachedMergedOrganizationGuestRedirection : CachedEntity<MergedOrganizationGuestRedirection>
	{
		public Guid OrganizationId { get; set; }
	}

	public class CachedBizSetting : CachedEntity<BizSetting>
	{
		public string Name { get; set; }

		public string JsonValue { get; set; }
	}

	public class CachedMarketingCampaignActionConditionBinding : CachedEntity<MarketingCampaignActionConditionBinding>, ICompanyIdLinkedEntity
	{
		public short CompanyId { get; set; }

		public Guid MarketingCampaignId { get; set; }
	}

	/// <summary>
	/// ICompanyIdLinkedEntity here satisfies the constraint that
	/// IdBasedCacheWriteLockScopeByCompanyId places on its row type; the condition row below does
	/// the same.
	/// </summary>
	public class CachedMarketingCampaignAction : CachedEntity<MarketingCampaignAction>, ICompanyIdLinkedEntity
	{
		public short CompanyId { get; set; }

		public Guid? BindingId { get; set; }
	}

	public class CachedMarketingCampaignActionCondition : CachedEntity<MarketingCampaignActionCondition>, ICompanyIdLinkedEntity
	{
		public short CompanyId { get; set; }

		public Guid? BindingId { get; set; }
	}

	public class CachedCertificateTransaction : CachedEntity<BO.CertificateTransaction.CertificateTransaction>
	{
		public short CompanyId { get; set; }

		public DateTime CreatedOn { get; set; }
	}

	public class CachedChangeGuestCategoryTransaction : CachedEntity<ChangeGuestCategoryTransaction>
	{
		public short CompanyId { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
