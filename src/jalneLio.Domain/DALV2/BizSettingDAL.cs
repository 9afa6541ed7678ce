/*
 * Caches business settings as pairs of name and JSON value and exposes typed reads over them. Each
 * reindex rebuilds a name index and a SettingsStorage, then parses a few settings into fields, so
 * later reads return precomputed values. Reads go through GetStoredValue, which takes the cache
 * read lock unless the consistency manager reports the cache as verified and current. Missing
 * settings, parse failures and exceptions fall back to the caller's default or to false.
 */
namespace jalneLio.Domain.DALV2 
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using jalneLio.Common;
	using jalneLio.Common.Domain.DAL;
	using jalneLio.Domain.DAL;

	public class BizSettingDAL : DAL<CachedBizSetting, BO.BizSetting>
	{
		/// <summary>
		/// A new instance replaces this one on each ReindexCustom; it is not edited in place.
		/// </summary>
		private SettingsStorage settingsStorage = new SettingsStorage();
		/// <summary>
		/// Null means no timeout is configured; a stored zero also maps to null.
		/// </summary>
		private TimeSpan? createOrUpdateCustomerTimeout;
		private bool isTransactionReportRequestsLimiterEnabled;
		private bool isCertificateReportRequestsLimiterEnabled;
		private bool isCouponReportRequestsLimiterEnabled;
		private bool isTransportApiRateLimitsEnabled;
		/// <summary>
		/// Holds "[]" until the first reindex, and again whenever the setting is absent.
		/// </summary>
		private string transportApiRateLimitSettingsJson = "[]";

		/// <summary>
		/// Проверяет, в blacklist'е ли данный стейшн
		/// </summary>
		public bool IsCityExchangeBlocked(string crmId)
		{
			// A null or empty id is never treated as blocked.
			if (string.IsNullOrEmpty(crmId))
			{
				return false;
			}

			var blacklistStationsIdsSetting = GetByNameFast("CityExchange.BlacklistCrmIds");
			if (blacklistStationsIdsSetting == null)
			{
				return false;
			}

			// The setting is a JSON string of ids joined by ';'. For "a;b", crmId "b" matches;
			// matching is exact and case-sensitive.
			return blacklistStationsIdsSetting.FromJson<string>().SplitSafe(';').Contains(crmId);
		}

		public bool UseSingleLockForPosSync(short companyId)
		{
			return IsCompanyIdInList("PosSync.CompanyIdsToUseSingleLock", companyId);
		}

		public bool IsCompanyInExclusionsForGuestCategoryLimit(short companyId)
		{
			return IsCompanyIdInList("GuestCategories.ExclusionsForGuestCategoriesCountLimit", companyId);
		}

		public bool UseNonLockingGuestAdding(short companyId)
		{
			return IsCompanyIdInList("PublicApi.CompaniesToAddGuestsWithoutLock", companyId);
		}

		/// <summary>
		/// Проверяет, отключена ли онлайн-синхронизация информации о согласии для организаций.
		/// </summary>
		public bool IsConsentSyncIgnoredForCompany(short companyId)
		{
			return IsCompanyIdInList("Rms.IgnoreConsentSyncCompanyIds", companyId);
		}

		public bool IsNameAndMiddleNameMergedForCompany(short companyId)
		{
			return IsCompanyIdInList("Rms.MergeNameAndMiddleNameSyncCompanyIds", companyId);
		}

		public TimeSpan? GetTransportLoyaltyCachingProviderTimeout()
		{
			// With a null default, a missing setting yields null, TryParse(null) fails, and the
			// method returns null.
			var timeoutValue = GetByNameOrDefault("TransportLoyaltyInfoCachingProvider.Timeout", (string)null);
			if(TimeSpan.TryParse(timeoutValue, out var timeout))
			{
				return timeout;
			}

			return null;
		}

		public TimeSpan? GetCreateOrUpdateCustomerWaitLockTimeout() => this.GetStoredValue(() => createOrUpdateCustomerTimeout);

		public bool IsTransactionReportRequestsLimiterEnabled => this.GetStoredValue(() => isTransactionReportRequestsLimiterEnabled);

		public bool IsCertificateReportRequestsLimiterEnabled => this.GetStoredValue(() => isCertificateReportRequestsLimiterEnabled);

		public bool IsCouponReportRequestsLimiterEnabled => this.GetStoredValue(() => isCouponReportRequestsLimiterEnabled);

		public bool IsTransportApiRateLimitsEnabled => this.GetStoredValue(() => isTransportApiRateLimitsEnabled);

		public string GetTransportApiRateLimitSettingsJson() => this.GetStoredValue(() => transportApiRateLimitSettingsJson);

		public T GetByNameOrDefault<T>(string settingName, T defaultValue)
		{
			try
			{
				var value = GetByNameFast(settingName);
				if (value == null)
				{
					return defaultValue;
				}

				var result = value.FromJsonOrDefault<T>();
				// For value types the result is never null, so this check only sends null
				// reference results to defaultValue.
				return result != null ? result : defaultValue;
			}
			catch
			{
				// Any exception, including one thrown by the lookup, yields defaultValue.
				return defaultValue;
			}
		}

		public string GetJsonValueByNameOrDefault(string settingName, string defaultValue)
		{
			try
			{
				// Returns the raw JSON text without parsing it.
				return GetByNameFast(settingName) ?? defaultValue;
			}
			catch
			{
				return defaultValue;
			}
		}

		public string GetByNameOrDefault(string settingName, string defaultValue)
		{
			try
			{
				var value = GetByNameFast(settingName);
				return value != null ? value.FromJsonOrDefault<string>(defaultValue) : defaultValue;
			}
			catch
			{
				return defaultValue;
			}
		}

		protected override void ReindexCustom()
		{
			base.ReindexCustom();

			// ToDictionary throws if two settings share the same Name, which aborts the reindex.
			settingsStorage = new SettingsStorage(Cache.Values.ToDictionary(c => c.Name, c => c.JsonValue),
				"PosSync.CompanyIdsToUseSingleLock",
				"GuestCategories.ExclusionsForGuestCategoriesCountLimit",
				"PublicApi.CompaniesToAddGuestsWithoutLock",
				"Rms.IgnoreConsentSyncCompanyIds",
				"Rms.MergeNameAndMiddleNameSyncCompanyIds"
			);

			// Example: a stored 30 gives 30 seconds. A missing or zero value gives TimeSpan.Zero,
			// which the next line stores as null.
			var timeout = TimeSpan.FromSeconds(GetByNameOrDefault("PublicApi.CreateOrUpdateCustomerWaitLockTimeoutSeconds", 0));
			createOrUpdateCustomerTimeout = timeout == TimeSpan.Zero ? (TimeSpan?)null : timeout;
			isTransactionReportRequestsLimiterEnabled = GetByNameOrDefault("Reports.TransactionReportLimiterEnabled", false);
			isCertificateReportRequestsLimiterEnabled = GetByNameOrDefault("Reports.CertificateReportLimiterEnabled", false);
			isCouponReportRequestsLimiterEnabled = GetByNameOrDefault("Reports.CouponReportLimiterEnabled", false);

			isTransportApiRateLimitsEnabled = GetByNameOrDefault("TransportApi.RateLimitsEnabled", false);
			transportApiRateLimitSettingsJson = GetJsonValueByNameOrDefault("TransportApi.RateLimitsSettings", "[]");
        }

		private bool IsCompanyIdInList(string settingName, short companyId)
		{
			// Looks the company id up in one of the setting names passed to SettingsStorage in
			// ReindexCustom.
			return this.GetStoredValue(() => settingsStorage.IsCompanyIdInList(settingName, companyId));
		}

		private string GetByNameFast(string name)
		{
			return this.GetStoredValue(() => settingsStorage.Settings[name]);
		}

		private T GetStoredValue<T>(Func<T> getValue)
		{
			// When ConsistencyManager is null, the comparison with false is false, so the
			// read-lock path is taken.
			if(ConsistencyManager?.UpdateRequired == false && ConsistencyManager.IsVerified)
			{
				return getValue();
			}

			using(EnterReadMode())
			{
				return getValue();
			}
		}


		/// <summary>
		/// Rebuilt by Reindex and read only under the read lock by the name lookups below.
		/// </summary>
		Dictionary<string, CachedBizSetting> NameIndex = new Dictionary<string, CachedBizSetting>();
		internal BizSettingDAL(jalneLio.Common.Domain.DAL.ISessionManager sessionManager, ICacheConsistencyManager<BO.BizSetting, CachedBizSetting> consistencyManager)
			: base(sessionManager, Repositories.BizSetting, consistencyManager)
		{
			
		}



		protected override void Reindex()
		{
			// NameIndex is rebuilt before ReindexCustom runs. ToDictionary throws on duplicate
			// names.
			NameIndex = Cache.Values.ToDictionary(e => e.Name);
			ReindexCustom();
		}

		public CachedBizSetting TryGetByName(string key)
		{
			using (EnterReadMode())
			{
				CachedBizSetting result;
				return NameIndex.TryGetValue(key, out result) ? result : null;
			}
		}

		public bool TryGetByName(string key, out CachedBizSetting value)
		{
			using(EnterReadMode())
			{
				return NameIndex.TryGetValue(key, out value);
			}
		}

		public CachedBizSetting GetByName(string key)
		{
			var result = TryGetByName(key);
			if (result == null)
			{
				// Turns a missing name into an InvalidOperationException instead of returning
				// null.
				throw new System.InvalidOperationException("Entity of type 'CachedBizSetting' not found by Name = '" + key.ToString() + "'.");
			}
			return result;
		}

		public bool ExistsByName(string key)
		{
			using (EnterReadMode())
			{
				return NameIndex.ContainsKey(key);
			}
		}
	}
}
