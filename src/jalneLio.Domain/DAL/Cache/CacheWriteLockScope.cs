using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using jalneLio.Common;
using jalneLio.Common.Domain.BO.DB;
using jalneLio.Common.Domain.DAL;
using jalneLio.Common.Logging;
using jalneLio.Domain.DAL;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Resto.Framework.Common;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Имплементирует работу с блокировкой интерфейса <see cref="IDisposable"/> писателя записи кеша.
	/// Управляет исключающей блокировкой, инкапсулируя так же логгирование времени и извлечения данных.
	/// </summary>
	/// <typeparam name="TBase">Базовый тип объекта хранения родительского DAL.<para/>
	/// Базовый тип <typeparamref name="TBase"/> должен уметь отвечать за проекции кешированной сущности
	/// через <see cref="DALs.GetCachedEntityProjection(Type)" /> для создания экземпляра
	/// <typeparamref name="TCached"/>.
	/// </typeparam>
	public class CacheWriteLockScope<TBase, TCached> : IDisposable
		where TBase : class, IEntity
		where TCached : CachedEntity<TBase>
	{
		/// <summary>
		/// This scope never enters the lock itself. The caller must already hold the write lock,
		/// because Dispose only exits it.
		/// </summary>
		private readonly ReaderWriterLockSlim lockObj;
		private readonly bool logLockTime;
		private readonly long startAtTicks;

		private static ILog logger;
		private const string LogExecutionTimeTemplate = "{message} {executionTime}";

		/// <summary>
		/// Получает признак необходимости получения обновленных данных из базы для кеширования выполнения в процессе жизни этого экземпляра объекта.
		/// </summary>
		public virtual bool? UpdateRequired => true;

		/// <summary>
		/// startAtTicks comes from the caller, so the logged hold time starts wherever the caller
		/// took it. Without logLockTime it stays 0 and is never read.
		/// </summary>
		public CacheWriteLockScope(ReaderWriterLockSlim lockObj, bool logLockTime = false, long startAtTicks = 0)
		{
			this.lockObj = lockObj;
			if (logLockTime)
			{
				this.logLockTime = true;
				this.startAtTicks = startAtTicks;
			}
		}

		/// <summary>
		/// Извлекает сущности для кеширования из базы данных.<para/>
		/// Результатом являются: словарь извлеченных сущностей и признак
		/// того, что при последующей работе уже не требуется их обновлять.
		/// </summary>
		/// <param name="repository">Сыро́е хранилище сущности.</param>
		/// <param name="session">Сессия для извлечения данных из хранилища сущностей.</param>
		/// <returns>Словарь извлеченных сущностей и признак того, что при последующей работе уже не требуется их обновлять.</returns>
		/// <inheritdoc cref="DAL{TCached, TBase}.ExecuteUpdate(Func{IReadonlyRepository{TBase}, ISession, ValueTuple{IDictionary{Guid, TCached}, bool}})"/>.
		public virtual (IDictionary<Guid, TCached> entities, bool done) GetUpdatedEntities(IReadonlyRepository<TBase> repository, ISession session)
		{
			// Reads every row of TBase, with the cached-entity joins and projection, into TCached
			// objects.
			var query = session.QueryOver<TBase>();
			query.ApplyCachedEntityJoins<TBase>();
			var result = query
				.Select(DALs.GetCachedEntityProjection(typeof(TCached)))
				.TransformUsing(Transformers.AliasToBean<TCached>())
				.ReadOnly()
				.List<TCached>();
			// ToDictionary throws if the query yields the same Id twice. done is always true, so
			// one call loads everything needed.
			return (result.ToDictionary(e => e.Id, be => be), true);
		}

		public void Dispose()
		{
			// The lock is released before logging, so building the log message does not lengthen
			// the hold.
			lockObj.ExitWriteLock();

			if (logLockTime)
			{
				var elapsedTimeMilliseconds = TimeSpanUtils.GetTimePassedInMilliseconds(startAtTicks, SystemTime.UtcNow.Ticks);
				logger ??= BraratroBizLogManager.GetLogger(GetType(), "DALsCache");
				logger.Debug(LogExecutionTimeTemplate, $"{typeof(TCached).Name} DAL: Write lock was held for {elapsedTimeMilliseconds} ms.", elapsedTimeMilliseconds);
			}
		}
	}
}
