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

		public static T FromJsonOrDefault<T>(this string json, T defaultValue)
		{
			if (string.IsNullOrEmpty(json))
			{
				return defaultValue;
			}

			try
			{
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch (JsonException)
			{
				return defaultValue;
			}
		}

		public static IEnumerable<string> SplitSafe(this string value, char separator)
		{
			return string.IsNullOrEmpty(value) ? Array.Empty<string>() : value.Split(separator);
		}
	}
}
