using System;
using System.Collections;
using pelvovo.util;

namespace pelvovo.pbx
{
	/// <summary>
	/// La classe LocationDB in realta' odora piu' di ProxyDB, perche' uno dei suoi server e' chiamato
	/// in causa solo quando devo cercare la posizione di un utente, ma alla fine tiene memorizzate
	/// anche le posizioni
	/// </summary>
	internal class LocationDB
	{
		private Lower lower;
		/// <summary>
		/// riferimento al nome con cui posso accedere al proxy master
		/// </summary>
		private string urlMaster;
		/// <summary>
		/// indirizzo ip e porta del ultimo proxy root conosciuto
		/// </summary>
		private ProxyDBEntry rootProxy;
		/// <summary>
		/// elenco di rappresentanti di proxy
		/// key = url where proxy serves [IP:Port/procuration/webserver/]
		/// we add an extra proxy entry 'root proxy' which does not
		/// serve the proxy db, only answers FindUser etc.
		/// </summary>
		private Hashtable proxies = new Hashtable(100);
		/// <summary>
		/// key = procuration/webserver/[IP:Port/procuration/webserver/]
		/// </summary>
		private Hashtable locations = new Hashtable(100);
		/// <summary>
		/// key = bridgehead url
		/// </summary>
		private Hashtable bridgeHeads = new Hashtable(100);

		internal LocationDB(Lower lower)
		{
			this.lower = lower;
		}

		internal string GetSupportStatistics()
		{
			string output = null;

			if ( proxies != null )
			{
				/* Periphery PBX can have loops */
				IEnumerator proxIt;

				proxIt = proxies.GetEnumerator();
				while ( proxIt.MoveNext() )
				{
					DictionaryEntry pair = (DictionaryEntry) proxIt.Current;
					ProxyDBEntry proxEntry = (ProxyDBEntry) pair.Value;

					if ( proxEntry != null )
						proxEntry.statsLock = false;
				}

				// This pass starts only after every flag was reset above. An entry whose statsLock
				// became true before its turn is skipped. Output stays null when no entry
				// contributes.
				proxIt = proxies.GetEnumerator();
				while ( proxIt.MoveNext() )
				{
					ProxyDBEntry proxEntry = (ProxyDBEntry) ((DictionaryEntry) proxIt.Current).Value;
					if ( proxEntry != null )
					{
						if ( !proxEntry.statsLock )
							output += proxEntry.GetSupportStatistics();
					}
				}
			}
			return output;
		}

		/// <summary>
		/// set the master proxy
		/// </summary>
		internal ProxyDBEntry SetMasterProxy(string url)
		{
			ProxyDBEntry proxEntry;

			if ( url == null || url.Length <= 0 )
				return null;

			proxEntry = GetOrAddProxy(url, null, true, false);
			// urlMaster is recorded even when no entry could be created; GetMasterProxy then
			// returns null until an entry under this url exists.
			urlMaster = url;
			return proxEntry;
		}

		/// <summary>
		/// get url or already existing ProxyDBEntry and add to table of known proxies if new
		/// </summary>
		internal ProxyDBEntry GetOrAddProxy(string url, string key_override, bool isMaster, bool isRoot)
		{
			ProxyDBEntry proxEntry = null;
			string proxyuser = null;
			string proxypw = null;
			string authMode = null;

			if ( url == null )
				return null;
			
			if ( key_override == null )
				key_override = url;

			// The lookup and the Add share this lock, so two callers with the same key cannot both
			// create an entry; Hashtable.Add would throw on the duplicate key.
			lock ( proxies )
			{
				proxEntry = (ProxyDBEntry) proxies[key_override];
				if ( proxEntry != null )
					return proxEntry;

				// Reusing the root entry lets one object sit under both "root proxy" and its own
				// url, so both keys return the same connection.
				if ( rootProxy != null && rootProxy.EqualsUrl(url) )
					proxEntry = rootProxy;
				else
				{
					/* Omits this proxy if communication failed */
					lower.GetCredentialsForUrl(url, ref proxyuser, ref proxypw, ref authMode, isMaster, isRoot);
					proxEntry = new ProxyDBEntry(lower);
					// A proxy that cannot be set up is cleared and never stored, so a later call
					// with the same url tries again from scratch.
					if ( !proxEntry.SetupProxy(url, proxyuser, proxypw, authMode, isMaster, isRoot) )
					{
						proxEntry.Clear();
						return null;
					}
				}
				proxies.Add(key_override, proxEntry);

				// Only the literal key "root proxy" marks the root; GetRootProxy and RemoveProxy
				// rely on the same spelling.
				if ( "root proxy".Equals(key_override) )
					rootProxy = proxEntry;
			}
			return proxEntry;
		}
		
		/// <summary>
		/// GetOrAddbridgeHead creates a proxy entry for enquiring another gateway
		/// </summary>
		internal ProxyDBEntry GetOrAddBridgeHead(string url)
		{
			ProxyDBEntry proxEntry = null;
			string proxyuser = null;
			string proxypw = null;
			string authMode = null;

			if ( string.IsNullOrEmpty(url) )
				return null;
			
			// Bridge heads live in their own table, so they never appear in proxies: statistics,
			// master and root lookups do not see them.
			lock ( bridgeHeads )
			{
				proxEntry = (ProxyDBEntry) bridgeHeads[url];
				if ( proxEntry != null )
					return proxEntry;

				lower.GetCredentialsForUrl(url, ref proxyuser, ref proxypw, ref authMode, false, false);
				proxEntry = new ProxyDBEntry(lower);
				proxEntry.isBridgeHead = true;
				proxEntry.noSoap = true;	/* will never enquire bridge heads for users */
				if ( !proxEntry.SetupProxy(url, proxyuser, proxypw, authMode, false, false) )
				{
					proxEntry.Clear();
					return null;
				}
				if ( Tracer.traceToBuf )
					Tracer.WriteLine("Add bridgehead: ip={0}", proxEntry.ip);
				bridgeHeads.Add(url, proxEntry);
			}

			return proxEntry;
		}

		internal ProxyDBEntry GetMasterProxy()
		{
			ProxyDBEntry proxEntry = null;

			lock ( proxies )
			{
				if ( urlMaster != null && urlMaster.Length > 0 )
					proxEntry = (ProxyDBEntry) proxies[urlMaster];
			}
			return proxEntry;
		}

		internal void SetLocationProxy(string url, string location)
		{
			ProxyDBEntry proxEntry;
			ProxyDBEntry oldEntry = null;
			bool first = true;
			
			if ( location == null || url == null || location.Length == 0 || url.Length == 0 )
				return;

			proxEntry = GetOrAddProxy(url, null, false, false);
			if ( proxEntry == null )
				return;
			proxEntry.location = location;

			lock ( locations )
			{
				// A location maps to a single entry, and rebinding replaces the old one. The first
				// flag tells UpdateLocationProxy whether the location was new.
				oldEntry = (ProxyDBEntry) locations[location];
				if ( oldEntry != null )
				{
					locations.Remove(location);
					first = false;
				}

				string proxyuser = null, proxypw = null, authMode = null;
				lower.GetCredentialsForUrl(url, ref proxyuser, ref proxypw, ref authMode, false, false);

				if ( Tracer.traceToBuf )
					Tracer.WriteLine("set proxy: loc='{0}' @='{1}", location, proxEntry.ip);

				locations.Add(location, proxEntry);
			}

			if ( lower != null )
				lower.UpdateLocationProxy(url, location, first, null, false, proxEntry.isRoot);
		}

		internal ProxyDBEntry GetLocationProxy(string location)
		{
			// Hashtable rejects a null key, so a null location returns null before the lookup.
			if ( location == null )
				return null;

			ProxyDBEntry proxEntry = null;

			lock ( locations )
			{
				if ( locations != null )
					proxEntry = (ProxyDBEntry) locations[location];
			}
			return proxEntry;
		}

		internal void RemoveLocationProxy(ProxyDBEntry proxy)
		{
			lock (locations)
			{
				// The entry must still be the one stored under its location. SetLocationProxy can
				// rebind a location to a newer entry without clearing the old entry's location
				// field, and removing the old entry must not drop the newer mapping.
				if ( locations != null 
					&& !string.IsNullOrEmpty(proxy.location)
					&& locations[proxy.location] == proxy)
				{
					locations.Remove(proxy.location);
				}
				// The master url is dropped whenever a master entry leaves, even if it had no
				// location.
				if ( proxy.isMaster )
					urlMaster = null;
			}
		}

		internal ProxyDBEntry GetRootProxy()
		{
			return (ProxyDBEntry) proxies["root proxy"];
		}

		/// <summary>
		/// RemoveProxy elimina il proxy dalla base dati dei PBX <br/>
		/// </summary>
		internal void RemoveProxy(ProxyDBEntry proxy)
		{
			string url = (proxy != null) ? proxy.GetUrl() : null;

			if ( url != null && proxies != null )
			{
				// The entry is removed under its GetUrl key; if it is the root, it is also dropped
				// from the "root proxy" key below.
				if ( !string.IsNullOrEmpty(urlMaster) && urlMaster.Equals(proxy.GetUrl()) )
					urlMaster = null;
				proxies.Remove(url);

				/* Per coerenza */
				if ( rootProxy != null && rootProxy.Equals(proxy) )
				{
					proxies.Remove("root proxy");
					rootProxy = null;
				}

				lower.UpdateLocationProxy(url, proxy.location, false, null, true, proxy.isRoot);
			}

			if ( proxy != null )
				RemoveLocationProxy(proxy);
		}

		/// <summary>
		/// Retrieves the proxy infos of all known locations, or of the given location only
		/// </summary>
		internal IPBXProxyInfo[] GetPBXProxyInfos(string location)
		{
			Hashtable localTable = locations;
			IPBXProxyInfo[] result = null;

			// An empty location returns every known location. An unknown one returns null rather
			// than an empty array.
			if ( localTable == null || localTable.Count <= 0 )
				return null;
			if ( string.IsNullOrEmpty(location) )
			{
				result = new IPBXProxyInfo[localTable.Count];
				ulong n = 0;
				IEnumerator it = localTable.GetEnumerator();
				while ( it.MoveNext() )
				{
					ProxyDBEntry proxyEntry = (ProxyDBEntry) ((DictionaryEntry) it.Current).Value;
					if ( proxyEntry != null )
						result[n++] = new PBXProxyInfo(proxyEntry.location, proxyEntry.ip, proxyEntry.gkID, proxyEntry.emailDomain, proxyEntry.version);
				}
			}
			else
			{
				ProxyDBEntry proxyEntry = GetLocationProxy(location);
				if ( proxyEntry != null )
				{
					result = new IPBXProxyInfo[1];
					result[0] = new PBXProxyInfo(proxyEntry.location, proxyEntry.ip, proxyEntry.gkID, proxyEntry.emailDomain, proxyEntry.version);
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves a UserInfo from the combined network
		/// </summary>
		internal IUser GetUserByGuid(string guid)
		{
			// Hashtable order is unspecified, so when several proxies know the guid, which one
			// answers is not fixed.
			IUser result = null;

			if ( locations == null || locations.Count <= 0 )
				return null;
			IEnumerator it = locations.GetEnumerator();
			while ( it.MoveNext() )
			{
				ProxyDBEntry proxy = (ProxyDBEntry) ((DictionaryEntry) it.Current).Value;

				if ( proxy != null )
				{
					if ( (result = proxy.GetUserByGuid(guid)) != null )
						return result;
				}
			}
			return null;
		}

		/// <summary>
		///  Clear removes circular references, allowing garbage collection <br/>
		/// </summary>
		internal void Clear()
		{
			// An entry can be stored in several tables or under several keys, so its Clear may run
			// more than once. Afterwards all tables and the root reference are null.
			if ( proxies != null )
			{
				IEnumerator it;

				it = proxies.GetEnumerator();
				while ( it.MoveNext() )
				{
					DictionaryEntry entry = (DictionaryEntry) it.Current;
					ProxyDBEntry proxy = (ProxyDBEntry) entry.Value;
					if ( proxy != null )
						proxy.Clear();
				}
				proxies.Clear();
			}
			if ( bridgeHeads != null )
			{
				IEnumerator it;

				it = bridgeHeads.GetEnumerator();
				while ( it.MoveNext() )
				{
					DictionaryEntry entry = (DictionaryEntry) it.Current;
					ProxyDBEntry proxy = (ProxyDBEntry) entry.Value;
					if ( proxy != null )
						proxy.Clear();
				}
				bridgeHeads.Clear();
			}

			if ( locations != null )
			{
				IEnumerator it;

				it = locations.GetEnumerator();
				while ( it.MoveNext() )
				{
					ProxyDBEntry proxy = (ProxyDBEntry) ((DictionaryEntry) it.Current).Value;
					if ( proxy != null )
						proxy.Clear();
				}
				locations.Clear();
			}
			proxies = null;
			bridgeHeads = null;
			locations = null;
			rootProxy = null;
		}
	}
}
