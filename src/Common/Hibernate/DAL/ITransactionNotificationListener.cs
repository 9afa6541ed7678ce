/*
 * Callbacks RunInTransaction makes on each listener when a main or internal transaction ends,
 * committed or rolled back.
 */
using NHibernate;

namespace jalneLio.Common.Hibernate.DAL
{
	public interface ITransactionNotificationListener
	{
		void AfterMainCommit(ISession session, TransactionContext context);

		void AfterMainRollback(ISession session, TransactionContext context);

		void AfterInternalCommit(ISession session, TransactionContext context);

		void AfterInternalRollback(ISession session, TransactionContext context);
	}
}
