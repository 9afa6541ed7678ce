using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using jalneLio.Common;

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
			{
				var companyIds = new HashSet<short>();
				foreach (var companyId in Settings[name].FromJsonOrDefault<string>().SplitSafe(';'))
				{
					if (short.TryParse(companyId, out var id))
						companyIds.Add(id);
				}
				companyIdLists[name] = companyIds;
			}
		}

		public bool IsCompanyIdInList(string name, short companyId)
		{
			return companyIdLists.TryGetValue(name, out var companyIds) && companyIds.Contains(companyId);
		}
	}
}
