/*
 * Static holders of read-only repositories, one per cached entity type, plus the query extensions
 * that cache update scopes apply. ReadonlyRepository declares nothing beyond its interface and
 * serves only as the typed instance handed to DAL constructors.
 */
using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.BO;
using jalneLio.Domain.BO.GuestCategory;
using jalneLio.Domain.BO.MarketingCampaign;

using NHibernate;
using NHibernate.Criterion;

using CertificateTransactionEntity = jalneLio.Domain.BO.CertificateTransaction.CertificateTransaction;

namespace jalneLio.Domain.DAL
{
	/// <summary>
	/// Хранилища сущностей, которые кешируют DAL, и расширения запросов к ним.
	/// </summary>
	public static class Repositories
	{
		/// <summary>
		/// Each repository is created once, when the class is first used, and shared by all
		/// callers.
		/// </summary>
		public static IReadonlyRepository<Network> Network { get; } = new ReadonlyRepository<Network>();

		public static IReadonlyRepository<MergedOrganizationGuestRedirection> MergedOrganizationGuestRedirection { get; } = new ReadonlyRepository<MergedOrganizationGuestRedirection>();

		public static IReadonlyRepository<BizSetting> BizSetting { get; } = new ReadonlyRepository<BizSetting>();

		public static IReadonlyRepository<MarketingCampaignActionConditionBinding> MarketingCampaignActionConditionBinding { get; } = new ReadonlyRepository<MarketingCampaignActionConditionBinding>();

		public static IReadonlyRepository<MarketingCampaignAction> MarketingCampaignAction { get; } = new ReadonlyRepository<MarketingCampaignAction>();

		public static IReadonlyRepository<MarketingCampaignActionCondition> MarketingCampaignActionCondition { get; } = new ReadonlyRepository<MarketingCampaignActionCondition>();

		public static IReadonlyRepository<CertificateTransactionEntity> CertificateTransaction { get; } = new ReadonlyRepository<CertificateTransactionEntity>();

		public static IReadonlyRepository<ChangeGuestCategoryTransaction> ChangeGuestCategoryTransaction { get; } = new ReadonlyRepository<ChangeGuestCategoryTransaction>();

		/// <summary>
		/// Добавляет в запрос соединения, нужные проекции кешированной сущности.
		/// Строки кешей этой библиотеки читают только собственные столбцы сущности, так что запрос остается прежним.
		/// </summary>
		public static IQueryOver<T, T> ApplyCachedEntityJoins<T>(this IQueryOver<T, T> query) where T : class, IEntity
		{
			return query;
		}

		/// <summary>
		/// Оставляет в запросе строки компании <paramref name="companyId"/>.
		/// </summary>
		public static IQueryOver<T, T> FilterByLinkedCompanyId<T>(this IQueryOver<T, T> query, short companyId) where T : class, ICompanyIdLinkedEntity
		{
			// Filters by the property name CompanyId as a string, so it works for any mapped type
			// that has it; example: companyId 3 adds the condition CompanyId = 3, which
			// IdBasedCacheWriteLockScopeByCompanyId applies on top of its id list.
			return query.Where(Restrictions.Eq(nameof(ICompanyIdLinkedEntity.CompanyId), companyId));
		}

		/// <summary>
		/// Private type: only the static properties above create instances.
		/// </summary>
		private class ReadonlyRepository<T> : IReadonlyRepository<T> where T : class
		{
		}
	}
}
