/*
 * Tests the BizSetting DAL over a test database. Settings are saved as rows of name and JSON value
 * and are read back in three ways: raw, as typed values through named helpers, and as company id
 * lists. A missing name, or JSON that does not parse, falls back to the given default, to false or
 * to null.
 */
using System;
using System.Linq;

using jalneLio.Domain.BO;
using jalneLio.Domain.DAL;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class BizSettingTests : TestDatabase
	{
		/// <summary>
		/// Each pair becomes a BizSetting row with a fresh id, and all rows go into a single Save
		/// call.
		/// </summary>
		private void SaveSettings(params (string name, string jsonValue)[] settings)
		{
			Save(settings.Select(s => (object)new BizSetting { Id = Guid.NewGuid(), Name = s.name, JsonValue = s.jsonValue }).ToArray());
		}

		[Fact]
		public void SettingsGiveTheirTypedValues()
		{
			// String settings are stored as JSON strings, so their values keep the quotes; the
			// blacklist holds two ids separated by ';'.
			SaveSettings(
				("Loyalty.Level", "3"),
				("CityExchange.BlacklistCrmIds", "\"crm-1;crm-2\""),
				("TransportLoyaltyInfoCachingProvider.Timeout", "\"00:00:30\""),
				("PublicApi.CreateOrUpdateCustomerWaitLockTimeoutSeconds", "5"),
				("Reports.TransactionReportLimiterEnabled", "true"),
				("TransportApi.RateLimitsEnabled", "true"),
				("TransportApi.RateLimitsSettings", "[{\"limit\":10}]"));

			var settings = DALs.BizSetting;
			Assert.Equal("3", settings.GetByName("Loyalty.Level").JsonValue);
			// The raw "3" parses as the int 3, and the default 0 is not used.
			Assert.Equal(3, settings.GetByNameOrDefault("Loyalty.Level", 0));
			Assert.True(settings.IsCityExchangeBlocked("crm-2"));
			Assert.False(settings.IsCityExchangeBlocked("crm-3"));
			Assert.Equal(TimeSpan.FromSeconds(30), settings.GetTransportLoyaltyCachingProviderTimeout());
			Assert.Equal(TimeSpan.FromSeconds(5), settings.GetCreateOrUpdateCustomerWaitLockTimeout());
			Assert.True(settings.IsTransactionReportRequestsLimiterEnabled);
			// No row is saved for the coupon limiter, so it reads as false.
			Assert.False(settings.IsCouponReportRequestsLimiterEnabled);
			Assert.True(settings.IsTransportApiRateLimitsEnabled);
			Assert.Equal("[{\"limit\":10}]", settings.GetTransportApiRateLimitSettingsJson());
		}

		[Fact]
		public void MissingOrMalformedSettingGivesTheDefault()
		{
			// "\"soon\" is valid JSON but not a time span, and the test expects null from its
			// getter, not an exception.
			SaveSettings(("Broken", "{not json"), ("TransportLoyaltyInfoCachingProvider.Timeout", "\"soon\""));

			var settings = DALs.BizSetting;
			// Unparsable JSON gives the default for both an int and a string request.
			Assert.Equal(9, settings.GetByNameOrDefault("Broken", 9));
			Assert.Equal("none", settings.GetByNameOrDefault("Broken", "none"));
			Assert.Equal(7, settings.GetByNameOrDefault("Missing", 7));
			Assert.Equal("[]", settings.GetJsonValueByNameOrDefault("Missing", "[]"));
			Assert.Null(settings.GetTransportLoyaltyCachingProviderTimeout());
			// This setting was not saved in this test, so null is expected.
			Assert.Null(settings.GetCreateOrUpdateCustomerWaitLockTimeout());
			Assert.Equal("[]", settings.GetTransportApiRateLimitSettingsJson());
			Assert.False(settings.IsCityExchangeBlocked("crm-1"));
			Assert.Null(settings.TryGetByName("Missing"));
		}

		[Fact]
		public void CompanyIdListHoldsExactlyTheIdsItNames()
		{
			// The third value has no JSON quotes, so it does not parse as a JSON string, and the
			// test expects it to match no company; in the second list, "oops" fails short parsing
			// and only 4 is kept.
			SaveSettings(("PosSync.CompanyIdsToUseSingleLock", "\"1;13\""), ("Rms.IgnoreConsentSyncCompanyIds", "\"oops;4\""), ("PublicApi.CompaniesToAddGuestsWithoutLock", "1;13"));

			var settings = DALs.BizSetting;
			Assert.True(settings.UseSingleLockForPosSync(1));
			Assert.True(settings.UseSingleLockForPosSync(13));
			Assert.False(settings.UseSingleLockForPosSync(3));
			Assert.True(settings.IsConsentSyncIgnoredForCompany(4));
			Assert.False(settings.UseNonLockingGuestAdding(1));
			// No row is saved for this list, so no company is in it.
			Assert.False(settings.IsNameAndMiddleNameMergedForCompany(1));
		}
	}
}
