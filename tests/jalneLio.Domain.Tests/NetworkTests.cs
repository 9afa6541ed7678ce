/*
 * Checks that the network and merged-organization guest-redirection DALs, started by the base
 * class over an empty SQLite file, find rows saved through a session. Each test saves a decoy row
 * that has other keys, so a lookup passes only if it picks the right row.
 */
using System;

using jalneLio.Domain.BO;
using jalneLio.Domain.DAL;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class NetworkTests : TestDatabase
	{
		[Fact]
		public void NetworkIsFoundByCompanyIdNameAndId()
		{
			var network = new Network { Id = Guid.NewGuid(), CompanyId = 7, Name = "North" };
			Save(network, new Network { Id = Guid.NewGuid(), CompanyId = 8, Name = "South" });

			Assert.Equal(network.Id, DALs.Network.GetByCompanyId(7).Id);
			Assert.Equal(network.Id, DALs.Network.GetByName("North").Id);
			Assert.Equal("North", DALs.Network.TryGetById(network.Id).Name);
			// No saved network has company id 9, so the Try form gives null here, whereas the Get
			// form below throws InvalidOperationException for an unknown name.
			Assert.Null(DALs.Network.TryGetByCompanyId(9));
			Assert.Throws<InvalidOperationException>(() => DALs.Network.GetByName("West"));
		}

		[Fact]
		public void GuestRedirectionsAreFoundByOrganizationId()
		{
			var organizationId = Guid.NewGuid();
			var first = new MergedOrganizationGuestRedirection { Id = Guid.NewGuid(), OrganizationId = organizationId };
			var second = new MergedOrganizationGuestRedirection { Id = Guid.NewGuid(), OrganizationId = organizationId };
			Save(first, second, new MergedOrganizationGuestRedirection { Id = Guid.NewGuid(), OrganizationId = Guid.NewGuid() });

			// Assert.Equal compares the two sequences in order, so the two ids must come back in
			// the order they were saved, and the third row, under another organization, must be
			// left out.
			Assert.Equal(new[] { first.Id, second.Id }, DALs.MergedOrganizationGuestRedirection.GetAllIdsByOrganizationId(organizationId));
			Assert.Empty(DALs.MergedOrganizationGuestRedirection.GetAllByOrganizationId(Guid.NewGuid()));
		}
	}
}
