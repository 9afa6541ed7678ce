/*
 * Read-only flag telling whether an entity is marked deleted.
 */
namespace jalneLio.Common.Domain.BO.DB
{
	public interface ILogicallyDeletableReadonly
	{
		bool IsDeleted { get; }
	}
}
