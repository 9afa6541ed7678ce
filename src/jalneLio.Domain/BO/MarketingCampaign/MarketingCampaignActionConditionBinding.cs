/*
 * Binding entity that ties a marketing campaign to actions and conditions, which refer to it by
 * BindingId; it belongs to a company and is mapped with caller-assigned ids.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO.MarketingCampaign
{
	public class MarketingCampaignActionConditionBinding : IEntity
	{
		public virtual Guid Id { get; set; }

		public virtual short CompanyId { get; set; }

		public virtual Guid MarketingCampaignId { get; set; }
	}

	public class MarketingCampaignActionConditionBindingMap : ClassMapping<MarketingCampaignActionConditionBinding>
	{
		public MarketingCampaignActionConditionBindingMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.CompanyId);
			Property(e => e.MarketingCampaignId);
		}
	}
}
