/*
 * Network entity holding a company's network name, mapped with caller-assigned ids; the example
 * program looks it up by company and by name.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO
{
	public class Network : IEntity
	{
		public virtual Guid Id { get; set; }

		public virtual short CompanyId { get; set; }

		public virtual string Name { get; set; }
	}

	public class NetworkMap : ClassMapping<Network>
	{
		public NetworkMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.CompanyId);
			Property(e => e.Name);
		}
	}
}
