/*
 * Immutable row of a guest balance import: login info, an optional balance and delta, and a phone,
 * all set once in the constructor.
 */
namespace jalneLio.Domain.BO
{
	/// <summary>
	/// Строка импорта балансов гостей.
	/// </summary>
	public class ImportBalanceInfo
	{
		public SpecificLoginInfo SpecificLoginInfo { get; }

		public decimal? Balance { get; }

		public decimal? Delta { get; }

		public string Phone { get; }

		public ImportBalanceInfo(SpecificLoginInfo specificLoginInfo, decimal? balance, decimal? delta, string phone)
		{
			SpecificLoginInfo = specificLoginInfo;
			Balance = balance;
			Delta = delta;
			Phone = phone;
		}
	}
}
