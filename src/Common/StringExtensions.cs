using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace jalneLio.Common
{
	public static class StringExtensions
	{
		public static T FromJson<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static T FromJsonOrDefault<T>(this string json)
		{
			return json.FromJsonOrDefault(default(T));
		}

		/// <summary>
		/// Значение из JSON или <paramref name="defaultValue"/>, если JSON нет; неверный JSON - ошибка, как у <see cref="FromJson{T}"/>.
		/// </summary>
		public static T FromJsonOrDefault<T>(this string json, T defaultValue)
		{
			return string.IsNullOrEmpty(json) ? defaultValue : json.FromJson<T>();
		}

		public static IEnumerable<string> SplitSafe(this string value, char separator)
		{
			return string.IsNullOrEmpty(value) ? Array.Empty<string>() : value.Split(separator);
		}
	}
}
