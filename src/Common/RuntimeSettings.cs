namespace jalneLio.Common
{
	/// <summary>
	/// Настройки, которые приложение меняет во время работы.
	/// </summary>
	public class RuntimeSettings
	{
		public static RuntimeSettings Instance { get; } = new RuntimeSettings();

		/// <summary>
		/// Включает логгирование времени ожидания и удержания блокировок кеша (категория "DALsCache").
		/// </summary>
		public bool LogCacheLocksTime { get; set; }
	}
}
