namespace jalneLio.Service.Contracts.Front.Data.Guests
{
	/// <summary>
	/// Гость из строки импорта.
	/// </summary>
	public class JalneLioImportGuestInfo
	{
	}
}
