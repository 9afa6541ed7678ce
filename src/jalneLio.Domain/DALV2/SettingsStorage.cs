using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using jalneLio.Common;

using Newtonsoft.Json;

namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Снимок бизнес-настроек: JSON-значения по именам и разобранные списки идентификаторов компаний.
	/// </summary>
	public class SettingsStorage
	{
		private readonly Dictionary<string, HashSet<short>> companyIdLists = new Dictionary<string, HashSet<short>>();

		/// <summary>
		/// JSON-значения настроек по именам; для отсутствующей настройки - null.
		/// </summary>
		public NameValueCollection Settings { get; } = new NameValueCollection(StringComparer.Ordinal);

		public SettingsStorage()
		{
		}

		/// <param name="jsonValuesByName">JSON-значения настроек по именам.</param>
		/// <param name="companyIdListNames">Настройки-списки компаний: JSON-строка идентификаторов через ';'.</param>
		public SettingsStorage(IDictionary<string, string> jsonValuesByName, params string[] companyIdListNames)
		{
			foreach (var pair in jsonValuesByName)
				Settings[pair.Key] = pair.Value;

			foreach (var name in companyIdListNames)
				companyIdLists[name] = ParseCompanyIds(Settings[name]);
		}

		public bool IsCompanyIdInList(string name, short companyId)
		{
			return companyIdLists.TryGetValue(name, out var companyIds) && companyIds.Contains(companyId);
		}

		/// <summary>
		/// Разбирает список компаний; неверный JSON дает пустой список.
		/// </summary>
		private static HashSet<short> ParseCompanyIds(string json)
		{
			var companyIds = new HashSet<short>();
			try
			{
				foreach (var companyId in json.FromJsonOrDefault<string>().SplitSafe(';'))
				{
					if (short.TryParse(companyId, out var id))
						companyIds.Add(id);
				}
			}
			catch (JsonException)
			{
				companyIds.Clear();
			}
			return companyIds;
		}
	}
}
