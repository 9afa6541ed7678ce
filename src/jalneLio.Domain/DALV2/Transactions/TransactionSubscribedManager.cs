/*
 * Collects the ids of TBase entities that are saved, updated or deleted inside a named main
 * transaction, grouped by transaction name. On commit, that transaction's ids move into
 * EntitiesToUpdate. ChangedEntitiesIdsProvider then drains that bag into a set for the cache
 * update, and RefreshValue queues an id directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Hibernate.DAL;

using NHibernate;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Запоминает идентификаторы сущностей <typeparamref name="TBase"/>, измененных в основной транзакции,
	/// и после ее фиксации отдает их кешу для обновления.
	/// </summary>
	public class TransactionSubscribedManager<TBase, TCached> : BaseTransactionSubscribedManager<TBase, TCached, Guid>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		public TransactionSubscribedManager(bool verificationEnabled) : base(verificationEnabled)
		{
		}

		public override void OnSaveOrUpdate(ISession session, object entity, Guid id, object[] currentState, object[] previousState, string[] propertyNames, NHibernate.Type.IType[] types)
		{
			AddChange(session, entity, id);
		}

		public override void OnDelete(ISession session, object entity, Guid id)
		{
			AddChange(session, entity, id);
		}

		private void AddChange(ISession session, object entity, Guid id)
		{
			// Entities of other types are ignored here, and so are changes made outside a main
			// transaction.
			if (!(entity is TBase))
				return;

			var transactionName = HibernateSessionManager.GetMainTransactionName(session);
			if (string.IsNullOrEmpty(transactionName))
				return;
			ChangesByTransaction.GetOrAdd(transactionName, _ => new ConcurrentBag<Guid>()).Add(id);
		}

		public override void RefreshValue(Guid key) => EntitiesToUpdate.Add(key);

		protected override void AfterCommit(ISession session, string transactionName)
		{
			// TryRemove drops the group, so its ids are handed over at most once. If nothing was
			// recorded for the transaction, there is nothing to queue.
			if (!ChangesByTransaction.TryRemove(transactionName, out var changes))
				return;

			foreach (var id in changes)
				EntitiesToUpdate.Add(id);
		}

		protected override ICollection<Guid> ChangedEntitiesIdsProvider()
		{
			// The set removes duplicates when one id was changed several times or queued twice.
			var result = new HashSet<Guid>();
			while (EntitiesToUpdate.TryTake(out var id))
				result.Add(id);
			return result;
		}
	}
}
