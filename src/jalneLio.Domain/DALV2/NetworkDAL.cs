/*
 * Caches networks with two one-to-one indexes, one by CompanyId and one by Name, both rebuilt from
 * the cache in Reindex. Each lookup reads an index under EnterReadMode. The Get methods wrap the
 * null-returning TryGet and throw InvalidOperationException when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Resto.Framework.Common;
using jalneLio.Domain.BO;
using jalneLio.Common.Domain.DAL;
using jalneLio.Domain.DAL;

namespace jalneLio.Domain.DALV2
{
	public class NetworkDAL : DAL<CachedNetwork, Network>
	{
		/// <summary>
		/// One network per company id. ToDictionary in Reindex throws ArgumentException if two
		/// cached networks share a CompanyId.
		/// </summary>
		private Dictionary<short, CachedNetwork> CompanyIdIndex = new Dictionary<short, CachedNetwork>();
		/// <summary>
		/// Keyed with the default ordinal, case-sensitive string comparer. Duplicate names throw in
		/// Reindex, and a null Name there throws ArgumentNullException.
		/// </summary>
		private Dictionary<string, CachedNetwork> NameIndex = new Dictionary<string, CachedNetwork>();

		internal NetworkDAL(ISessionManager sessionManager, ICacheConsistencyManager<Network, CachedNetwork> consistencyManager) : base(sessionManager, Repositories.Network, consistencyManager)
		{
		}

		protected override void Reindex()
		{
			CompanyIdIndex = Cache.Values.ToDictionary(e => e.CompanyId);
			NameIndex = Cache.Values.ToDictionary(e => e.Name);

			ReindexCustom();
		}

		[PublicAPI]
		public CachedNetwork TryGetByCompanyId(short key)
		{
			using (EnterReadMode())
				return CompanyIdIndex.TryGetValue(key, out var value) ? value : null;
		}

		[PublicAPI]
		public bool TryGetByCompanyId(short key, out CachedNetwork value)
		{
			using (EnterReadMode())
				return CompanyIdIndex.TryGetValue(key, out value);
		}

		[PublicAPI]
		public CachedNetwork GetByCompanyId(short key)
		{
			// The read-mode scope has already closed when the exception is thrown, and the message
			// carries the missing key.
			return TryGetByCompanyId(key) ?? throw new System.InvalidOperationException($"Entity of type '{nameof(CachedNetwork)}' not found by CompanyId = '{key}'.");
		}

		[PublicAPI]
		public bool ExistsByCompanyId(short key)
		{
			using (EnterReadMode())
				return CompanyIdIndex.ContainsKey(key);
		}

		[PublicAPI]
		public CachedNetwork TryGetByName(string key)
		{
			// A null key makes TryGetValue throw ArgumentNullException rather than return null.
			using (EnterReadMode())
				return NameIndex.TryGetValue(key, out var value) ? value : null;
		}

		[PublicAPI]
		public bool TryGetByName(string key, out CachedNetwork value)
		{
			using (EnterReadMode())
				return NameIndex.TryGetValue(key, out value);
		}

		[PublicAPI]
		public CachedNetwork GetByName(string key)
		{
			return TryGetByName(key) ?? throw new System.InvalidOperationException($"Entity of type '{nameof(CachedNetwork)}' not found by Name = '{key}'.");
		}

		[PublicAPI]
		public bool ExistsByName(string key)
		{
			using (EnterReadMode())
				return NameIndex.ContainsKey(key);
		}
	}
}
