using System;

using NLog;

namespace jalneLio.Common.Logging
{
	/// <summary>
	/// Выдает логгеры NLog: имя логгера - категория, по ней правила NLog включают и направляют сообщения.
	/// </summary>
	public static class BraratroBizLogManager
	{
		public static ILog GetLogger(Type type, string category)
		{
			return LogManager.LogFactory.GetLogger<Log>(category ?? type.FullName);
		}

		private class Log : Logger, ILog
		{
		}
	}
}
