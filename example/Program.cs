/*
 * Runs the domain library end to end against a fresh SQLite file. It builds an NHibernate
 * configuration from the exported mappings, creates the session manager and the DAL registry, and
 * saves sample rows in one named transaction. It then reads those rows back through the cached
 * DALs. A second transaction renames the network, and the last read goes through the network DAL
 * again after that change was flushed and reported to the listeners that DALs.Initialize
 * registered.
 */
using System;
using System.IO;

using jalneLio.Common.Hibernate.DAL;
using jalneLio.Domain.BO;
using jalneLio.Domain.BO.CertificateTransaction;
using jalneLio.Domain.BO.MarketingCampaign;
using jalneLio.Domain.DAL;

using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;

namespace jalneLio.Domain.Example
{
	/// <summary>
	/// Starts the library as its callers do, writes a few rows in named transactions and prints what the DALs answer.
	/// Argument: the folder for the SQLite database file (a new temporary folder when none is given).
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			// Without an argument a new folder is made under the temp path, named with a GUID in N
			// format (32 hex digits, no dashes), so separate runs do not share a database.
			var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "jalneLio-example-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			var databaseFile = Path.Combine(folder, "loyalty.db");
			// File.Delete does nothing when the file is missing; deleting an existing one makes
			// each run start empty, and SchemaUpdate in the session manager then creates the
			// tables.
			File.Delete(databaseFile);

			var configuration = new Configuration().DataBaseIntegration(db =>
			{
				db.ConnectionString = $"Data Source={databaseFile}";
				db.Driver<SQLite20Driver>();
				db.Dialect<SQLiteDialect>();
			});
			var mapper = new ModelMapper();
			// Every exported type of the domain assembly is offered to the mapper; the
			// ClassMapping classes among them, such as NetworkMap, supply the mappings.
			mapper.AddMappings(typeof(Network).Assembly.GetExportedTypes());
			configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());

			// Must come before DALs.Initialize: the constructor updates the schema and builds the
			// session factory, and Initialize then adds the DAL consistency managers as its
			// listeners.
			var sessionManager = new HibernateSessionManager(configuration);
			// OpenSession hands the same listener list to each new interceptor, so every session
			// opened after this call notifies the managers registered here.
			DALs.Initialize(sessionManager);

			// CompanyId is a short throughout the model, so the constant is declared as one.
			const short companyId = 1;
			var campaignId = Guid.NewGuid();
			var network = new Network { Id = Guid.NewGuid(), CompanyId = companyId, Name = "Coffee Houses" };
			// The binding points at campaignId; the action and condition below point back to it
			// through BindingId.
			var binding = new MarketingCampaignActionConditionBinding { Id = Guid.NewGuid(), CompanyId = companyId, MarketingCampaignId = campaignId };
			var certificateTransaction = new CertificateTransaction { Id = Guid.NewGuid(), CompanyId = companyId, CreatedOn = DateTime.Now };
			// All six rows are saved together; their ids are set here because the shown mappings
			// use the Assigned generator.
			var rows = new object[]
			{
				network,
				new BizSetting { Id = Guid.NewGuid(), Name = "PublicApi.CreateOrUpdateCustomerWaitLockTimeoutSeconds", JsonValue = "5" },
				binding,
				new MarketingCampaignAction { Id = Guid.NewGuid(), CompanyId = companyId, BindingId = binding.Id },
				new MarketingCampaignActionCondition { Id = Guid.NewGuid(), CompanyId = companyId, BindingId = binding.Id },
				certificateTransaction
			};
			// This is the outermost RunInTransaction on the session, so it opens and commits a
			// database transaction and then calls AfterMainCommit on each transaction listener.
			using (var session = sessionManager.OpenSession())
				sessionManager.RunInTransaction(session, "Example.Setup", () => Array.ForEach(rows, row => session.Save(row)));

			Console.WriteLine($"Database: {databaseFile}");
			Console.WriteLine($"Network of company {companyId}: {DALs.Network.GetByCompanyId(companyId).Name}");
			Console.WriteLine($"Network named '{network.Name}': company {DALs.Network.GetByName(network.Name).CompanyId}");
			// The setting is stored as JSON text, here the number 5.
			Console.WriteLine($"Customer lock timeout setting: {DALs.BizSetting.GetCreateOrUpdateCustomerWaitLockTimeout()}");
			// Actions and conditions come back through out parameters as lookups keyed by binding
			// id, which the loop indexes with each binding's Id.
			var bindings = DALs.MarketingCampaignActionConditionBinding.GetBindingsWithActionsAndConditionsByMarketingCampaign(companyId, campaignId, out var actions, out var conditions);
			foreach (var cachedBinding in bindings)
				Console.WriteLine($"Campaign binding {cachedBinding.Id}: {actions[cachedBinding.Id].Length} action(s), {conditions[cachedBinding.Id].Length} condition(s)");
			// TryGetById first lets the consistency manager update the cache through
			// EnterReadMode, then looks the id up; an id not in the cache gives null.
			Console.WriteLine($"Certificate transaction {certificateTransaction.Id}: created {DALs.CertificateTransaction.TryGetById(certificateTransaction.Id).CreatedOn:yyyy-MM-dd HH:mm:ss}");

			// A new session and a new main transaction: the change to the loaded Network is
			// flushed at commit, and the interceptor reports it to the listeners through
			// OnFlushDirty.
			using (var session = sessionManager.OpenSession())
				sessionManager.RunInTransaction(session, "Example.Rename", () => session.Get<Network>(network.Id).Name = "Coffee Houses and Bakeries");
			// This read goes through EnterReadMode, which updates the cache first whenever the
			// network consistency manager reports UpdateRequired.
			Console.WriteLine($"Network of company {companyId} after renaming: {DALs.Network.GetByCompanyId(companyId).Name}");
		}
	}
}
