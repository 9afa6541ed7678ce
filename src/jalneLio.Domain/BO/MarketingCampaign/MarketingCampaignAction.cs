/*
 * Campaign action entity tied to a company and optionally to a condition binding through
 * BindingId, mapped with caller-assigned ids; DALs serves it through a separate DAL for each
 * company.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO.MarketingCampaign
{
	public class MarketingCampaignAction : IEntity, ICompanyIdLinkedEntity
	{
		public virtual Guid Id { get; set; }

		public virtual short CompanyId { get; set; }

		public virtual Guid? BindingId { get; set; }
	}

	public class MarketingCampaignActionMap : ClassMapping<MarketingCampaignAction>
	{
		public MarketingCampaignActionMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.CompanyId);
			Property(e => e.BindingId);
		}
	}
}
