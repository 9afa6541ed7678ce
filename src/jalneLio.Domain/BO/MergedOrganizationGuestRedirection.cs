/*
 * Entity linking its id to an OrganizationId, mapped with a caller-assigned id; DALs registers a
 * cached DAL for it.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO
{
	public class MergedOrganizationGuestRedirection : IEntity
	{
		public virtual Guid Id { get; set; }

		public virtual Guid OrganizationId { get; set; }
	}

	public class MergedOrganizationGuestRedirectionMap : ClassMapping<MergedOrganizationGuestRedirection>
	{
		public MergedOrganizationGuestRedirectionMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.OrganizationId);
		}
	}
}
