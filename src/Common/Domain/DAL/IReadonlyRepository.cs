namespace jalneLio.Common.Domain.DAL
{
	/// <summary>
	/// Хранилище сущностей <typeparamref name="T"/>, из которого DAL читает строки своего кеша.
	/// </summary>
	public interface IReadonlyRepository<T> where T : class
	{
	}
}
