using System;

using jalneLio.Common.Domain.BO.DB;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Менеджер кеша записей, созданных не раньше <see cref="CachingStartDate"/>.
	/// </summary>
	public interface IPartialConsistencyManager<TBase, TCached> : ICacheConsistencyManager<TBase, TCached>
		where TBase : class, IEntity where TCached : CachedEntity<TBase>
	{
		DateTimeOffset CachingStartDate { get; }
	}
}
