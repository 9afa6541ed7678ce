using System;
using System.Collections.Generic;

namespace Resto.Framework.Common
{
	public static class CollectionExtensions
	{
		public static ISet<T> ToHashSetOrEmpty<T>(this IEnumerable<T> source)
		{
			return source == null ? new HashSet<T>() : new HashSet<T>(source);
		}

		public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
		{
			set.UnionWith(items);
		}

		/// <summary>
		/// Добавляет значение, созданное <paramref name="create"/>, если ключа нет, иначе изменяет имеющееся действием <paramref name="modify"/>.
		/// </summary>
		public static void AddOrModify<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create, Action<TValue> modify)
		{
			if (dictionary.TryGetValue(key, out var value))
				modify(value);
			else
				dictionary.Add(key, create());
		}
	}
}
