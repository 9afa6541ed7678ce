using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using jalneLio.Common.Domain.DAL;

using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Type;

namespace jalneLio.Common.Hibernate.DAL
{
	/// <summary>
	/// Открывает сессии над базой, которую задает конфигурация NHibernate, и выполняет в них именованные транзакции.
	/// Транзакция, начатая внутри выполняющейся, - внутренняя; самая внешняя - основная (транзакция базы данных).
	/// Слушатели узнают о каждом сохранении, изменении и удалении сущности и о каждом завершении транзакции.
	/// </summary>
	public class HibernateSessionManager : ISessionManager
	{
		private static readonly ConditionalWeakTable<ISession, List<string>> RunningTransactions = new ConditionalWeakTable<ISession, List<string>>();
		private static long transactionsCount;

		private readonly ISessionFactory sessionFactory;
		private readonly List<EmptySessionNotificationListener> listeners = new List<EmptySessionNotificationListener>();

		/// <param name="configuration">Конфигурация базы данных с отображениями сущностей; недостающие таблицы создаются.</param>
		public HibernateSessionManager(Configuration configuration)
		{
			new SchemaUpdate(configuration).Execute(false, true);
			sessionFactory = configuration.BuildSessionFactory();
		}

		public void AddListener<TListener>(TListener listener) where TListener : EmptySessionNotificationListener, ITransactionNotificationListener
		{
			listeners.Add(listener);
		}

		public ISession OpenSession()
		{
			return sessionFactory.WithOptions().Interceptor(new NotifyingInterceptor(listeners)).OpenSession();
		}

		/// <summary>
		/// Выполняет <paramref name="action"/> в транзакции <paramref name="name"/>: основной, если в сессии нет выполняющейся, иначе внутренней.
		/// При исключении основная транзакция откатывается, и исключение пробрасывается дальше.
		/// </summary>
		public void RunInTransaction(ISession session, string name, Action action)
		{
			var transactionNames = RunningTransactions.GetOrCreateValue(session);
			var transactionName = $"{name}#{Interlocked.Increment(ref transactionsCount)}";
			var isMain = transactionNames.Count == 0;
			var context = new TransactionContext(isMain ? transactionName : transactionNames[0], transactionName, transactionNames.LastOrDefault());

			transactionNames.Add(transactionName);
			var committed = false;
			try
			{
				using (var transaction = isMain ? session.BeginTransaction() : null)
				{
					action();
					transaction?.Commit();
				}
				committed = true;
			}
			finally
			{
				transactionNames.Remove(transactionName);
				foreach (var listener in listeners.OfType<ITransactionNotificationListener>())
				{
					if (isMain && committed)
						listener.AfterMainCommit(session, context);
					else if (isMain)
						listener.AfterMainRollback(session, context);
					else if (committed)
						listener.AfterInternalCommit(session, context);
					else
						listener.AfterInternalRollback(session, context);
				}
			}
		}

		/// <summary>
		/// Имя основной транзакции, выполняющейся в сессии, или null.
		/// </summary>
		public static string GetMainTransactionName(ISession session)
		{
			return RunningTransactions.TryGetValue(session, out var transactionNames) ? transactionNames.FirstOrDefault() : null;
		}

		private class NotifyingInterceptor : EmptyInterceptor
		{
			private readonly IReadOnlyList<EmptySessionNotificationListener> listeners;
			private ISession session;

			public NotifyingInterceptor(IReadOnlyList<EmptySessionNotificationListener> listeners)
			{
				this.listeners = listeners;
			}

			public override void SetSession(ISession session)
			{
				this.session = session;
			}

			public override bool OnSave(object entity, object id, object[] state, string[] propertyNames, IType[] types)
			{
				foreach (var listener in listeners)
					listener.OnSaveOrUpdate(session, entity, (Guid)id, state, null, propertyNames, types);
				return false;
			}

			public override bool OnFlushDirty(object entity, object id, object[] currentState, object[] previousState, string[] propertyNames, IType[] types)
			{
				foreach (var listener in listeners)
					listener.OnSaveOrUpdate(session, entity, (Guid)id, currentState, previousState, propertyNames, types);
				return false;
			}

			public override void OnDelete(object entity, object id, object[] state, string[] propertyNames, IType[] types)
			{
				foreach (var listener in listeners)
					listener.OnDelete(session, entity, (Guid)id);
			}
		}
	}
}
