/*
 * Static registry that wires every DAL to one HibernateSessionManager. Initialize builds each DAL
 * with a consistency manager and registers that manager as a session listener, so entity changes
 * and transaction endings reach it. Marketing campaign actions and conditions each get one shared
 * manager, and each company's DAL receives a proxy to it keyed by company id. DALsByCompany
 * creates those per-company DALs on demand. GetCachedEntityProjection supplies the projection that
 * cache update queries use to fill row types.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using jalneLio.Common.Hibernate.DAL;
using jalneLio.Domain.BO;
using jalneLio.Domain.BO.GuestCategory;
using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Domain.DALV2;

using NHibernate.Criterion;

using CertificateTransactionEntity = jalneLio.Domain.BO.CertificateTransaction.CertificateTransaction;

namespace jalneLio.Domain.DAL
{
	/// <summary>
	/// Реестр DAL. Перед обращением к ним вызывается <see cref="Initialize"/>.
	/// </summary>
	public static class DALs
	{
		/// <summary>
		/// Сколько последних дней держат кеши транзакций.
		/// </summary>
		private const int TransactionsDaysToCache = 7;

		/// <summary>
		/// Null until Initialize runs; Initialize is the only place that sets these properties.
		/// </summary>
		public static NetworkDAL Network { get; private set; }

		public static MergedOrganizationGuestRedirectionDAL MergedOrganizationGuestRedirection { get; private set; }

		public static BizSettingDAL BizSetting { get; private set; }

		public static MarketingCampaignActionConditionBindingDAL MarketingCampaignActionConditionBinding { get; private set; }

		public static CertificateTransactionDAL CertificateTransaction { get; private set; }

		public static ChangeGuestCategoryTransactionDAL ChangeGuestCategoryTransaction { get; private set; }

		/// <summary>
		/// DAL, у которых свой кеш для каждой компании.
		/// </summary>
		public static class ByCompany
		{
			public static DALsByCompany<MarketingCampaignActionDAL> Action { get; internal set; }

			public static DALsByCompany<MarketingCampaignActionConditionDAL> Condition { get; internal set; }
		}

		/// <summary>
		/// Создает DAL над базой <paramref name="sessionManager"/> и подписывает их менеджеры согласованности на ее изменения.
		/// </summary>
		public static void Initialize(HibernateSessionManager sessionManager)
		{
			Network = new NetworkDAL(sessionManager, Listen(sessionManager, new TransactionSubscribedManager<Network, CachedNetwork>(true)));
			MergedOrganizationGuestRedirection = new MergedOrganizationGuestRedirectionDAL(sessionManager,
				Listen(sessionManager, new TransactionSubscribedManager<MergedOrganizationGuestRedirection, CachedMergedOrganizationGuestRedirection>(true)));
			BizSetting = new BizSettingDAL(sessionManager, Listen(sessionManager, new TransactionSubscribedManager<BizSetting, CachedBizSetting>(true)));
			MarketingCampaignActionConditionBinding = new MarketingCampaignActionConditionBindingDAL(sessionManager,
				Listen(sessionManager, new TransactionSubscribedManager<MarketingCampaignActionConditionBinding, CachedMarketingCampaignActionConditionBinding>(true)));
			// Transaction DALs use a manager driven by CreatedOn and TransactionsDaysToCache (7)
			// instead of the subscription-based manager used above.
			CertificateTransaction = new CertificateTransactionDAL(sessionManager, Listen(sessionManager,
				new CreatedOnPartialConsistencyManager<CertificateTransactionEntity, CachedCertificateTransaction>(TransactionsDaysToCache, true, e => e.CreatedOn)));
			ChangeGuestCategoryTransaction = new ChangeGuestCategoryTransactionDAL(sessionManager, Listen(sessionManager,
				new CreatedOnPartialConsistencyManager<ChangeGuestCategoryTransaction, CachedChangeGuestCategoryTransaction>(TransactionsDaysToCache, true, e => e.CreatedOn)));

			// Only this shared manager is registered as a listener; per-company DALs receive
			// proxies keyed by company id that refer to it, so creating a company's DAL adds no
			// listener.
			var actionManager = Listen(sessionManager, new ConsistencyByCompanyIdManager<MarketingCampaignAction, CachedMarketingCampaignAction>(true));
			// The factory runs when a company id is first requested through DALsByCompany.
			ByCompany.Action = new DALsByCompany<MarketingCampaignActionDAL>(companyId => new MarketingCampaignActionDAL(sessionManager,
				new ConsistencyByKeyProxyManager<MarketingCampaignAction, CachedMarketingCampaignAction, short>(companyId, actionManager)));
			var conditionManager = Listen(sessionManager, new ConsistencyByCompanyIdManager<MarketingCampaignActionCondition, CachedMarketingCampaignActionCondition>(true));
			ByCompany.Condition = new DALsByCompany<MarketingCampaignActionConditionDAL>(companyId => new MarketingCampaignActionConditionDAL(sessionManager,
				new ConsistencyByKeyProxyManager<MarketingCampaignActionCondition, CachedMarketingCampaignActionCondition, short>(companyId, conditionManager)));
		}

		/// <summary>
		/// Проекция каждого изменяемого свойства кешированного типа под псевдонимом, равным его имени.
		/// </summary>
		public static IProjection GetCachedEntityProjection(Type cachedType)
		{
			// Example: for CachedNetwork, the writable CompanyId, Name and inherited Id each
			// become Projections.Property(name) with the same alias, which AliasToBean writes back
			// into a CachedNetwork; read-only properties are skipped.
			var projections = Projections.ProjectionList();
			foreach (var property in cachedType.GetProperties().Where(p => p.CanWrite))
				projections.Add(Projections.Property(property.Name), property.Name);
			return projections;
		}

		/// <summary>
		/// Returns the manager it registers, so Initialize can pass it straight to a constructor;
		/// the constraint matches AddListener's.
		/// </summary>
		private static TManager Listen<TManager>(HibernateSessionManager sessionManager, TManager manager)
			where TManager : EmptySessionNotificationListener, ITransactionNotificationListener
		{
			sessionManager.AddListener(manager);
			return manager;
		}

		/// <summary>
		/// DAL по идентификатору компании; DAL компании создается при первом обращении.
		/// </summary>
		public class DALsByCompany<TDAL>
		{
			/// <summary>
			/// Threads may ask for a company at the same time; GetOrAdd can then call create more
			/// than once for one id, but only one result is stored and returned to all of them.
			/// </summary>
			private readonly ConcurrentDictionary<short, TDAL> dals = new ConcurrentDictionary<short, TDAL>();
			private readonly Func<short, TDAL> create;

			internal DALsByCompany(Func<short, TDAL> create)
			{
				this.create = create;
			}

			/// <summary>
			/// Example: the first ByCompany.Action[1] builds a MarketingCampaignActionDAL with a
			/// proxy keyed by 1; later calls with 1 return that same instance.
			/// </summary>
			public TDAL this[short companyId] => dals.GetOrAdd(companyId, create);
		}
	}
}
