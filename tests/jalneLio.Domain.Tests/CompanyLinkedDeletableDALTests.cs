/*
 * Tests a company-linked DAL over logically deleted rows. Its company lookups leave deleted rows
 * out unless the caller asks for them, and a change saved in a transaction reaches those lookups
 * on the next read.
 */
using System;
using System.Linq;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.DALV2;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

using Xunit;

namespace jalneLio.Domain.Tests
{
	// A caller's own logically deletable, company-linked entity and the DAL it builds on CompanyLinkedDeletableDAL.

	public class Coupon : IEntity, ICompanyIdLinkedEntity, ILogicallyDeletableReadonly
	{
		public virtual Guid Id { get; set; }

		public virtual short CompanyId { get; set; }

		public virtual bool IsDeleted { get; set; }
	}

	public class CouponMap : ClassMapping<Coupon>
	{
		public CouponMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.CompanyId);
			Property(e => e.IsDeleted);
		}
	}

	/// <summary>
	/// Filled by projecting Coupon's properties by name, so these property names must match
	/// Coupon's.
	/// </summary>
	public class CachedCoupon : CachedEntity<Coupon>, ICompanyIdLinkedEntity, ILogicallyDeletableReadonly
	{
		public short CompanyId { get; set; }

		public bool IsDeleted { get; set; }
	}

	public class CouponDAL : CompanyLinkedDeletableDAL<CachedCoupon, Coupon>
	{
		public CouponDAL(ISessionManager sessionManager, ICacheConsistencyManager<Coupon, CachedCoupon> consistencyManager)
			: base(sessionManager, new CouponRepository(), consistencyManager)
		{
		}

		/// <summary>
		/// Has no members; the DAL only keeps it and passes it to the update callback.
		/// </summary>
		private class CouponRepository : IReadonlyRepository<Coupon>
		{
		}
	}

	public class CompanyLinkedDeletableDALTests : TestDatabase
	{
		[Fact]
		public void DeletedRowsAreLeftOutUnlessAsked()
		{
			// Registering the manager as a listener makes it receive every entity save, update and
			// delete, and every transaction end, from sessions opened afterwards.
			var manager = new TransactionSubscribedManager<Coupon, CachedCoupon>(true);
			SessionManager.AddListener(manager);
			var dal = new CouponDAL(SessionManager, manager);
			var live = new Coupon { Id = Guid.NewGuid(), CompanyId = 1 };
			var deleted = new Coupon { Id = Guid.NewGuid(), CompanyId = 1, IsDeleted = true };
			// Company 2 has only a deleted row, so it exists only when deleted rows are counted.
			var onlyDeleted = new Coupon { Id = Guid.NewGuid(), CompanyId = 2, IsDeleted = true };
			Save(live, deleted, onlyDeleted);

			Assert.Equal(live.Id, dal.GetByCompanyId(1, false).Single().Id);
			// Asking for deleted rows gives both company 1 rows: the live one and the deleted one.
			Assert.Equal(2, dal.GetByCompanyId(1, true).Count);
			Assert.Equal(live.Id, dal.GetByCompanyIdAsArray(1, false).Single().Id);
			Assert.Equal(2, dal.GetByCompanyIdAsArray(1, true).Length);
			Assert.Equal(live.Id, dal.GetByCompanyIdAsDictionary(1, false).Keys.Single());
			Assert.Equal(2, dal.GetByCompanyIdAsDictionary(1, true).Count);
			Assert.Empty(dal.GetByCompanyId(2, false));
			Assert.True(dal.ExistsByCompanyId(2, true));
			Assert.False(dal.ExistsByCompanyId(2, false));

			// A logical delete is an update, so the row stays cached and drops out of only the
			// non-deleted results.
			InTransaction(session => session.Get<Coupon>(live.Id).IsDeleted = true);
			Assert.Empty(dal.GetByCompanyIdAsArray(1, false));
			Assert.Equal(2, dal.GetByCompanyIdAsArray(1, true).Length);
		}
	}
}
