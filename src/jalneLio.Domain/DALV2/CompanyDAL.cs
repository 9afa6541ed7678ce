namespace jalneLio.Domain.DALV2
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Brarovo.Common;

	using jalneLio.Common;
	using jalneLio.Common.Domain.DAL;
	using jalneLio.Common.Exceptions;
	using jalneLio.Common.Http;
	using jalneLio.Common.Http.ServerExceptionHttpError;
	using jalneLio.Domain.BO;

	using DAL = jalneLio.Domain.DAL.DALs;

	/// <summary> Контекст управления объектами типа <see cref="jalneLio.Domain.BO.Organization"/>. </summary>
	public class CompanyDAL
	{
		/// <summary>
		/// A network wins over an organization. The organization is looked up only when no network
		/// has this company id.
		/// </summary>
		public Guid? TryGetOrganizationOrNetworkIdByCompany(ICompany company)
		{
			var network = DAL.Network.TryGetByCompanyId(company.Id);
			if (network != null)
			{
				return network.Id;
			}

			// SingleOrDefault throws if several organizations share the company id. If there is
			// none, it returns null.
			var organization = DAL.Organization.GetAllByCompanyId(company.Id).SingleOrDefault();
			return organization?.Id;
		}

		public Guid GetOrganizationOrNetworkIdByCompany(ICompany company)
		{
			// Throws KeyNotFoundException when the company is neither a network nor has an
			// organization.
			var id = TryGetOrganizationOrNetworkIdByCompany(company) ??
				throw new KeyNotFoundException(string.Format("No company with Id {0} found", company.Id));

			return id;
		}

		public Guid? TryGetOrganizationOrNetworkIdByCompanyId(short companyId)
		{
			var network = DAL.Network.TryGetByCompanyId(companyId);
			if (network != null)
			{
				return network.Id;
			}

			var organization = DAL.Organization.GetAllByCompanyId(companyId).SingleOrDefault();
			return organization?.Id;
		}

		/// <summary>
		/// Получить id организации для выбранной компании.<br/>
		/// Если переданный <paramref name="companyId"/> указывает на сеть, то вернет null.
		/// </summary>
		/// <returns>Id организации или null, если сеть с таким id не найдена, а организацию вернуть не удается</returns>
		public Guid? TryGetOrganizationIdOrNullForNetwork(short companyId)
		{
			// A non-null network id means the company is a network. Null is returned then, so null
			// alone does not mean "not found".
			var networkId = TryGetNetworkId(companyId);
			if (networkId != null)
			{
				return null;
			}

			var organization = DAL.Organization.GetAllByCompanyId(companyId).SingleOrDefault();
			return organization?.Id;
		}

		/// <summary>
		/// Получить id сети для выбранной компании
		/// </summary>
		/// <returns>Id сети или null, если сеть не найдена</returns>
		public Guid? TryGetNetworkId(short companyId)
		{
			var network = DAL.Network.TryGetByCompanyId(companyId);
			return network?.Id;
		}

		public Guid GetOrganizationOrNetworkIdByCompanyId(short companyId)
		{
			var id = TryGetOrganizationOrNetworkIdByCompanyId(companyId) ??
				throw new KeyNotFoundException($"No company with Id {companyId} found");
			return id;
		}

		public short? TryGetIdByOrganizationOrNetworkId(Guid organizationOrNetworkId)
		{
			var network = DAL.Network.TryGetById(organizationOrNetworkId);
			if (network != null)
			{
				return network.CompanyId;
			}

			var organization = DAL.Organization.TryGetById(organizationOrNetworkId);
			return organization?.CompanyId;
		}

		public short GetIdByOrganizationOrNetworkId(Guid organizationOrNetworkId)
		{
			// Same order as TryGetIdByOrganizationOrNetworkId: network first, then organization.
			// Throws CommonKeyNotFoundException, not KeyNotFoundException.
			var id = DAL.Network.TryGetById(organizationOrNetworkId)?.CompanyId
				     ?? DAL.Organization.TryGetById(organizationOrNetworkId)?.CompanyId
				     ?? throw new CommonKeyNotFoundException($"No organization/network with Id {organizationOrNetworkId} found");
			return id;
		}

		public ICompany GetByOrganizationOrNetworkId(Guid organizationOrNetworkId)
		{
			var companyId = GetIdByOrganizationOrNetworkId(organizationOrNetworkId);
			// Only the company id is resolved here, and the link is built from it.
			return new CompanyLink(companyId);
		}

		public string TryGetCompanyName(short companyId)
		{
			// The network name takes precedence. Null when neither a network nor an organization
			// exists.
			var name = DAL.Network.TryGetByCompanyId(companyId)?.Name ?? DAL.Organization.GetAllByCompanyId(companyId).SingleOrDefault()?.Name;
			return name;
		}

		public bool IsNetwork(short companyId)
		{
			var network = DAL.Network.TryGetByCompanyId(companyId);
			var isNetwork = network != null;
			return isNetwork;
		}

		/// <summary>
		/// Получить режим использования масок гостевых категорий
		/// </summary>
		/// <remarks>
		/// Принадлежит ли маска компании или ее пэт-родителю - не имеет значения.
		/// </remarks>
		public GuestCategoryMasksUsage GetGuestCategoryMasksUsage(short companyId)
		{
			var usage = DAL.PatternOrganizationLink.GetPatternOrganizationOrDefaultByCompanyId(companyId).GuestCategoryMasksUsage;
			return usage;
		}

		/// <summary>
		/// Использует ли компания маски гостевых категорий
		/// </summary>
		public bool UsesGuestCategoryMasks(short companyId)
		{
			var usage = GetGuestCategoryMasksUsage(companyId);
			// ConvertingToLinks also counts as using masks.
			return (usage == GuestCategoryMasksUsage.Enabled || usage == GuestCategoryMasksUsage.ConvertingToLinks);
		}

		/// <summary>
		/// Использует ли компания поэтапный пересчет счетчиков продаж и отмен на документах продаж.
		/// </summary>
		public bool UsesStagedCounterRecalculate(short companyId)
		{
			// Any missing level of AdvancedSettings counts as false.
			var usesStagedRecalc = DAL.PatternOrganizationLink.GetPatternOrganizationOrDefaultByCompanyId(companyId).AdvancedSettings?.RecalculateCounters?.UseStagedRecalculate ?? false;
			return usesStagedRecalc;
		}
	}
}
