/*
 * Minimal logging contract; BraratroBizLogManager returns NLog loggers that implement it.
 */
namespace jalneLio.Common.Logging
{
	public interface ILog
	{
		void Debug(string message);

		void Debug(string messageTemplate, params object[] args);
	}
}
