using System;
using System.Collections.Generic;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;

using NHibernate;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Держит в памяти строки сущности <typeparamref name="TBase"/> в виде <typeparamref name="T"/> с индексами наследника.
	/// Перед чтением обновляет кеш, если этого требует менеджер согласованности.
	/// </summary>
	public abstract class DAL<T, TBase> where T : CachedEntity<TBase> where TBase : class, IEntity
	{
		private readonly ISessionManager sessionManager;
		private readonly IReadonlyRepository<TBase> baseRepository;

		protected Dictionary<Guid, T> Cache { get; private set; } = new Dictionary<Guid, T>();

		protected ICacheConsistencyManager<TBase, T> ConsistencyManager { get; }

		protected DAL(ISessionManager sessionManager, IReadonlyRepository<TBase> baseRepository, ICacheConsistencyManager<TBase, T> consistencyManager)
		{
			this.sessionManager = sessionManager;
			this.baseRepository = baseRepository;
			ConsistencyManager = consistencyManager;
		}

		/// <summary>
		/// Перестраивает индексы по <see cref="Cache"/> после его обновления.
		/// </summary>
		protected virtual void Reindex()
		{
		}

		/// <summary>
		/// Дополнительная обработка кеша наследником после перестроения индексов.
		/// </summary>
		protected virtual void ReindexCustom()
		{
		}

		public T TryGetById(Guid id)
		{
			using (EnterReadMode())
				return Cache.TryGetValue(id, out var value) ? value : null;
		}

		/// <summary>
		/// Обновляет кеш, пока менеджер согласованности этого требует, и входит в режим чтения кеша.
		/// </summary>
		protected CacheReadLockScope EnterReadMode()
		{
			while (ConsistencyManager.UpdateRequired)
			{
				using (ConsistencyManager.GetUpgradableReadLock())
				{
					if (!ConsistencyManager.UpdateRequired)
						break;

					using (var scope = ConsistencyManager.GetWriteLock())
						ExecuteUpdate(scope.GetUpdatedEntities);
				}
			}

			return ConsistencyManager.GetReadLock();
		}

		/// <summary>
		/// Применяет к кешу сущности, извлеченные <paramref name="getUpdatedEntities"/>: полный набор заменяет кеш,
		/// неполный дополняет его, а идентификатор без значения удаляется из кеша.
		/// </summary>
		protected void ExecuteUpdate(Func<IReadonlyRepository<TBase>, ISession, (IDictionary<Guid, T> entities, bool done)> getUpdatedEntities)
		{
			using (var session = sessionManager.OpenSession())
			{
				var (entities, done) = getUpdatedEntities(baseRepository, session);
				if (done)
				{
					Cache = new Dictionary<Guid, T>(entities);
				}
				else
				{
					foreach (var pair in entities)
					{
						if (pair.Value == null)
							Cache.Remove(pair.Key);
						else
							Cache[pair.Key] = pair.Value;
					}
				}

				Reindex();

				if (!ConsistencyManager.IsVerified)
					ConsistencyManager.Verify(session, Cache.Count);
			}
		}
	}
}
