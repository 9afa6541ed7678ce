/*
 * Abstraction DALs use to open NHibernate sessions; HibernateSessionManager implements it.
 */
using NHibernate;

namespace jalneLio.Common.Domain.DAL
{
	public interface ISessionManager
	{
		ISession OpenSession();
	}
}
