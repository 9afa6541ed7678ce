using System;

using NHibernate;
using NHibernate.Type;

namespace jalneLio.Common.Hibernate.DAL
{
	/// <summary>
	/// Слушатель изменений сущностей в сессиях <see cref="HibernateSessionManager"/>; по умолчанию ничего не делает.
	/// </summary>
	public abstract class EmptySessionNotificationListener
	{
		public virtual void OnSaveOrUpdate(ISession session, object entity, Guid id, object[] currentState, object[] previousState, string[] propertyNames, IType[] types)
		{
		}

		public virtual void OnDelete(ISession session, object entity, Guid id)
		{
		}
	}
}
