namespace jalneLio.Domain.BO
{
	/// <summary>
	/// Данные входа гостя из строки импорта.
	/// </summary>
	public class SpecificLoginInfo
	{
	}
}
