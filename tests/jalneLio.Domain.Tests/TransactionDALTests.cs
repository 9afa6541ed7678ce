/*
 * Checks that TryGetById on the certificate and guest-category transaction DALs finds rows created
 * within the last few days but returns null for rows thirty days old. A second batch is saved
 * after the first lookups, so the test also checks rows that were added later.
 */
using System;

using jalneLio.Domain.BO.CertificateTransaction;
using jalneLio.Domain.BO.GuestCategory;
using jalneLio.Domain.DAL;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class TransactionDALTests : TestDatabase
	{
		[Fact]
		public void OnlyTransactionsOfTheLastDaysAreCached()
		{
			// The rows are two and thirty days old so they fall on either side of the age limit.
			// Both transaction types get the same pair of ages.
			var recent = new CertificateTransaction { Id = Guid.NewGuid(), CompanyId = 1, CreatedOn = DateTime.Now.AddDays(-2) };
			var old = new CertificateTransaction { Id = Guid.NewGuid(), CompanyId = 1, CreatedOn = DateTime.Now.AddDays(-30) };
			var recentChange = new ChangeGuestCategoryTransaction { Id = Guid.NewGuid(), CompanyId = 1, CreatedOn = DateTime.Now };
			var oldChange = new ChangeGuestCategoryTransaction { Id = Guid.NewGuid(), CompanyId = 1, CreatedOn = DateTime.Now.AddDays(-30) };
			Save(recent, old, recentChange, oldChange);

			Assert.NotNull(DALs.CertificateTransaction.TryGetById(recent.Id));
			Assert.Null(DALs.CertificateTransaction.TryGetById(old.Id));
			Assert.NotNull(DALs.ChangeGuestCategoryTransaction.TryGetById(recentChange.Id));
			Assert.Null(DALs.ChangeGuestCategoryTransaction.TryGetById(oldChange.Id));

			// These rows are saved after the DALs have already answered lookups and belong to
			// company 2. The new recent row must still be found, and the new old row must still be
			// left out.
			var today = new CertificateTransaction { Id = Guid.NewGuid(), CompanyId = 2, CreatedOn = DateTime.Now };
			var alsoOld = new CertificateTransaction { Id = Guid.NewGuid(), CompanyId = 2, CreatedOn = DateTime.Now.AddDays(-30) };
			Save(today, alsoOld);

			Assert.NotNull(DALs.CertificateTransaction.TryGetById(today.Id));
			Assert.Null(DALs.CertificateTransaction.TryGetById(alsoOld.Id));
		}
	}
}
