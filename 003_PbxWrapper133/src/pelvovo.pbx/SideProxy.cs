/*
 * Keeps a secondary connection to one PBX and mirrors its user and group data for the rest of the
 * library. It uses three web-service client objects, for requests, polling and echo, each in its
 * own connection group. SetupProxy parses the URL, configures the clients and sends a Version
 * request. The Version reply registers the location and sends Initialize for the query user; the
 * Initialize reply stores the session handle and key, starts the echo watchdog and starts polling,
 * which feeds user data into groupDB. Every completion arrives on a network thread and is posted
 * to the dispatcher captured in the constructor. SideProxyUser holds one user built from that poll
 * data.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using pelvovo.pbx.com.pelvovo.www;
using System.Web.Services.Protocols;
using pelvovo.pbx;
using pelvovo.util;

namespace pelvovo.pbx
{
	/// <summary>
	/// Owns the session state for one PBX; Clear returns it to the unconnected state, and the echo
	/// watchdog calls Clear through RemoveFromProxyList when the PBX stops answering.
	/// </summary>
	internal class SideProxy
	{
		#region member & variables
		/// <summary>
		/// Owner object used for notifications, traces, the event log, the location database and
		/// configuration lookups.
		/// </summary>
		private Lower lower;

		/// <summary>
		/// Separate clients keep a pending poll from holding up request or echo calls. All three
		/// are null before SetupProxy and after Clear.
		/// </summary>
		private pbx.com.pelvovo.www.pbx pbxReq = null;
		private pbx.com.pelvovo.www.pbx pbxPoll = null;
		private pbx.com.pelvovo.www.pbx pbxEcho = null;

		/// <summary>
		/// Captured from the constructing thread; a null context leaves this null, and any other
		/// context type makes the cast throw InvalidCastException.
		/// </summary>
		private DispatcherSynchronizationContext dispatcherUpper;

		private string account = null;
		private string password = null;

		/// <summary>
		/// When null or empty, InitalizeQueryUser sends no Initialize, so no session, poll loop or
		/// echo watchdog starts.
		/// </summary>
		private string queryUser = null;

		/// <summary>
		/// Zero means no session; isClosing tests it, and a poll error resets it to zero to end the
		/// poll loop.
		/// </summary>
		private int session_handle = 0;
		/// <summary>
		/// Received in the Initialize reply and sent back with every echo request.
		/// </summary>
		private int key = 0;

		internal string ip = null;
		internal bool isHTTPS = false;
		internal string pbxMod = null;
		/// <summary>
		/// Used as the key for the nosoap configuration lookup and in trace and notification text;
		/// Clear resets it to null.
		/// </summary>
		internal string location = null;

		internal bool isMaster = false;
		/// <summary>
		/// Set by ReadConfigParameters; when true, Initialize is never sent for this PBX.
		/// </summary>
		internal bool noSoap = false;

		/// <summary>
		/// Taken from the Version reply and used only in notification text.
		/// </summary>
		private int version = 0;

		private SideProxyGroupDB groupDB;

		/// <summary>
		/// Created on first start with a 10 second interval and reused after that.
		/// </summary>
		private DispatcherTimer echoTimer;
		/// <summary>
		/// Set by each tick that sends an echo and cleared by EchoTimerStart after a positive echo
		/// reply; a tick that finds it still set removes the proxy.
		/// </summary>
		private bool echoWatchTimeout = false;
		#endregion

		#region outer-interface
		/// <summary>
		/// Must run on a dispatcher thread, because every later completion is posted to the context
		/// captured here.
		/// </summary>
		internal SideProxy(Lower lower)
		{
			this.dispatcherUpper = (DispatcherSynchronizationContext)SynchronizationContext.Current;
			this.lower = lower;
			groupDB = new SideProxyGroupDB();
		}

		/// <summary>
		/// Initialize the proxy for communication with a pbx.
		/// </summary>
		/// <param name="pbx_url">URI to connect</param>
		/// <param name="user">User as which we are operating</param>
		/// <param name="password">The password for the user</param>
		/// <param name="queryUser">The user for admin operations.</param>
		/// <param name="isMaster">True if the pbx we are connecting is the master</param>
		internal bool SetupProxy(string pbx_url, string user, string password, string queryUser, bool isMaster)
		{
			this.isMaster = isMaster;

			pbxReq = new pbx.com.pelvovo.www.pbx();
			pbxPoll = new pbx.com.pelvovo.www.pbx();
			pbxEcho = new pbx.com.pelvovo.www.pbx();
			if (pbxReq == null || pbxPoll == null || pbxEcho == null)
			{
				return false;
			}
			// Poll and echo share the second GUID, but their different prefixes still give them
			// separate connection groups.
			Guid connectionGroupID = Guid.NewGuid();
			Guid connectionGroupID1 = Guid.NewGuid();

			this.account = user;
			this.password = password;

			this.queryUser = queryUser;
			#region parse url
			// Extract prefix 
			Regex re = new Regex("((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>.*)");
			Match match = re.Match(pbx_url);
			if (match != null && match.Success)
			{
				ip = match.Result("${IP}");
				string scheme = match.Result("${SCHEME}");
				isHTTPS = (scheme != null ? 0 == String.Compare("https://", scheme, true) : false);
			}

			// Extract the Suffix PBX1, PBX2, PBX3... This indicates the multiserver configuration mode
			string modString = null;
			if (match.Success)
			{
				modString = match.Result("${PATH}");
			}

			if (modString != null && modString.Length > 0)
			{
				// Takes the first path segment: "/PBX2/soap" gives "PBX2", while "/soap" gives
				// "soap", which the case-sensitive "PBX" prefix test rejects, leaving pbxMod null.
				re = new Regex("/(?<MOD>[^/]*)");
				Match mod_match = re.Match(modString);
				match = mod_match;
				if (mod_match != null && match.Success)
				{
					pbxMod = match.Result("${MOD}");

					if (pbxMod != null && !pbxMod.StartsWith("PBX"))
					{
						pbxMod = null;
					}
				}
			}
			#endregion

			#region Initialize Service Endpoints
			// Only the request client gets the 5000 ms timeout; the poll and echo clients keep the
			// client's default timeout.
			pbxReq.Credentials = new NetworkCredential(user, password, "");
			pbxReq.Url = pbx_url;
			pbxReq.PreAuthenticate = true;
			pbxReq.ConnectionGroupName = "req" + connectionGroupID.ToString();
			pbxReq.Timeout = 5000;
			pbxReq.FindUserCompleted += new FindUserCompletedEventHandler(llFindUserCompleted);
			pbxReq.LocationUrlCompleted += new LocationUrlCompletedEventHandler(llLocationUrlCompleted);
			pbxReq.CallsCompleted += new CallsCompletedEventHandler(llCallsCompleted);
			pbxReq.InitializeCompleted += new InitializeCompletedEventHandler(llInitializeCompleted);
			pbxReq.AdminCompleted += new AdminCompletedEventHandler(llAdminCompleted);
			pbxReq.VersionCompleted += new VersionCompletedEventHandler(llVersionCompleted);

			pbxPoll.Credentials = new NetworkCredential(user, password, "");
			pbxPoll.Url = pbx_url;
			pbxPoll.PreAuthenticate = true;
			pbxPoll.ConnectionGroupName = "poll" + connectionGroupID1.ToString();
			pbxPoll.PollCompleted += new PollCompletedEventHandler(llPollCompleted);

			pbxEcho.Credentials = new NetworkCredential(user, password, "");
			pbxEcho.Url = pbx_url;
			pbxEcho.PreAuthenticate = true;
			pbxEcho.ConnectionGroupName = "echo" + connectionGroupID1.ToString();
			pbxEcho.EchoCompleted += new EchoCompletedEventHandler(llEchoCompleted);
			#endregion

			// Starts the Version, Initialize and Poll chain; true is returned before any reply
			// comes back.
			Version();
			return true;
		}

		/// <summary>
		/// Stops the watchdog first so no tick runs against the cleared clients. The session is
		/// ended only when a positive handle exists. Once the clients are null, the public calls
		/// throw and InitializeCompleted returns early.
		/// </summary>
		internal void Clear()
		{
			EchoTimerStop();
			if (pbxReq != null)
			{
				pbxReq.Abort();
				if (session_handle > 0)
				{
					pbxReq.EndAsync(session_handle);
				}
			}
			if (pbxPoll != null)
			{
				pbxPoll.Abort();
			}
			if (pbxEcho != null)
			{
				pbxEcho.Abort();
			}
			session_handle = 0;
			pbxReq = null;
			pbxPoll = null;
			pbxEcho = null;
			location = null;
			groupDB.Clear();
		}

		/// <summary>
		/// Runs when an echo round got no positive reply. The message is built before Clear, so it
		/// still shows the location and whether a session handle existed.
		/// </summary>
		private void RemoveFromProxyList()
		{
			lower.locationDB.RemoveProxy(this);
			lower.Notify(IPbxNotify.PbxLocationDropped, String.Format("Lost PBX contact: PBX='{0}' IP={1} Session-ID='{2}' Version='{3}'", location, ip, (session_handle > 0 ? "OK" : "Not OK"), version), null);
			Clear();
		}

		/// <summary>
		/// These queries read only groupDB, which is filled by poll results and emptied by Clear.
		/// </summary>
		internal IGroup[] GetGroups()
		{
			return groupDB.GetGroups();
		}
		internal IUser[] GetGroupMembers(string groupName)
		{
			return groupDB.GetGroupMembers(groupName);
		}
		internal IUser[] FindGroupMembersByCN(string group, string cn, int count)
		{
			return groupDB.FindGroupMembersByCN(group, cn, count);
		}
		internal IUser[] FindGroupMembersByH323(string group, string h323, int count)
		{
			return groupDB.FindGroupMembersByH323(group, h323, count);
		}
		#endregion

		#region Soap-Callback-Handler & Accessors
		/* findUser */
		private void llFindUserCompleted(object sender, FindUserCompletedEventArgs e)
		{
			// Runs on the network thread; the arguments are posted so that handling, and any state
			// they touch, stays on the dispatcher thread.
			SendOrPostCallback cb = new SendOrPostCallback(FindUserCompleted);
			dispatcherUpper.Post(cb, e);
		}
		private void FindUserCompleted(object e)
		{
			try
			{
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
					lower.ExceptionTrace(ip, "Helper Proxy:FindUser operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}
				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}
				// UserState must be a FindUserContext; any other type throws here and is reported
				// through ExceptionOcurred.
				FindUserContext userContext = (FindUserContext)((AsyncCompletedEventArgs)e).UserState;
				userContext.FindUserCompleted(e);
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(ip, "Helper Proxy:FindUser Completed", ex);
			}
		}

		private void llLocationUrlCompleted(object sender, LocationUrlCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(LocationUrlCompleted);
			dispatcherUpper.Post(cb, e);
		}
		private void LocationUrlCompleted(object e)
		{
			try
			{
				AsyncCompletedEventArgs args = (AsyncCompletedEventArgs)e;

				Exception ex = args.Error;
				if (ex != null)
				{
					lower.ExceptionTrace(ip, "Helper Proxy:LocationURL operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}
				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}
				// Uses exact type equality, so a subclass or any other state is dropped without a
				// trace.
				if (args.UserState != null && typeof(FindUserContext) == args.UserState.GetType())
				{
					FindUserContext findUserContext = (FindUserContext)args.UserState;
					findUserContext.LocationUrlCompleted(e);
					return;
				}
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(ip, "Helper Proxy:LocationUrl Completed", ex);
			}
		}

		/* calls */
		private void llCallsCompleted(object sender, CallsCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(CallsCompleted);
			dispatcherUpper.Post(cb, e);
		}
		internal void CallsAsync(string cn, object userState)
		{
			throw_if_unavailable();
			// The current session_handle is sent as it is, even when it is zero.
			pbxReq.CallsAsync(session_handle, cn, userState);
		}
		private void CallsCompleted(object e)
		{
			try
			{
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
					lower.ExceptionTrace(ip, "Helper Proxy:GetCalls operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}
				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}
				GetCallsContext userContext = (GetCallsContext)((AsyncCompletedEventArgs)e).UserState;
				userContext.GetCallsCompleted(e);
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(ip, "Helper Proxy:Calls Completed", ex);
			}
		}


		/* admin */
		private void llAdminCompleted(object sender, AdminCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(AdminCompleted);
			dispatcherUpper.Post(cb, e);
		}
		internal void AdminAsync(string xml, object userState)
		{
			throw_if_unavailable();
			// AdminCompleted casts the state to AdminContext, so callers that need the reply must
			// pass one.
			pbxReq.AdminAsync(xml, userState != null ? userState : new AsyncRequestContext(lower, null));
		}
		private void AdminCompleted(object e)
		{
			try
			{
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
					lower.ExceptionTrace(ip, "Helper Proxy:Admin(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}
				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}
				AdminContext userContext = (AdminContext)((AsyncCompletedEventArgs)e).UserState;
				userContext.AdminCompleted(e);
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(ip, "Helper Proxy:Admin Completed", ex);
			}
		}


		/* initialize */
		private void InitalizeQueryUser()
		{
			// noSoap is checked again after ReadConfigParameters because that call can set it.
			// When noSoap is true, the method only writes the "Neglecting" trace.
			if (!noSoap)
			{
				ReadConfigParameters();

				if (!noSoap)
				{
					if (queryUser != null && queryUser.Length > 0)
					{
						string user_agent;
						FileVersionInfo fileVerInfo = UtilFileIO.GetApplicationVersion(out user_agent);
						// For example, "agent Product[1.2] (Query)"; when no file version info is
						// found, ".NET 3.0" is used instead.
						string webAgent = (fileVerInfo != null ? (user_agent + " " + fileVerInfo.ProductName + "[" + fileVerInfo.ProductVersion + "] (Query)") : ".NET 3.0");
						Tracer.WriteLine("InitializeQueryUser: ip={0} user={1}", ip, queryUser);
						pbxReq.InitializeAsync(queryUser, webAgent, true, false, true, true, new AsyncRequestContext(lower, null));
					}

					return;
				}
			}

			Tracer.WriteLine("InitalizeQueryUser: Neglecting pbx='{0}'", location);
		}
		private void llInitializeCompleted(object sender, InitializeCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(InitializeCompleted);
			dispatcherUpper.Post(cb, e);
		}
		private void InitializeCompleted(object e)
		{
			try
			{
				// The watchdog starts before any checks, so even a failed Initialize is followed
				// by echo checks. With no session, isClosing makes EchoCompleted ignore every
				// reply, so the proxy is removed on the second tick.
				EchoTimerStart();

				if (pbxReq == null)
				{
					return;
				}

				Exception ex = ((InitializeCompletedEventArgs)e).Error;
				if (ex != null)
				{
					lower.ExceptionTrace(ip, "Helper Proxy:Initialize operation", ex);
					lower.Notify(IPbxNotify.Warning, String.Format("Initialize Failed! PBX='{0}' IP={1} Version='{2}'", location, ip, version), ex);
					return;
				}
				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}
				this.session_handle = ((InitializeCompletedEventArgs)e).Result;
				key = ((InitializeCompletedEventArgs)e).key;

				Tracer.WriteLine("InitializeQueryUser: ip={0} handle={1}", ip, session_handle);
				// A zero handle leaves polling off; a nonzero handle starts the poll loop that
				// llPollCompleted keeps going.
				if (session_handle != 0)
				{
					PollAsync();
				}
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(ip, "Helper Proxy:Initialize Completed", ex);
			}
		}

		/* Poll  */
		internal void PollAsync()
		{
			// Only pbxReq is checked, although the call goes through pbxPoll.
			throw_if_unavailable();
			pbxPoll.PollAsync(session_handle);
		}
		/// <summary>
		/// Runs on the network thread. The next poll is sent before this result is posted, so a
		/// request stays pending while the dispatcher handles the data. After an error, one more
		/// poll is still sent; PollCompleted then zeroes the handle, and that poll's completion
		/// stops the loop here.
		/// </summary>
		private void llPollCompleted(object sender, PollCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(PollCompleted);
			if (isClosing())
			{
				return;
			}
			PollAsync();
			dispatcherUpper.Post(cb, e);
		}
		private void PollCompleted(object e)
		{
			try
			{
				if (isClosing())
				{
					return;
				}

				Exception ex = ((PollCompletedEventArgs)e).Error;
				if (ex != null)
				{
					session_handle = 0;
					lower.ExceptionTrace(ip, "Helper Proxy:Poll Completed", ex);
					return;
				}
				AnyInfo info = ((PollCompletedEventArgs)e).Result;
				// A null user array throws here and is traced by the catch. Entries whose exact
				// type is not UserInfo are skipped.
				for (int i = 0; i < info.user.Length; i++)
				{
					if (info.user[i].GetType() == typeof(pbx.com.pelvovo.www.UserInfo))
					{
						groupDB.HandlerUserInfo(info.user[i]);
					}
				}
			}
			catch (Exception ex)
			{
				lower.ExceptionTrace(ip, "Helper Proxy:Poll Completed", ex);
			}
		}


		/* echo stuff */
		private void llEchoCompleted(object sender, EchoCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(EchoCompleted);
			dispatcherUpper.Post(cb, e);
		}
		internal void EchoAsync(object userState)
		{
			throw_if_unavailable();
			// Passes the session handle and key from the Initialize reply; a null state is
			// replaced by a default context.
			pbxEcho.EchoAsync(session_handle, key, userState != null ? userState : new AsyncRequestContext(lower, null));
		}
		private void EchoCompleted(object e)
		{
			// Error replies, zero results and replies while no session exists all leave
			// echoWatchTimeout set, so the next tick removes the proxy. Only a positive result
			// calls EchoTimerStart, which clears the flag and keeps the proxy.
			if (isClosing())
			{
				return;
			}

			Exception ex = ((AsyncCompletedEventArgs)e).Error;
			if (ex != null)
			{
				return;
			}
			try
			{
				int ok = ((EchoCompletedEventArgs)e).Result;
				if (ok > 0)
				{
					EchoTimerStart();
				}
			}
			catch
			{
			}
		}
		#endregion

		#region private helper methods
		/// <summary>
		/// Returns "cn=…,loc=…" for FindUserContext and GetCallsContext states, matched by exact
		/// type, and an empty string for any other state.
		/// </summary>
		private string GetFriendlyExceptionContext(AsyncCompletedEventArgs args)
		{
			if (args.UserState != null)
			{
				if (typeof(FindUserContext) == args.UserState.GetType())
				{
					FindUserContext context = (FindUserContext)args.UserState;
					return "cn=" + context.cn + ",loc=" + context.loc;
				}
				if (typeof(GetCallsContext) == args.UserState.GetType())
				{
					GetCallsContext context = (GetCallsContext)args.UserState;
					return "cn=" + context.cn + ",loc=" + context.loc;
				}
			}
			return "";
		}
		private void throw_if_no_pbx()
		{
			if (pbxReq == null)
			{
				throw new Exception("pbx helper proxy is unavailable!");
			}
		}
		/// <summary>
		/// Throws a plain Exception after Clear or before SetupProxy, because both leave pbxReq
		/// null.
		/// </summary>
		private void throw_if_unavailable()
		{
			throw_if_no_pbx();
		}
		/// <summary>
		/// Logs the error message to the event log, so the result is true only when Error is set.
		/// </summary>
		private bool IsCompletionError(AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				lower.WriteEventLog("helper proxy: completion error=" + e.Error.Message.ToString());
				return true;
			}
			return false;
		}
		/// <summary>
		/// Treats a zero session handle as closing; both the poll loop and echo handling stop on
		/// it.
		/// </summary>
		private bool isClosing()
		{
			if (session_handle == 0)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region ConfigParameters
		/// <summary>
		/// When the upper lookup delegate is null, noSoap keeps its current value.
		/// </summary>
		internal void ReadConfigParameters()
		{
			if (lower.upperConfigSearchXmlList != null)
			{
				noSoap = lower.upperConfigSearchXmlList("nosoap", "pbx", "name", location);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Get the request proxy represented by this instance.
		/// </summary>
		/// <returns></returns>
		internal pbx.com.pelvovo.www.pbx GetReqProxy() 
		{
			return pbxReq;
		}
		/// <summary>
		/// Check if the url is is equals.
		/// </summary>
		/// <param name="testUrl">The exact url to test.</param>
		/// <returns>Ture, if url is exactly the same, false otherwise.</returns>
		internal bool EqualsUrl(string testUrl)
		{
			// The comparison is exact and case-sensitive, and the result is always false after
			// Clear.
			if (String.IsNullOrEmpty(testUrl) || pbxReq == null || String.IsNullOrEmpty(pbxReq.Url))
			{
				return false;
			}
			return pbxReq.Url.Equals(testUrl);
		}
		/// <summary>
		/// return the url of the current pbxReq-proxy
		/// </summary>
		/// <returns>the url or null if pbx is not available.</returns>
		internal string GetUrl()
		{
			return (pbxReq != null && !String.IsNullOrEmpty(pbxReq.Url) ? pbxReq.Url : null);
		}
		#endregion

		#region simple pbx http admin
		internal void PbxHTTPAdmin(string url, object context)
		{
			// An empty or null URL is ignored. Otherwise pbxReq must be set, because its
			// credentials are reused.
			if (url == null || url.Length <= 0)
			{
				return;
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			// use credentials of pbx proxy object to get access.
			request.Credentials = this.pbxReq.Credentials;
			AsyncCallback callback = new AsyncCallback(llPbxHTTPAdminCallback);
			request.BeginGetResponse(callback, new LowerHttpAdminContext(request, context));
		}
		private void llPbxHTTPAdminCallback(IAsyncResult ar)
		{
			SendOrPostCallback cb = new SendOrPostCallback(PbxHTTPAdminCompleted);
			dispatcherUpper.Post(cb, ar);
		}
		/// <summary>
		/// Reads the whole body in 256 character chunks and passes the status, body, ip, location,
		/// isMaster and the caller's context to the upper delegate. Any exception, including a
		/// WebException from EndGetResponse for an error status, is swallowed, so the caller gets
		/// no callback.
		/// </summary>
		private void PbxHTTPAdminCompleted(object e)
		{
			try
			{
				IAsyncResult ar = e as IAsyncResult;
				LowerHttpAdminContext context = (ar != null ? ar.AsyncState : null) as LowerHttpAdminContext;
				HttpWebRequest request = (context != null ? context.http : null);
				if (request != null)
				{
					HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar);
					Stream responseStream = response.GetResponseStream();
					StreamReader reader = new StreamReader(responseStream);
					char[] buffer = new char[256];
					int cnt = reader.Read(buffer, 0, 256);
					StringBuilder sb = new StringBuilder(256);
					while (cnt > 0)
					{
						sb.Append(buffer, 0, cnt);
						cnt = reader.Read(buffer, 0, 256);
					}
					if (lower.upperPBXHttpAdminCompleted != null)
					{
						lower.upperPBXHttpAdminCompleted(response.StatusCode, sb.ToString(), ip, location, isMaster, context.userContext);
					}
					response.Close();
					request.Abort();
				}
			}
			catch
			{
			}
		}
		#endregion

		#region version handling
		internal void Version()
		{
			throw_if_unavailable();
			// The reply is handled by VersionCompleted, which continues the setup chain.
			pbxReq.VersionAsync(new AsyncRequestContext(lower, null));
		}
		private void llVersionCompleted(object sender, VersionCompletedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback(VersionCompleted);
			dispatcherUpper.Post(cb, e);
		}
		private void VersionCompleted(object e)
		{
			AsyncCompletedEventArgs args = (AsyncCompletedEventArgs)e;
			// On an error the chain stops here: no Initialize is sent, so no session is opened and
			// the echo watchdog never starts.
			if (args.Error != null)
			{
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e))
			{
				return;
			}
			VersionCompletedEventArgs ver = e as VersionCompletedEventArgs;
			if (ver != null)
			{
				this.version = ver.Result;
				// Maps this proxy's URL to the location the PBX reports, and tags groupDB with the
				// same location.
				lower.locationDB.SetLocationProxy(pbxReq.Url, ver.Location);
				groupDB.location = ver.Location;
			}
			InitalizeQueryUser();
		}
		#endregion

		#region echo handling and autoremove
		private void EchoTimerStart()
		{
			if (echoTimer == null)
			{
				echoTimer = new DispatcherTimer();
				echoTimer.Tick += new EventHandler(EchoTimer_Tick);
				echoTimer.Interval = new TimeSpan(0, 0, 10);
			}
			// Each call clears the pending-echo flag.
			echoWatchTimeout = false;
			echoTimer.Start();
		}
		private void EchoTimerStop()
		{
			if (echoTimer != null)
			{
				echoTimer.Stop();
				echoWatchTimeout = false;
			}
		}
		/// <summary>
		/// A two-state watchdog. The first tick sets the flag and sends an echo. If no positive
		/// reply clears the flag before the next tick, 10 seconds later, that tick removes the
		/// proxy. Exceptions, such as EchoAsync throwing once pbxReq is null, are swallowed.
		/// </summary>
		private void EchoTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (echoWatchTimeout)
				{
					RemoveFromProxyList();
				}
				else
				{
					echoWatchTimeout = true;
					EchoAsync(new AsyncRequestContext(lower, null));
					echoTimer.Start();
				}
			}
			catch
			{
			}
		}
		#endregion
	}

	/// <summary>
	/// An IUser filled from a UserInfo. Its application context members always throw
	/// NotSupportedException.
	/// </summary>
	internal class SideProxyUser : IUser
	{
		private int p_handle = 0;

		private string p_name = null;
		private string p_guid = null;
		private int p_state = 0;
		private int p_alert = 0;
		private int p_channel = 0;
		private string p_e164 = null;
		private string p_h323 = null;

		private Group[] p_groups = null;

		private string p_loc = null;
		private string p_node = null;
		private string p_nodenum = null;
		private IPresence p_presence = null;
		private IUserType p_usertype = IUserType.None;
		private string p_other_usertype = null;
		private string p_disp = null;

		/// <summary>
		/// Holds the array that the last non-null group change replaced.
		/// </summary>
		internal Group[] oldGroups = null;
		#region IUser Member
		public int handle { get { return p_handle; } set { p_handle = value; } }
		public string name { get { return p_name; } set { p_name = value; } }
		public string guid { get { return p_guid; } set { p_guid = value; } }
		public int state { get { return p_state; } set { p_state = value; } }
		public int alert { get { return p_alert; } set { p_alert = value; } }
		public int channel { get { return p_channel; } set { p_channel = value; } }
		public string e164 { get { return p_e164; } set { p_e164 = value; } }
		public string h323 { get { return p_h323; } set { p_h323 = value; } }
		/// <summary>
		/// The setter casts, so an array whose runtime type is not Group[] throws
		/// InvalidCastException.
		/// </summary>
		public IGroup[] groups { get { return p_groups; } set { p_groups = (Group[])value; } }
		public string loc { get { return p_loc; } set { p_loc = value; } }
		public string node { get { return p_node; } set { p_node = value; } }
		public string nodenum { get { return p_nodenum; } set { p_nodenum = value; } }
		public IPresence presence { get { return p_presence; } set { p_presence = value; } }
		public IUserType usertype { get { return p_usertype; } set { p_usertype = value; } }
		public string other_usertype { get { return p_other_usertype; } set { p_other_usertype = value; } }
		public string disp { get { return p_disp; } set { p_disp = value; } }

		public void application_context_set(object hash, object val)
		{
			throw new NotSupportedException("application context is not supported by SideProxyUser");
		}

		public object application_context_get_as(object hash, Type type)
		{
			throw new NotSupportedException("application context is not supported by SideProxyUser");
		}

		public void application_context_remove(object hash)
		{
			throw new NotSupportedException("application context is not supported by SideProxyUser");
		}
		#endregion

		#region Constructor & Update
		public SideProxyUser(pbx.com.pelvovo.www.UserInfo u)
		{
			// guid is set only here; Update leaves it unchanged.
			this.guid = u.guid;
			bool haveGroupsChanged;
			Update(u, out haveGroupsChanged);
			// usertype is reset after Update, and the raw type string is kept only when
			// Upper.GetuserType maps it to Other.
			this.usertype = IUserType.None;
			if (u.type != null && u.type.Length > 0)
			{
				usertype = Upper.GetuserType(u.type);
				if (IUserType.Other == this.usertype)
				{
					other_usertype = u.type;
				}
			}
		}
		internal void Update(pbx.com.pelvovo.www.UserInfo u, out bool haveGroupsChanged)
		{
			// loc is set from u.loc first, so a "loc" info entry applied by UpdateInfo next takes
			// priority.
			name = u.cn;
			state = u.state;
			e164 = u.e164;
			h323 = u.h323;
			alert = u.alert;
			channel = u.channel;
			loc = u.loc;
			node = u.node;
			nodenum = u.nodenum;

			UpdateInfo(u);
			// Reports to the caller whether the group list changed in this update.
			haveGroupsChanged = UpdateGroup(u);
			UpdatePresence(u);
		}
		#endregion

		#region public helper methods
		internal bool IsGroupMember(string name)
		{
			if (this.groups != null)
			{
				foreach (IGroup g in this.groups)
				{
					// Group names are compared without regard to case.
					if (0 == string.Compare(name, g.name, true))
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region private update methods
		/// <summary>
		/// Check if the the pelvovo userinfo has different groups.
		/// </summary>
		/// <param name="igs">The current groups.</param>
		/// <param name="ugs">The pelvovo userinfo groups.</param>
		/// <returns>True if the groups are different.</returns>
		private bool HasGroupDifferences(IGroup[] igs, pbx.com.pelvovo.www.Group[] ugs)
		{
			// Comparison is pairwise by position and ignores case. Current [A, B] against new [a,
			// b] is equal; against [b, a] it is different; a length change or only one side null
			// is always different.
			bool different = (null == igs) != (null == ugs);
			if (!different && igs != null && ugs != null)
			{
				if (igs.Length == ugs.Length)
				{
					for (int i = 0; i < igs.Length; i++)
					{
						if (0 != String.Compare(igs[i].name, ugs[i].group, true))
						{
							different = true;
							break;
						}
					}
				}
				else
				{
					different = true;
				}
			}
			if (different)
			{
				Tracer.WriteLine("user name={0} has group differences", name);
			}
			return different;
		}
		/// <summary>
		/// Helper method for update groups in this.groups by the pelvovo userinfo groups. 
		/// </summary>
		/// <param name="u">Pelvovo userinfo object.</param>
		/// <returns>True if group differences have been detected.</returns>
		private bool UpdateGroup(pbx.com.pelvovo.www.UserInfo u)
		{
			bool changed = HasGroupDifferences(p_groups, u.groups);
			if (changed)
			{
				// When the new list is null, groups becomes null and oldGroups is left unchanged.
				if (u.groups == null)
				{
					this.groups = null;
					return changed;
				}
				this.oldGroups = p_groups;
				// Builds new Group objects rather than changing the old ones, so the array kept in
				// oldGroups stays as it was.
				p_groups = new Group[u.groups.Length];
				int i = 0;
				foreach (pbx.com.pelvovo.www.Group g in u.groups)
				{
					if (p_groups[i] == null)
					{
						p_groups[i] = new Group();
					}
					p_groups[i].active = g.active;
					p_groups[i].name = g.group;
					i++;
				}
			}
			return changed;
		}
		/// <summary>
		/// Compare user presences and update accordingly.
		/// </summary>
		/// <param name="u">Pelvovo presence</param>
		private void UpdatePresence(pbx.com.pelvovo.www.UserInfo u)
		{
			bool updatePresence = false;
			// A null incoming presence keeps the current presence. A new one is built only when
			// none exists yet or when the activity or note differs.
			if (u.presence != null && this.presence != null)
			{
				if (((IPresenceActivity)u.presence.activity) != this.presence.presenceActivity ||
					u.presence.note != this.presence.note)
				{
					updatePresence = true;
				}
			}
			else if (u.presence != null && this.presence == null)
			{
				updatePresence = true;
			}
			// apply updates if necessary.
			if (updatePresence)
			{
				// When activitySpecified is false, the activity is stored as Undefined.
				this.presence = new UserPresence(u.presence.activitySpecified, u.presence.activitySpecified ? (IPresenceActivity)User.FromPresenceActivity(u.presence.activity) : IPresenceActivity.Undefined,
					u.presence.status.ToString(), (u.presence.note != null ? u.presence.note.ToString() : null));
			}
		}
		/// <summary>
		/// Update the infos
		/// </summary>
		/// <param name="u">Pelvovo userinfo.</param>
		private void UpdateInfo(pbx.com.pelvovo.www.UserInfo u)
		{
			if (u.info != null)
			{
				// Only info entries typed exactly "loc" (case-sensitive) are used, and the last
				// one wins.
				foreach (pbx.com.pelvovo.www.Info i in u.info)
				{
					if (i.type != null)
					{
						if (i.type.Equals("loc"))
						{
							this.loc = i.vals;
						}
					}
				}
			}
		}
		#endregion
	}
}
