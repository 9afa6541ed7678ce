/*
 * Gives each test its own SQLite database file in a new temporary folder, maps the domain and test
 * assemblies' exported types with NHibernate, and starts the DALs over the resulting session
 * manager. Derived tests write rows with Save, which runs InTransaction, and then query through
 * the DALs. Dispose deletes the folder afterwards.
 */
using System;
using System.IO;

using jalneLio.Common.Hibernate.DAL;
using jalneLio.Domain.BO;
using jalneLio.Domain.DAL;

using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalneLio.Domain.Tests
{
	/// <summary>
	/// A fresh SQLite database with DALs started over it, as a caller starts them.
	/// </summary>
	public abstract class TestDatabase : IDisposable
	{
		/// <summary>
		/// Each instance gets a new Guid with no hyphens in the folder name, so no two tests share
		/// a database file.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "jalneLio-tests-" + Guid.NewGuid().ToString("N"));

		protected HibernateSessionManager SessionManager { get; }

		protected TestDatabase()
		{
			// The folder has to exist before SQLite can create test.db inside it.
			Directory.CreateDirectory(folder);
			var configuration = new Configuration().DataBaseIntegration(db =>
			{
				db.ConnectionString = $"Data Source={Path.Combine(folder, "test.db")}";
				db.Driver<SQLite20Driver>();
				db.Dialect<SQLiteDialect>();
			});
			var mapper = new ModelMapper();
			mapper.AddMappings(typeof(Network).Assembly.GetExportedTypes());
			mapper.AddMappings(typeof(TestDatabase).Assembly.GetExportedTypes());
			// Only types that the two AddMappings calls registered are compiled into the mapping.
			configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
			SessionManager = new HibernateSessionManager(configuration);
			// DALs is reached through static members, so each constructor re-points it at this
			// database, and parallel test runs are turned off for the assembly above.
			DALs.Initialize(SessionManager);
		}

		protected void InTransaction(Action<ISession> action)
		{
			// The session is disposed once the transaction has run.
			using (var session = SessionManager.OpenSession())
				SessionManager.RunInTransaction(session, "Test", () => action(session));
		}

		protected void Save(params object[] entities)
		{
			InTransaction(session =>
			{
				foreach (var entity in entities)
					session.Save(entity);
			});
		}

		public void Dispose()
		{
			// The recursive delete removes test.db together with the folder.
			Directory.Delete(folder, true);
		}
	}
}
