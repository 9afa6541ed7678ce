using System;
using System.Collections.Generic;
using System.Threading;

using jalneLio.Common.Domain.BO.DB;
using jalneLio.Domain.DAL;

using NHibernate;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// <see cref="IdBasedCacheWriteLockScope{TBase, TCached}"/> в пределах одной компании:
	/// сущность, удаленная или перенесенная в другую компанию, уходит из кеша этой компании.
	/// </summary>
	public class IdBasedCacheWriteLockScopeByCompanyId<TBase, TCached> : IdBasedCacheWriteLockScope<TBase, TCached>
		where TBase : class, IEntity, ICompanyIdLinkedEntity
		where TCached : CachedEntity<TBase>, ICompanyIdLinkedEntity
	{
		private readonly short key;

		public IdBasedCacheWriteLockScopeByCompanyId(short key, ReaderWriterLockSlim lockObj, Func<ICollection<Guid>> changedEntitiesIdsProvider, bool logLockTime = false, long startAtTicks = 0)
			: base(lockObj, changedEntitiesIdsProvider, logLockTime, startAtTicks)
		{
			this.key = key;
		}

		protected override IQueryOver<TBase, TBase> Filter(IQueryOver<TBase, TBase> query) => query.FilterByLinkedCompanyId(key);
	}
}
