namespace jalneLio.Common.Domain.BO.DB
{
	/// <summary>
	/// Сущность, привязанная к компании (организации или сети).
	/// </summary>
	public interface ICompanyIdLinkedEntity
	{
		short CompanyId { get; }
	}
}
