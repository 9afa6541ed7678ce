/*
 * Tests that inserts, updates and deletes committed through the session manager show up in the
 * Network DAL cache on the next read. A rolled-back transaction must leave the cache untouched,
 * and a change made in an internal transaction must count only once its main transaction commits.
 */
using System;

using jalneLio.Domain.BO;
using jalneLio.Domain.DAL;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class ConsistencyTests : TestDatabase
	{
		private readonly Network network = new Network { Id = Guid.NewGuid(), CompanyId = 1, Name = "Old" };

		/// <summary>
		/// Saving and then reading loads the cache before each test, so every test starts from a
		/// filled cache.
		/// </summary>
		public ConsistencyTests()
		{
			Save(network);
			Assert.NotNull(DALs.Network.TryGetById(network.Id));
		}

		[Fact]
		public void InsertUpdateAndDeleteReachTheCacheOnTheNextRead()
		{
			var added = new Network { Id = Guid.NewGuid(), CompanyId = 2, Name = "Added" };
			Save(added);
			Assert.Equal(added.Id, DALs.Network.GetByName("Added").Id);

			InTransaction(session => session.Get<Network>(network.Id).Name = "New");
			Assert.Equal("New", DALs.Network.GetByCompanyId(1).Name);
			Assert.False(DALs.Network.ExistsByName("Old"));

			InTransaction(session => session.Delete(session.Get<Network>(added.Id)));
			Assert.Null(DALs.Network.TryGetById(added.Id));
			Assert.False(DALs.Network.ExistsByCompanyId(2));
		}

		[Fact]
		public void RolledBackTransactionLeavesTheCacheAsItWas()
		{
			var cached = DALs.Network.TryGetById(network.Id);
			var added = new Network { Id = Guid.NewGuid(), CompanyId = 2, Name = "Added" };

			// Flush sends the insert and update to the database inside the transaction; after the
			// rollback, the cache must still hold the same object it held before.
			Assert.Throws<InvalidOperationException>(() => InTransaction(session =>
			{
				session.Save(added);
				session.Get<Network>(network.Id).Name = "New";
				session.Flush();
				throw new InvalidOperationException("Rollback");
			}));

			Assert.Null(DALs.Network.TryGetById(added.Id));
			Assert.Same(cached, DALs.Network.TryGetById(network.Id));
		}

		[Fact]
		public void InternalTransactionCountsWithItsMainOne()
		{
			var added = new Network { Id = Guid.NewGuid(), CompanyId = 2, Name = "Added" };

			InTransaction(session =>
			{
				// The internal transaction commits no database transaction, so the DAL, reading
				// through its own session, sees the row only after the main transaction commits.
				SessionManager.RunInTransaction(session, "Internal", () => session.Save(added));
				Assert.Null(DALs.Network.TryGetById(added.Id));
			});

			Assert.Equal("Added", DALs.Network.TryGetById(added.Id).Name);
		}
	}
}
