using System;

namespace jalneLio.Common.Domain.BO.DB
{
	/// <summary>
	/// Строка кеша сущности <typeparamref name="TBase"/>: заполняется проекцией ее свойств по именам.
	/// </summary>
	public abstract class CachedEntity<TBase> : IEntity where TBase : IEntity
	{
		public Guid Id { get; set; }
	}
}
