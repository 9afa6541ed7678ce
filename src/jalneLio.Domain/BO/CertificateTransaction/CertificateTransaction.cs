/*
 * Certificate transaction entity with a company and a creation time, mapped with caller-assigned
 * ids; DALs gives its CreatedOn to a consistency manager set up with a seven-day window.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO.CertificateTransaction
{
	public class CertificateTransaction : IEntity
	{
		public virtual Guid Id { get; set; }

		public virtual short CompanyId { get; set; }

		public virtual DateTime CreatedOn { get; set; }
	}

	public class CertificateTransactionMap : ClassMapping<CertificateTransaction>
	{
		public CertificateTransactionMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.CompanyId);
			Property(e => e.CreatedOn);
		}
	}
}
