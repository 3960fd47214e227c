/*
 * Runs LDAP searches for a GUI and lets it read the results through a cursor. Ldap keeps one
 * LdapProxy per server, port and credential set. Each proxy queues a task to its LdapWorker; the
 * worker's result comes back through WorkerResponseCallback or WorkerResponseException, and the
 * GUI is then notified with the proxy as its context object. That context is passed back into
 * GetNextObject and GetNextAttribute to walk the entries of the response, and the display and
 * reverse-lookup helpers are built on that walk. LdapStatistics counts queries and answers per
 * proxy, and its counters are cleared lazily after each statistics report.
 */
using pelvovo.util;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Threading;

//////////////////////////
//// INTERFACE
//////////////////////////

namespace pelvovo.ldap
{
	class Ldap : ILdap
	{
		internal ILdapGui gui;
		internal DispatcherSynchronizationContext dispatcherUpper;
		internal List<LdapProxy> ldapProxies = new List<LdapProxy>();

		public Ldap(ILdapGui gui)
		{
			this.gui = gui;
			// The explicit cast leaves a null context as null, but throws if the current context
			// is of another type, so construction belongs on a dispatcher thread.
			dispatcherUpper = (DispatcherSynchronizationContext)SynchronizationContext.Current;
		}
		//
		// create new instance in interface context
		//
		public static ILdap Create(ILdapGui gui)
		{
			ILdap ret = new Ldap(gui);
			return ret;
		}

		//
		// create new config instance from XML
		//
		public static ILdapConfig ConfigFromXml(string xml)
		{
			LdapConfig ret = new LdapConfig();
			ret.SetConfigFromXml(xml);
			return ret;
		}

		public static string XmlFromAttrs(string server,
			bool ldapTLS, string user, string password, string baseDN,
			string numberAttrs, string nameAttrs, string displayAttrs, string detailAttrs,
			string dlCC, string dlAC, string dlCol, string dlNTP, string dlITP, string filter, string dlSubscribers
			)
		{
			// Builds one detached "ldap" element. Server, attribute lists and filter lose every
			// space (" cn, sn" becomes "cn,sn"), while baseDN and the dl- values are only trimmed.
			// Attributes appear in the order of the checks below, not the parameter order.
			XmlDocument doc = new XmlDocument();
			XmlNode x = doc.CreateNode(XmlNodeType.Element, "ldap", null);
			XmlAttribute a;
			if (server != null)
			{
				a = doc.CreateAttribute("server");
				a.Value = server.Replace(" ", "");
				x.Attributes.Append(a);
			}
			// The tls attribute is written only when TLS is on, so its absence means off.
			if (ldapTLS)
			{
				a = doc.CreateAttribute("tls");
				a.Value = ldapTLS.ToString();
				x.Attributes.Append(a);
			}
			if(user != null && user.Length > 0)
			{
				a = doc.CreateAttribute("user");
				a.Value = user.Trim();
				x.Attributes.Append(a);
			}
			if (password != null && password.Length > 0)
			{
				a = doc.CreateAttribute("password");
				// Only the encrypted form of the password reaches the XML.
				a.Value = LdapConfig.Encrypt(password.Trim());
				x.Attributes.Append(a);
			}
			if (baseDN != null)
			{
				a = doc.CreateAttribute("baseDN");
				a.Value = baseDN.Trim();
				x.Attributes.Append(a);
			}
			if (nameAttrs != null)
			{
				a = doc.CreateAttribute("nameattrs");
				a.Value = nameAttrs.Replace(" ", "");
				x.Attributes.Append(a);
			}
			if (displayAttrs != null)
			{
				a = doc.CreateAttribute("displayattrs");
				a.Value = displayAttrs.Replace(" ", "");
				x.Attributes.Append(a);
			}
			if (detailAttrs != null)
			{
				a = doc.CreateAttribute("detailattrs");
				a.Value = detailAttrs.Replace(" ", "");
				x.Attributes.Append(a);
			}
			if (numberAttrs != null)
			{
				a = doc.CreateAttribute("numberattrs");
				a.Value = numberAttrs.Replace(" ", "");
				x.Attributes.Append(a);
			}
			if (dlCC != null)
			{
				a = doc.CreateAttribute("dl-cc");
				a.Value = dlCC.Trim();
				x.Attributes.Append(a);
			}
			if (dlAC != null)
			{
				a = doc.CreateAttribute("dl-ac");
				a.Value = dlAC.Trim();
				x.Attributes.Append(a);
			}
			if (dlCol != null)
			{
				a = doc.CreateAttribute("dl-col");
				a.Value = dlCol.Trim();
				x.Attributes.Append(a);
			}
			if (dlNTP != null)
			{
				a = doc.CreateAttribute("dl-ntp");
				a.Value = dlNTP.Trim();
				x.Attributes.Append(a);
			}
			if (dlITP != null)
			{
				a = doc.CreateAttribute("dl-itp");
				a.Value = dlITP.Trim();
				x.Attributes.Append(a);
			}
			if (dlSubscribers != null)
			{
				a = doc.CreateAttribute("dl-subscribers");
				a.Value = dlSubscribers.Trim();
				x.Attributes.Append(a);
			}
			if (filter != null)
			{
				a = doc.CreateAttribute("filter");
				a.Value = filter.Replace(" ", "");
				x.Attributes.Append(a);
			}
			string s = x.OuterXml;
			return s;
		}
		public void Clear()
		{
			// Each proxy clears its own worker; the list is dropped once they are all cleared.
			this.dispatcherUpper = null;
			foreach (LdapProxy proxy in this.ldapProxies)
			{
				proxy.Clear();
			}
			this.ldapProxies.Clear();
			this.ldapProxies = null;
		}
		public void Query(string server, ulong port, bool ldapTLS,
			string user, string pw,
			string baseDN, string filter, string[] attrs,
			ulong sizeLimit, object userContext)
		{
			// Proxies are reused across queries, so a proxy's previous result cursor is discarded
			// when the new query is queued.
			LdapProxy proxy = this.GetOrSetProxy(server, port, ldapTLS, user, pw);
			if (Tracer.traceToBuf)
			{
				Tracer.WriteLine("Ldap: Query, server={0}:{1} base={2} sz={3} filter={4}", server, port, baseDN, sizeLimit, filter);
				if (attrs != null && attrs.Length > 0)
				{
					// Joins the attribute names with commas for the trace line only.
					string a = null;
					foreach (string s in attrs)
					{
						if (a != null)
							a += ",";
						a += s;
					}
					if(a != null)
						Tracer.WriteLine("\t attrs={0}", a);
				}
			}
			proxy.Query(baseDN, filter, attrs, sizeLimit, userContext);
		}
		public bool GetNextObject(object ctx)
		{
			// The context must be the LdapProxy handed to the GUI with the search response; any
			// other object just yields false.
			LdapProxy proxy = ctx as LdapProxy; ;
			return (proxy != null && proxy.GetNextObject());
		}
		public bool GetNextAttribute(object ctx, out string name, out string value)
		{
			name = null;
			value = null;
			LdapProxy proxy = ctx as LdapProxy; ;
			return (proxy != null && proxy.GetNextAttribute(out name, out value));
		}
		public void RewindAttributes(object ctx)
		{
			LdapProxy proxy = ctx as LdapProxy; ;
			if(proxy != null)
				proxy.RewindAttributes();
		}
		public void RewindResponse(object ctx)
		{
			LdapProxy proxy = ctx as LdapProxy; ;
			if (proxy != null)
				proxy.RewindResponse();
		}

		public string CalcDisplayFromReverseLookupResponse(ILdapConfig config, object ctx, int matchedIndex)
		{
			// Reads only the entry at the zero-based matchedIndex, normally taken from
			// IsReverseLookupMatching, which rewinds the cursor so this walk starts at the first
			// entry. The loop still consumes every entry and does not rewind at the end.
			int numDisplayAttrs = config.displayAttrs.Length;
			if (matchedIndex >= 0 && numDisplayAttrs > 0)
			{
				int index = -1;
				string[] matches = new string[numDisplayAttrs];
				bool found = false;
				while (GetNextObject(ctx))
				{
					index++;
					if (index == matchedIndex)
					{
						string attrName, attrValue;
						while (GetNextAttribute(ctx, out attrName, out attrValue))
						{
							for (int i = 0; i < numDisplayAttrs; i++)
							{
								// Names are compared ignoring case; if an attribute repeats, its
								// last value wins.
								if (config.displayAttrs[i].Equals(attrName, StringComparison.CurrentCultureIgnoreCase))
								{
									matches[i] = attrValue;
									found = true;
								}
							}
						}
					}
				}
				if (found)
				{
					// Joins in displayAttrs order. A null slot adds nothing, but later values
					// still get a comma: {"John", null} gives "John,", while {null, "Doe"} gives
					// "Doe".
					string s = null;
					foreach (string a in matches)
					{
						if (s != null)
							s = s + "," + a;
						else
							s = a;
					}
					matches = null;
					return s;
				}
			}

			return null;
		}

		public bool IsReverseLookupMatching(ILdapConfig config, string lookupNumber, object ctx, out int matchedIndex)
		{
			// The lookup number is canonicalized through the config and trimmed the same way as
			// each stored number, so both sides compare in one form.
			string lookupCanonical = config.TryCanonicalNumberFromPrefixedNumber(lookupNumber);
			string lookupTrimmed = lookupCanonical != null ? Util.TrimCanonicalNumber(lookupCanonical) : null;

			matchedIndex = -1;

			while (GetNextObject(ctx))
			{
				matchedIndex++;
				string attrName, attrValue;

				while (GetNextAttribute(ctx, out attrName, out attrValue))
				{
					// Only attributes whose configured semantic is Number take part in the match.
					ILdapAttribute type = config.attrPool.GetAttributeTypeByName(attrName);
					ILdapAttributeSemantic sem = config.attrPool.GetAttributeSemanticByType(type);

					if (sem == ILdapAttributeSemantic.Number)
					{
						string attrTrimmed = Util.TrimCanonicalNumber(attrValue);

						if (string.Compare(lookupTrimmed, attrTrimmed) == 0)
						{
							if (Tracer.traceToBuf)
								Tracer.WriteLine("IsReverseLookupMatching: matched-attr={0} val={1} idx={2}", attrName, attrValue, matchedIndex);
							// Rewinding on both exits leaves the cursor at the first entry for the
							// next reader.
							RewindResponse(ctx);
							return true;
						}
					}
				}
			}

			matchedIndex = -1;
			RewindResponse(ctx);
			return false;
		}

		public string CalcDisplayFromForwardResponse(ILdapConfig config, object ctx)
		{
			// Reads only the current entry, so the caller must have moved onto one with
			// GetNextObject first; with no current entry this returns null.
			int numDisplayAttrs = config.displayAttrs.Length;
			if (numDisplayAttrs > 0)
			{
				string[] matches = new string[numDisplayAttrs];
				bool found = false;
				string attrName, attrValue;
				while (GetNextAttribute(ctx, out attrName, out attrValue))
				{
					for (int i = 0; i < numDisplayAttrs; i++)
					{
						if (config.displayAttrs[i].Equals(attrName, StringComparison.CurrentCultureIgnoreCase))
						{
							matches[i] = attrValue;
							found = true;
						}
					}
				}

				if (found)
				{
					string s = null;
					foreach (string a in matches)
					{
						if (s != null)
							s = s + "," + a;
						else
							s = a;
					}
					matches = null;
					return s;
				}
			}
			return null;
		}

		public string GetSupportStatistics()
		{
			// Stays null when there are no proxies. Each proxy arms a deferred clear of its
			// counters, so every report covers the interval since the previous one.
			string s = null;
			foreach (LdapProxy proxy in this.ldapProxies)
			{
				s += string.Format("\r\nLDAP-Stats: {0}", proxy.GetSupportStatistics());
			}
			return s;
		}

		//
		// private-helpers
		//
		LdapProxy GetOrSetProxy(string server, ulong port, bool ldapTLS,
			string user, string pw)
		{
			// TLS on the default or unset port moves to 636; a non-TLS query with port 0 gets a
			// proxy on 389.
			if (ldapTLS && (port == 0 || port == 389))
				port = 636;

			foreach (LdapProxy p in this.ldapProxies)
			{
				// The first proxy that accepts server, port, user and password is reused; the TLS
				// flag is not part of this check.
				if (p.IsAppropriate(server, port, user, pw))
					return p;
			}
			// need new
			LdapProxy newProxy = new LdapProxy(this, server, (int)(port == 0 ? 389 : port), ldapTLS, user, pw);
			this.ldapProxies.Add(newProxy);
			return newProxy;
		}
	}

	/// <summary>
	/// Counters for one proxy. The public fields can be written directly, but only the properties
	/// run the deferred clear.
	/// </summary>
	public class LdapStatistics : ILdapStatistics
	{
		internal MinMaxAvg avgRequestTime;

		ulong _queries;
		public ulong _answers_success = 0;
		public ulong _answers_success_entries = 0;
		public ulong _answers_success_no_entries = 0;
		public ulong _answers_error = 0;
		public ulong _answers_error_limit = 0;

		bool clearRequested;

		public LdapStatistics()
		{
			this.avgRequestTime = new MinMaxAvg(10.0, 0);
		}
		public void Reset()
		{
			this.queries = 0;
			this.answers_error = 0;
			this.answers_success = 0;
			this.answers_success_entries = 0;
			this.answers_success_no_entries = 0;
			this.answers_error_limit = 0;
			this.clearRequested = false;
		}

		/// <summary>
		/// Every property setter first applies a pending clear, so values already reported stay
		/// readable until the next counter update.
		/// </summary>
		public ulong queries { get { return _queries; } set { EvalReset(); _queries = value; } }
		public ulong answers_success { get { return _answers_success; } set { EvalReset(); _answers_success = value; } }
		public ulong answers_success_entries { get { return _answers_success_entries; } set { EvalReset(); _answers_success_entries = value; } }
		public ulong answers_success_no_entries { get { return _answers_success_no_entries; } set { EvalReset(); _answers_success_no_entries = value; } }
		public ulong answers_error { get { return _answers_error; } set { EvalReset(); _answers_error = value; } }
		public ulong answers_error_limit { get { return _answers_error_limit; } set { EvalReset(); _answers_error_limit = value; } }

		// XML context so that we can get these values into pbx statistics
		// the backend tool will trigger this method with a certain cadence
		//
		public string GetSupportStatistics()
		{
			string avgListCountCtx = avgRequestTime.GetSupportContext("req-time", "ms");
			string s = string.Format("queries={0} errors={1} success={2} success-entries={3} success-no-entries={4} err-limit={5} {6}",
				this.queries, this.answers_error, this.answers_success, this.answers_success_entries, this.answers_success_no_entries,
				answers_error_limit, avgListCountCtx);
			return s;
		}
		/// <summary>
		/// Only arms the clear; the counters are reset on the next property write.
		/// </summary>
		public void PrepareClearSupportStatistics()
		{
			this.clearRequested = true;
			this.avgRequestTime.PrepareClear();
		}
		public void ClearSupportStatistics()
		{
			this.Reset();

			// clear the average data now
			avgRequestTime.Clear();
		}
		void EvalReset()
		{
			if(this.clearRequested)
			{
				// The flag is dropped before clearing because Reset writes through the same
				// setters, and a flag still set would make it call itself again.
				this.clearRequested = false;
				this.ClearSupportStatistics();
			}
		}
	}
	/// <summary>
	/// Owns one worker and the cursor over the latest search response: the entry list, the entry
	/// index, the attribute index and the current entry.
	/// </summary>
	class LdapProxy
	{
		internal Ldap parent;

		LdapWorker worker;
		LdapStatistics stats; // the overall statistics, irrespective of where we'll put them
		SearchResultEntryCollection tempEntries;
		int tempEntryIndex;
		int tempAttrIndex;
		SearchResultEntry tempCurrentEntry;

		public LdapProxy(Ldap parent,
			string server, int port, bool ldapTLS,
			string user, string pw)
		{
			this.parent = parent;
			this.worker = new LdapWorker(this, server, port, ldapTLS, user, pw);
			this.stats = new LdapStatistics();
		}

		//
		// helpers
		//
		internal bool IsAppropriate(string server, ulong port, string user, string pw)
		{
			return (worker != null && worker.IsAppropriate(server, port, user, pw));
		}
		internal void Query(string baseDN, string filter, string[] attrs, ulong sizeLimit, object userContext)
		{
			try
			{
				// reentrancy guard
				if (this.worker == null)
					return;

				// form a task and queue it to the worker
				this.ResetTempContext();
				LdapWorkerTask task = new LdapWorkerTask(baseDN, filter, attrs, sizeLimit, userContext);
				this.worker.Enqueue(task);

				// statistics
				stats.queries++;
			}
			catch (Exception e)
			{
				// Failures are traced and swallowed; the caller gets no signal and the query is
				// not counted.
				Tracer.WriteLine("Ldap Query Exception={0}", e.Message);
			}
		}
		internal void Clear()
		{
			this.parent = null;
			if(this.worker != null)
				this.worker.Clear();
			this.worker = null;
		}
		internal bool GetNextObject()
		{
			bool ret;

			try
			{
				this.tempAttrIndex = 0;
				// Post-increment: with two entries, successive calls return true, true, then
				// false. Any move also restarts the attribute walk.
				int index = this.tempEntryIndex++;
				if (this.tempEntries != null && this.tempEntries.Count > 0 && index >= 0 && index < this.tempEntries.Count)
				{
					this.tempCurrentEntry = this.tempEntries[index];
					ret = true;
				}
				else
					ret = false;
			}
			catch
			{
				ret = false;
			}

			return ret;
		}
		internal bool GetNextAttribute(out string name, out string value)
		{
			name = null;
			value = null;
			try
			{
				if (this.tempCurrentEntry == null || this.tempCurrentEntry.Attributes == null || this.tempCurrentEntry.Attributes.Count <= 0)
					return false;

				// Each call enumerates again from the first attribute up to tempAttrIndex. An
				// attribute with no usable value still advances the index, and the loop then
				// matches the next one, so such attributes are skipped inside one call: with
				// attributes a="" and b="x", the first call returns b.
				System.Collections.IEnumerator itr = this.tempCurrentEntry.Attributes.GetEnumerator();
				int count = 0;
				while (itr.MoveNext())
				{
					if (count++ == this.tempAttrIndex)
					{
						this.tempAttrIndex++;
						System.Collections.DictionaryEntry curr = (System.Collections.DictionaryEntry)itr.Current;
						System.DirectoryServices.Protocols.DirectoryAttribute a = curr.Value as System.DirectoryServices.Protocols.DirectoryAttribute;

						name = a.Name;

						// try the strongly typed string array
						string[] strings = null;
						try
						{
							// If the values cannot be read as strings, the attribute is treated as
							// having no value.
							strings = a.GetValues(typeof(string)) as string[];
						}
						catch
						{
						}
						if (strings != null && strings.Length > 0)
						{
							for (int i = 0; i < strings.Length; i++)
							{
								if (strings[i] != null)
								{
									value = strings[i];
									break;
								}
							}
						}

						// use first non-null/non-empty value
						if (!string.IsNullOrEmpty(value))
						{
							return true;
						}
					}
				}
				// Reached when no attribute remains at or after the current index.
				return false;
			}
			catch (Exception e)
			{
				Tracer.LogException(e, "GetNextAttribute");
				return false;
			}
		}
		internal void RewindAttributes()
		{
			// Restarts the attribute walk of the same entry without moving to another entry.
			this.tempAttrIndex = 0;
		}
		internal void RewindResponse()
		{
			// After this, GetNextObject starts again at the first entry.
			this.tempCurrentEntry = null;
			this.tempEntryIndex = 0;
			this.tempAttrIndex = 0;
		}

		internal void WorkerResponseCallback(object e)
		{
			try
			{
				LdapWorkerResponse res = e as LdapWorkerResponse;

				this.ResetTempContext();

				// The GUI is notified inside this call with this proxy as context; the entries
				// stay readable until the next query or response resets the cursor.
				this.ProcessSearchResponse(res.response, res.userState);

				// add statistics sample
				if (res.reqTimeMS > 0.0)
				{
					this.stats.avgRequestTime.Sample(res.reqTimeMS);
				}

				// clear payloads
				res.Clear();
			}
			catch (Exception exp)
			{
				Tracer.WriteLine("Ldap Exception={0}", exp.Message);
			}
		}
		internal void WorkerResponseException(object e)
		{
			try
			{
				ILdapResponseCode uiResult = ILdapResponseCode.LDAP_RES_SUCCESS;
				string uiMessage = null;

				// must do before anything else
				this.ResetTempContext();

				Exception resultException = e as Exception;
				DirectoryOperationException dirEx = e as DirectoryOperationException;

				uiMessage = resultException.Message;
				// Only DirectoryOperationException carries an LDAP result code; any other
				// exception gives 0, which leaves the result at LDAP_RES_SUCCESS and the counters
				// unchanged.
				Int32 ldapResultCode = dirEx != null ? ((Int32)dirEx.Response.ResultCode) : 0;
				// Only codes 1 to 53 are mapped onto ILdapResponseCode and counted as errors.
				if (uiMessage != null && ldapResultCode > 0 && ldapResultCode <= 53)
				{
					uiResult = (ILdapResponseCode)ldapResultCode;

					if (Tracer.traceToBuf)
						Tracer.WriteLine("LDAP: result={0} int={1}", uiResult.ToString(), ldapResultCode);
					stats.answers_error++;
					if (ldapResultCode == 4) // SIZELIMIT_EXCEEDED
					{
						stats.answers_error_limit++;
					}
				}

				// notify up (typically to set idle)
				parent.gui.LdapGuiResponseError(uiMessage, uiResult);
			}
			catch { }
		}
		internal void LogWarning(object e)
		{
			try
			{
				// After Clear the parent is gone, so the warning is dropped.
				if(parent != null)
					parent.gui.LdapGuiLogWarning("LDAP", e as Exception);
			}
			catch { }
		}
		internal string GetSupportStatistics()
		{
			// Returns the snapshot before arming the clear, so the values being reported are never
			// lost.
			string s = this.stats.GetSupportStatistics();
			this.stats.PrepareClearSupportStatistics();
			return s;
		}

		//
		// helpers
		//
		private void ProcessSearchResponse(SearchResponse response, object userState)
		{
			this.ResetTempContext();

			this.tempEntries = response.Entries;
			// A response with a null entry list counts as zero entries.
			int entryCount = response.Entries != null ? response.Entries.Count : 0;

			if (Tracer.traceToBuf)
				Tracer.WriteLine("LDAP: result={0} entries={1}", response.ResultCode, response.Entries != null ? response.Entries.Count : 0);

			// notify up
			this.parent.gui.LdapGuiOnSearchResponse(this, userState);

			switch (response.ResultCode)
			{
				// A success adds to success and to exactly one of the entries or no-entries
				// counters.
				case ResultCode.Success:
					if (entryCount > 0)
					{
						stats.answers_success++;
						stats.answers_success_entries++;
					}
					else
					{
						stats.answers_success++;
						stats.answers_success_no_entries++;
					}
					break;
				case ResultCode.SizeLimitExceeded:
					// A size-limit result counts as a limit error here and also as a general error
					// below.
					stats.answers_error_limit++;
					break;
				default:
					break;
			}
			// Every non-success code, including a size-limit result, adds one error.
			if(response.ResultCode != ResultCode.Success)
				stats.answers_error++;
		}
		private void ResetTempContext()
		{
			// Clears the whole cursor, so nothing is readable until a new response is stored.
			this.tempCurrentEntry = null;
			this.tempEntries = null;
			this.tempEntryIndex = 0;
			this.tempAttrIndex = 0;
		}
	}
}
