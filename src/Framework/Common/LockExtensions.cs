using System;
using System.Threading;

namespace Resto.Framework.Common
{
	public static class LockExtensions
	{
		/// <summary>
		/// Входит в режим чтения; выход - при освобождении возвращенного объекта.
		/// </summary>
		public static IDisposable GetReadLock(this ReaderWriterLockSlim lockObj)
		{
			lockObj.EnterReadLock();
			return new LockScope(lockObj.ExitReadLock);
		}

		/// <summary>
		/// Входит в режим записи; выход - при освобождении возвращенного объекта.
		/// </summary>
		public static IDisposable GetWriteLock(this ReaderWriterLockSlim lockObj)
		{
			lockObj.EnterWriteLock();
			return new LockScope(lockObj.ExitWriteLock);
		}

		private sealed class LockScope : IDisposable
		{
			private readonly Action exit;

			public LockScope(Action exit)
			{
				this.exit = exit;
			}

			public void Dispose()
			{
				exit();
			}
		}
	}
}
