/*
 * Keeps a connection to one PBX helper SOAP service through four clients of the generated pbx
 * proxy: request/event, poll, echo and database query. Each client has its own connection group,
 * so a long poll does not hold up requests. SetupProxy configures the clients and calls Version.
 * VersionCompleted records version, gatekeeper ID and location, and then calls InitalizeQueryUser.
 * InitializeCompleted stores the session handle and key, starts the echo watchdog and starts the
 * poll loop, whose user updates go to GroupDB. The ll-prefixed handlers post each completion to
 * the dispatcher captured at construction, and a zero session_handle tells the poll and echo paths
 * to stop.
 */
using System.Text;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Text.RegularExpressions;
using pelvovo.pbx.com.pelvovo.www;
using pelvovo.util;
using System.Threading;
using pelvovo.ldap;
using System.Windows.Threading;

namespace pelvovo.pbx
{
	/// <summary>
	/// One entry per PBX. Its session state lives in session_handle and key, and its user and group
	/// data lives in the GroupDB it owns.
	/// </summary>
	internal class ProxyDBEntry
	{
        /// <summary>
        /// Back reference to the owning layer, used for notifications, tracing, the event log,
        /// config lookup and locationDB registration.
        /// </summary>
        internal Lower lower;
		/// <summary>
		/// Four separate client instances are used so that the pending poll, the echo and the query
		/// each have their own connection group and never wait behind one another.
		/// </summary>
		private com.pelvovo.www.pbx pbxReq;			            // event & request
		private com.pelvovo.www.pbx pbxPoll;			        // poll
        private com.pelvovo.www.pbx pbxEcho;			        // echo
        private com.pelvovo.www.pbx pbxQueryDB;                 // db query

        /// <summary>
        /// Every SOAP and HTTP completion is marshalled through this context, so GroupDB and the
        /// fields here are touched only on the dispatcher thread that created the entry.
        /// </summary>
        private DispatcherSynchronizationContext dispatcherUpper;

        internal bool statsLock;
		private string account;
		private string password;
        private string queryUser;
        /// <summary>
        /// Session handle returned by Initialize. Zero means there is no session: isClosing reports
        /// true, polls stop being reissued and echo replies are ignored.
        /// </summary>
        private int session_handle;
        /// <summary>
        /// Key returned together with the session handle by Initialize, and sent back with every
        /// echo.
        /// </summary>
        private int key;
        internal string ip;
        internal bool isHTTPS;
        internal string pbxMod;
        internal string location;
        internal bool isMaster;
        internal bool isRoot;
        internal bool isBridgeHead;
        /// <summary>
        /// Set by ReadConfigParameters from the "nosoap" config entry for this PBX location. When
        /// true, no Initialize is sent.
        /// </summary>
        internal bool noSoap;
        internal int version;
        private string _gkID;
        /// <summary>
        /// Setting the gatekeeper ID also derives emailDomain, so the two always change together.
        /// </summary>
        internal string gkID
        {
            get { return (_gkID); }
            set
            {
                _gkID = value;
                // Cleared first, so that a new ID without a dot, or null, also removes any domain
                // derived from an earlier ID.
                this.emailDomain = null;
                if (_gkID != null)
                {
                    string[] gkIDs = _gkID.Split('.');
                    // Only an ID with at least one dot becomes the domain, whole and unchanged.
                    // For example, "pbx.local" splits into two parts and becomes emailDomain,
                    // while "pbx" leaves it null.
                    if (gkIDs != null && gkIDs.Length > 1)
                    {
                        this.emailDomain = _gkID;
                    }
                }			        
            }
        }

        internal string emailDomain;
        private GroupDB groupDB;
        /// <summary>
        /// Repeating 10 second watchdog, created on first use by EchoTimerStart and stopped by
        /// Clear.
        /// </summary>
        private DispatcherTimer echoTimer;
        /// <summary>
        /// Set true when a tick sends an echo, and reset by EchoTimerStart when a positive echo
        /// reply arrives. If it is still true at the next tick, the proxy is dropped.
        /// </summary>
        private bool echoWatchTimeout;
		// ------------------------------------------------------------------
		internal ProxyDBEntry(Lower lower)
		{
            // The constructor must run on a WPF dispatcher thread. If Current is another context
            // type the cast throws, and if it is null, every later Post fails.
            dispatcherUpper = (DispatcherSynchronizationContext)SynchronizationContext.Current;
            this.lower = lower;
            // GroupDB receives this entry so that it can reach back to the PBX connection.
            this.groupDB = new GroupDB(this);
		}

        /// <summary>
        /// Setup and initialize pbx proxy configuration
        /// </summary>
        /// <returns>True if success else false</returns>
        // ----------------------------------------------------------------------------
        internal bool SetupProxy(string pbx_url, string user, string password, string queryUser, 
            bool isMaster, bool isRoot)
		{
            this.isMaster = isMaster;
            this.isRoot = isRoot;
			pbxReq = new com.pelvovo.www.pbx();			// event & request
			pbxPoll = new com.pelvovo.www.pbx();		// poll
			pbxEcho = new com.pelvovo.www.pbx();		// echo
            pbxQueryDB = new com.pelvovo.www.pbx();		// db query

			if (pbxReq == null || pbxPoll == null || pbxEcho == null || pbxQueryDB == null)
			{
				return false;
			}

			// Fresh GUIDs keep the connection groups unique per entry. The echo client reuses
			// pollCGN, but its "echo" prefix still gives it a group name distinct from the poll
			// group.
			Guid reqCGN = Guid.NewGuid();		// event & request
			Guid pollCGN = Guid.NewGuid();		// poll
            Guid queryDBCGN = Guid.NewGuid();		// db query

			account = user;
			this.password = password;
            this.queryUser = queryUser;

            string ip_regex = "((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>.*)";
            Regex myRegex = new Regex(ip_regex);
            Match match = myRegex.Match(pbx_url);

            // If the URL does not match, ip and isHTTPS keep whatever values they held before.
            if (match != null && match.Success)
            {
                this.ip = match.Result("${IP}");
                string scheme = match.Result("${SCHEME}");
                this.isHTTPS = scheme != null ? string.Compare("https://", scheme, true) == 0 : false;
            }

            string path = null;
            if (match.Success)
            {
                path = match.Result("${PATH}");
            }


            if (path != null && path.Length > 0)
            {
                // Takes only the first path segment, so "/PBX0/SOAP" yields "PBX0". A segment that
                // does not start with "PBX", such as "soap", leaves pbxMod null.
                string path_regex = "/(?<MOD>[^/]*)";
                myRegex = new Regex(path_regex);
                match = myRegex.Match(path);

                if (match != null && match.Success)
                {
                    this.pbxMod = match.Result("${MOD}");
                    if (this.pbxMod != null && !this.pbxMod.StartsWith("PBX"))
                    {
                        this.pbxMod = null;
                    }
                }
            }


			// All four clients share the same URL and credentials. PreAuthenticate makes later
			// requests send the authorization header without waiting for a challenge.
			pbxReq.Credentials = new NetworkCredential(user, password, "");
			pbxReq.Url = pbx_url;
			pbxReq.PreAuthenticate = true;
			pbxReq.ConnectionGroupName = "req" + reqCGN.ToString();
			pbxReq.Timeout = 5000;
			// The request client carries every request-type completion: FindUser, LocationUrl,
			// Calls, Initialize, Admin and Version.
			pbxReq.FindUserCompleted += new FindUserCompletedEventHandler(llFindUserCompleted);
			pbxReq.LocationUrlCompleted += new LocationUrlCompletedEventHandler(llLocationUrlCompleted);
			pbxReq.CallsCompleted += new CallsCompletedEventHandler(llCallsCompleted);
			pbxReq.InitializeCompleted += new InitializeCompletedEventHandler(llInitializeCompleted);
			pbxReq.AdminCompleted += new AdminCompletedEventHandler(llAdminCompleted);
            pbxReq.VersionCompleted += new VersionCompletedEventHandler(llVersionCompleted);

			// Unlike the request and query clients, the poll and echo clients get no explicit
			// Timeout here.
			pbxPoll.Credentials = new NetworkCredential(user, password, "");
			pbxPoll.Url = pbx_url;
			pbxPoll.PreAuthenticate = true;
			pbxPoll.ConnectionGroupName = "poll" + pollCGN.ToString();
			pbxPoll.PollCompleted += new PollCompletedEventHandler(llPollCompleted);

            pbxEcho.Credentials = new NetworkCredential(user, password, "");
            pbxEcho.Url = pbx_url;
            pbxEcho.PreAuthenticate = true;
            pbxEcho.ConnectionGroupName = "echo" + pollCGN.ToString();
            pbxEcho.EchoCompleted += new EchoCompletedEventHandler(llEchoCompleted);

            pbxQueryDB.Credentials = new NetworkCredential(user, password, "");
            pbxQueryDB.Url = pbx_url;
            pbxQueryDB.PreAuthenticate = true;
            pbxQueryDB.ConnectionGroupName = "queryDB" + queryDBCGN.ToString();
            pbxQueryDB.Timeout = 5000; // maximal 5 seconds for this query

            // The query client only raises FindUser completions, and they go to the QueryDB path
            // rather than to FindUserContext.
            pbxQueryDB.FindUserCompleted += new FindUserCompletedEventHandler(llQueryDBFindUserCompleted);

            // Starts the chain Version, then VersionCompleted, then InitializeAsync, then
            // InitializeCompleted, then PollAsync. Returning true therefore means only that the
            // clients are configured, not that a session exists.
            Version();

			return true;
		}

        /// <summary>
        /// Returns statistics from support tracing for this PBX- Helper Proxy by upper.
        /// </summary>
        // -----------------------------------------------------------------------------
        internal string GetSupportStatistics()
        {
            string trace = null;
            {
                this.statsLock = true;

                trace += string.Format("\r\nproxy: sess={0} ip={1} loc='{2}' bh={3} master={4} root={5} users={6}", 
                    this.session_handle, ip, this.location, isBridgeHead, isMaster, isRoot, groupDB != null ? groupDB.memberCount : 0);
            }
            return (trace);
        }

        /// <summary>
        /// Returns limited info for purposes of main diagnostic interface.
        /// </summary>
        // ----------------------------------------------------------------------------
        internal string GetShortProxyInfo()
        {
            string trace = null;
            {
                // Same fields as the support statistics, minus the bridge-head flag and the
                // leading line break.
                trace += string.Format("sess={0} ip={1} loc='{2}' master={3} root={4} users={5}",
                        this.session_handle, ip, location, isMaster, isRoot, groupDB != null ? groupDB.memberCount : 0);
            }
            return (trace);
        }

        // ----------------------------------------------------------------------------                        
        internal void UpdateUserCfg(string guid, Diversion[] diversions, string gi, string description)
        {
            // Hands the user's diversions, gi and description to GroupDB, which owns all per-user
            // data.
            groupDB.UpdateUserCfg(guid, diversions, gi, description);
        }

		// ----------------------------------------------------------------------------
		internal void Clear()
		{
            // The watchdog is stopped first so that no tick can send an echo or re-enter
            // RemoveFromProxyList while the clients are torn down.
            this.EchoTimerStop();
			if (pbxReq != null)
			{
				pbxReq.Abort();
				// EndAsync is sent only when a session was established, since handle 0 means
				// Initialize never succeeded.
				if (this.session_handle > 0)
				{
					pbxReq.EndAsync(this.session_handle);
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

            if (this.pbxQueryDB != null)
            {
                this.pbxQueryDB.Abort();
            }


			// Zeroing the handle makes isClosing true, so poll and echo completions still in
			// flight are discarded. The null clients make every later throw_if_unavailable call
			// throw.
			this.session_handle = 0;
			this.pbxReq = null;
            this.pbxPoll = null;
            this.pbxEcho = null;
            this.pbxQueryDB = null;
			this.location = null;

            groupDB.Clear();
		}

        /// <summary>
        /// Called by the echo watchdog when an echo went unanswered for a whole timer interval.
        /// </summary>
        private void RemoveFromProxyList()
        {
            lower.locationDB.RemoveProxy(this);
            // Runs before Clear, because Clear zeroes the session handle and location that this
            // message reports. The Session-ID field shows "OK" or "Not OK" rather than the handle
            // value.
            lower.Notify(IPbxNotify.TextInfo, string.Format("Lost PBX contact: PBX='{0}' IP={1} Session-ID='{2}' Version='{3}'", this.location, this.ip, (this.session_handle > 0) ? "OK" : "Not OK", this.version), null);
            Clear();
        }

        // ----------------------------------------------------------------------------
        /// <summary>
        /// Return list of groups which user belongs to.
        /// </summary>
        // ----------------------------------------------------------------------------
        internal IGroup[] GetGroups()
        {
            // All group and user lookups below delegate unchanged to GroupDB, which is filled by
            // poll results.
            return (groupDB.GetGroups());
        }

        /// <summary>
        /// Return members of a groups.
        /// </summary>
        // -------------------------------------------------------------
		internal IUser[] GetGroupMembers(string groupName)
        {
            return (groupDB.GetGroupMembers(groupName));
        }

		internal IUser[] GetAllUsers()
        {
			return (groupDB.GetAllUsers());
		}

		internal IUser[] FindGroupMembersByCN(string group, string cn, int count)
        {
			return (groupDB.FindGroupMembersByCN(group, cn, count));
		}
		
		internal IUser[] FindGroupMembersByH323(string group, string h323, int count)
        {
            return (groupDB.FindGroupMembersByH323(group, h323, count));
		}

		internal IUser[] FindGroupMembersByE164(string group, string e164, int count)
        {
            return (groupDB.FindGroupMembersByE164(group, e164, count));
		}
		// ------------------------------------------------------------------
		private void llFindUserCompleted(object sender, FindUserCompletedEventArgs e)
		{
            // SOAP completions may arrive on a worker thread. Posting moves the work onto the
            // dispatcher thread without blocking the caller.
            SendOrPostCallback cbk = new SendOrPostCallback(FindUserCompleted);
            dispatcherUpper.Post(cbk, e);
		}

        private void llQueryDBFindUserCompleted(object sender, FindUserCompletedEventArgs e)
        {
            SendOrPostCallback cbk = new SendOrPostCallback(QueryDBFindUserCompleted);
            dispatcherUpper.Post(cbk, e);

        }

		// ------------------------------------------------------------------
		private void FindUserCompleted(object e)
		{
			try
			{
				// An error is traced with its cn/loc context and ends the handling, so the context
				// object never sees a failed result.
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
                    lower.ExceptionTrace(this.ip, "Helper Proxy:FindUser operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}

				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}

				// The request's UserState must be a FindUserContext. Any other type throws
				// InvalidCastException, which is reported through ExceptionOcurred.
				FindUserContext context = (FindUserContext)((AsyncCompletedEventArgs)e).UserState;
				context.FindUserCompleted(e);
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(this.ip, "Helper Proxy:FindUser Completed", ex);
			}
		}

        //------------------------------------------------------------------
        private void QueryDBFindUser()
        {
        }

        // ------------------------------------------------------------------
        private void QueryDBFindUserCompleted(object e)
        {
            try
            {
                Exception ex = ((AsyncCompletedEventArgs)e).Error;
                if (ex != null)
                {
                    lower.ExceptionTrace(this.ip, "Helper Proxy:QueryDBFindUserCompleted operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
                    return;
                }

                if (IsCompletionError((AsyncCompletedEventArgs)e))
                {
                    return;
                }

                // cn ends up holding the cn of the last returned user. A null Result makes the
                // foreach throw, and that is caught below.
                FindUserCompletedEventArgs eargs = (FindUserCompletedEventArgs)e;
                string cn = null;
                if (lower != null)
                {
                    UserInfo[] userInfos = eargs.Result;
                    foreach (UserInfo userInfo in userInfos)
                    {
                        cn = userInfo.cn;
                        Console.WriteLine("Master User: Type={0} CN={1}",
                            userInfo.type, userInfo.cn);
                        if (!string.IsNullOrEmpty(userInfo.loc))
                        {
                            Console.WriteLine("\tloc={0}", userInfo.loc);
                        }
                    }
                    if (!string.IsNullOrEmpty(cn))
                    {
                        // Issues a further FindUser with that cn and this entry as state. Its
                        // completion comes back to this same method, which repeats the lookup with
                        // the last cn of each new result.
                        pbxQueryDB.FindUserAsync("false", "true", "true", "true", cn, null, null, 50, 0, false, this);
                    }
                }
            }
            catch (Exception ex)
            {
                lower.ExceptionOcurred(this.ip, "Helper Proxy:QueryDBFindUserCompleted Completed", ex);
            }
        }
		// ------------------------------------------------------------------
		private void llLocationUrlCompleted(object sender, LocationUrlCompletedEventArgs e)
		{
            SendOrPostCallback cbk = new SendOrPostCallback(LocationUrlCompleted);
            dispatcherUpper.Post(cbk, e);
		}

		// ------------------------------------------------------------------
		private void LocationUrlCompleted(object e)
		{
			try
			{
                AsyncCompletedEventArgs eargs = (AsyncCompletedEventArgs)e;

				Exception ex = eargs.Error;
				if (ex != null)
				{
                    lower.ExceptionTrace(this.ip, "Helper Proxy:LocationURL operation(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}

				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}

                // The exact type must match, so a subclass of FindUserContext, or any other state,
                // is ignored without a trace.
                if (eargs.UserState != null && typeof(FindUserContext) == eargs.UserState.GetType())
                {
                    FindUserContext context = (FindUserContext)eargs.UserState;
                    context.LocationUrlCompleted(e);
                    return;
                }

            }
            catch (Exception ex)
            {
                lower.ExceptionOcurred(this.ip, "Helper Proxy:LocationUrl Completed", ex);
			}
		}

		// ------------------------------------------------------------------
		private void llCallsCompleted(object sender, CallsCompletedEventArgs e)
		{
            SendOrPostCallback cbk = new SendOrPostCallback(CallsCompleted);
            dispatcherUpper.Post(cbk, e);
		}

		// ------------------------------------------------------------------
		internal void CallsAsync(string cn, object userState)
		{
            // Throws once Clear has run, because pbxReq is null at that point.
            throw_if_unavailable();
			pbxReq.CallsAsync(this.session_handle, cn, userState);
		}

		// ------------------------------------------------------------------
		private void CallsCompleted(object e)
		{
			try
			{
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
                    lower.ExceptionTrace(this.ip, "Helper Proxy:GetCalls operation" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}

				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}

				// Calls must be started with a GetCallsContext as userState. Any other state
				// throws here and is reported as an exception.
				GetCallsContext context = (GetCallsContext)((AsyncCompletedEventArgs)e).UserState;
				context.GetCallsCompleted(e);
			}
			catch (Exception ex)
			{
				lower.ExceptionOcurred(this.ip, "Helper Proxy:Calls Completed", ex);
			}
		}

		// ------------------------------------------------------------------
		private void llAdminCompleted(object sender, AdminCompletedEventArgs e)
		{
            SendOrPostCallback cbk = new SendOrPostCallback(AdminCompleted);
            dispatcherUpper.Post(cbk, e);
		}

		// ------------------------------------------------------------------
		internal void AdminAsync(string xml, object userState)
		{
            throw_if_unavailable();
            // A null userState is replaced by an AsyncRequestContext so that completions always
            // carry a state. AdminCompleted acts only on AdminContext or UserCfgQueryContext, so a
            // default context is dropped there.
            pbxReq.AdminAsync(xml, userState != null ? userState : new AsyncRequestContext(lower, null));
        }

		// ------------------------------------------------------------------
		private void AdminCompleted(object e)
		{
			try
			{
				Exception ex = ((AsyncCompletedEventArgs)e).Error;
				if (ex != null)
				{
                    lower.ExceptionTrace(this.ip, "Helper Proxy:Admin(" + GetFriendlyExceptionContext((AsyncCompletedEventArgs)e) + ")", ex);
					return;
				}

				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}

                // Dispatches by exact runtime type. A null UserState throws
                // NullReferenceException, which is caught and reported below.
                if (((AsyncCompletedEventArgs)e).UserState.GetType() == typeof(AdminContext))
                {
                    AdminContext context = (AdminContext)((AsyncCompletedEventArgs)e).UserState;
                    context.AdminCompleted(e);
                }
                else if (((AsyncCompletedEventArgs)e).UserState.GetType() == typeof(UserCfgQueryContext))
                {
                    UserCfgQueryContext context = (UserCfgQueryContext)((AsyncCompletedEventArgs)e).UserState;
                    context.AdminCompleted(e);
                }
            }
			catch (Exception ex)
			{
				lower.ExceptionOcurred(this.ip, "Helper Proxy:Admin Completed", ex);
			}
		}

		// ------------------------------------------------------------------
		private void InitalizeQueryUser()
		{
            // noSoap is checked both before and after ReadConfigParameters refreshes it from
            // config. The "Neglecting" trace is written only when one of these checks says noSoap.
            if (!noSoap)
            {
                this.ReadConfigParameters();
                if (!noSoap)
                {
                    // With no query user configured, nothing is sent. The entry then never
                    // receives a session handle, so polling never starts.
                    if (queryUser != null && queryUser.Length > 0)
                    {
                        // initial application version and product info
                        string appName;
                        FileVersionInfo versionInfo = UtilFileIO.GetApplicationVersion(out appName);
                        // For example, "MyApp Product[1.2.3] (Query)". When no version info is
                        // available, the fixed fallback string is used instead.
                        string appProduct = (versionInfo != null ? string.Format("{0} {1}[{2}] (Query)", appName, versionInfo.ProductName, versionInfo.ProductVersion) : ".NET 3.0");
                        if (Tracer.traceToBuf) Tracer.WriteLine("InitializeQueryUser: ip={0} user={1}", this.ip, this.queryUser);
                        // Sent on the request client, so the reply arrives through
                        // llInitializeCompleted and then InitializeCompleted.
                        this.pbxReq.InitializeAsync(this.queryUser, appProduct, true, false, true, true, true, new AsyncRequestContext(lower, null));
                    }
                    return;
                }
            }
            if (Tracer.traceToBuf) Tracer.WriteLine("InitalizeQueryUser: Neglecting pbx='{0}'", location);
		}

		// ------------------------------------------------------------------
		private void llInitializeCompleted(object sender, InitializeCompletedEventArgs e)
		{
            SendOrPostCallback cbk = new SendOrPostCallback(InitializeCompleted);
            dispatcherUpper.Post(cbk, e);
		}

		// ------------------------------------------------------------------
		private void InitializeCompleted(object e)
		{
			try
			{
                // The watchdog starts before any checks. After a failed Initialize the handle
                // stays 0, so EchoCompleted ignores the reply, the flag stays set, and the
                // following tick removes the proxy roughly 20 seconds later.
                EchoTimerStart();

				// A null pbxReq means Clear ran while Initialize was pending, so the result is
				// discarded.
				if (pbxReq == null)
				{
					return;
				}

                Exception ex = ((InitializeCompletedEventArgs)e).Error;
				if (ex != null)
				{
                    lower.ExceptionTrace(this.ip, "Helper Proxy:Initialize operation", ex);
                    lower.Notify(IPbxNotify.Warning, string.Format("Initialize Failed! PBX='{0}' IP={1} Version='{2}'", this.location, this.ip, this.version), ex);
					return;
				}

				if (IsCompletionError((AsyncCompletedEventArgs)e))
				{
					return;
				}

				// The handle returned by Initialize identifies the session in later Poll, Calls
				// and EndAsync calls, and the key is sent back with every echo.
				this.session_handle = ((InitializeCompletedEventArgs)e).Result;
				this.key = ((InitializeCompletedEventArgs)e).key;
                if (Tracer.traceToBuf) Tracer.WriteLine("InitializeQueryUser: ip={0} handle={1}", this.ip, this.session_handle);

				// Polling starts only for a non-zero handle. A zero handle would make isClosing
				// stop the loop at once anyway.
				if (this.session_handle != 0)
				{
					PollAsync();
				}

                this.QueryDBFindUser();
            }
			catch (Exception ex)
			{
				lower.ExceptionOcurred(this.ip, "Helper Proxy:Initialize Completed", ex);
			}
		}


		// ------------------------------------------------------------------
		internal void PollAsync()
		{
            throw_if_unavailable();
			// Uses the poll client so that the long-running poll does not share a connection group
			// with request traffic.
			pbxPoll.PollAsync(this.session_handle);
		}


		// ------------------------------------------------------------------
		private void llPollCompleted(object sender, PollCompletedEventArgs e)
		{
            // Runs on the completion thread. When the session is gone, the loop ends here and
            // nothing is posted.
            SendOrPostCallback cbk = new SendOrPostCallback(PollCompleted);
            if (isClosing())
            {
                return;
            }

            // The next poll is issued before the result is handled, so one poll is always
            // outstanding. This happens even after an error, whose handling then zeroes the handle
            // and ends the loop at the following completion.
            PollAsync();
            dispatcherUpper.Post(cbk, e);
        }

		// ------------------------------------------------------------------
		private void PollCompleted(object e)
		{
			try
			{
                // Checked again because Clear may have run between the post and this call on the
                // dispatcher.
                if (isClosing())
                {
                    return;
                }

                Exception ex = ((PollCompletedEventArgs)e).Error;
                if (ex != null)
                {
                    // A poll error ends the session. The poll loop stops at its next completion
                    // and echo replies stop re-arming the watchdog, which then removes the proxy.
                    this.session_handle = 0;
                    lower.ExceptionTrace(this.ip, "Helper Proxy:Poll Completed", ex);
                    return;
                }

                AnyInfo results = ((PollCompletedEventArgs)e).Result;
                if (results != null && results.user != null)
                {

                    for (int index = 0; index < results.user.Length; index++)
                    {
                        // Only entries whose exact type is UserInfo are handed to GroupDB. Any
                        // other AnyInfo entries are skipped.
                        if (results.user[index].GetType() == typeof(UserInfo))
                        {
                            UserInfo info = (UserInfo)results.user[index];
                            if (info != null)
                            {
                                groupDB.HandlerUserInfo(info);
                            }
                        }
                    }
                }

            }
			catch (Exception ex)
			{
				lower.ExceptionTrace(this.ip, "Helper Proxy:Poll Completed", ex);
			}
		}

        // ------------------------------------------------------------------
        /// <summary>
        /// Query user configuration.
        /// </summary>
        /// <param name="guid">user.</param>
        // ------------------------------------------------------------------
        internal void UserConfigQuery(string guid, string cn)
        {
            // The context object builds and submits the request itself. AdminCompleted forwards a
            // UserCfgQueryContext result back to that context.
            UserCfgQueryContext ctx = new UserCfgQueryContext(this, guid, cn, null);
            ctx.SubmitRequest();
        }

        // ------------------------------------------------------------------
        private string GetFriendlyExceptionContext(AsyncCompletedEventArgs args)
        {
            // Produces "cn=...,loc=..." for FindUser and GetCalls contexts, for example
            // "cn=Reception,loc=Main". For any other state, or a null state, it produces an empty
            // string.
            if (args.UserState != null)
            {
                if (typeof(FindUserContext) == args.UserState.GetType())
                {
                    FindUserContext ctx = (FindUserContext)args.UserState;
                    return ("cn=" + ctx.cn + ",loc=" + ctx.loc);
                }
                if (typeof(GetCallsContext) == args.UserState.GetType())
                {
                    GetCallsContext ctx = (GetCallsContext)args.UserState;
                    return ("cn=" + ctx.cn + ",loc=" + ctx.loc);
                }
            }
            return ("");
        }

		// ------------------------------------------------------------------
		private void throw_if_no_pbx()
		{
			// pbxReq is null before SetupProxy and after Clear. CallsAsync, AdminAsync, PollAsync,
			// Version and EchoAsync all go through this check.
			if (pbxReq == null)
			{
				throw new Exception("pbx helper proxy is unavailable!");
			}
		}

        // ------------------------------------------------------------------
        private void throw_if_unavailable()
        {
            throw_if_no_pbx();
        }

		// ------------------------------------------------------------------
		private bool IsCompletionError(AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				lower.WriteEventLog("helper proxy: completion error=" + e.Error.Message.ToString());
				return (true);
			}
			return (false);
		}

        // ------------------------------------------------------------------
        private bool isClosing()
        {
            // A zero handle covers the time before Initialize succeeds, after a poll error and
            // after Clear. Poll and echo handlers treat all three cases as closing.
            if (session_handle == 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Read config.xml for PBX specific parameters.
        /// </summary>
        // ------------------------------------------------------------------
        internal void ReadConfigParameters()
        {
            // When the config lookup delegate is not set, noSoap keeps its current value. The
            // lookup matches a pbx element whose name equals this entry's location.
            if (lower.upperConfigSearchXmlList != null)
            {
                noSoap = lower.upperConfigSearchXmlList("nosoap", "pbx", "name", location);
            }

        }

        /// <summary>
        /// Get the helper proxy.
        /// </summary>
        /// <returns>The request proxy.</returns>
        // ------------------------------------------------------------------
        internal com.pelvovo.www.pbx GetReqProxy()
        {
            return pbxReq;
        }


        /// <summary>
        /// Check if this helper proxy matches the passed url
        /// </summary>
        /// <param name="testUrl">The url to test.</param>
        /// <returns>Returns true when url bootstrap matches else false</returns>
        /// --------------------------------------------------------------------------
        internal bool EqualsUrl(string testUrl)
        {
            // Uses a case-sensitive exact string compare against the request client's URL. It
            // returns false after Clear or when either URL is empty.
            if (string.IsNullOrEmpty(testUrl) || pbxReq == null || string.IsNullOrEmpty(pbxReq.Url))
            {
                return (false);
            }

            return (pbxReq.Url.Equals(testUrl));
        }


        /// <summary>
        /// Get url for the helper proxy
        /// </summary>
        /// <returns>Returns null or the url when available</returns>
        /// --------------------------------------------------------------------------
        internal string GetUrl()
        {
            if (pbxReq == null || string.IsNullOrEmpty(pbxReq.Url))
            {
                return (null);
            }

            return (pbxReq.Url);
        }

        internal IUser GetUserByGuid(string guid)
        {
            return (groupDB.GetUserByGuid(guid));
        }


        internal void PbxHTTPAdmin(string url, object context)
        {
            // A null or empty URL is ignored without any callback.
            if (url == null || url.Length <= 0)
            {
                return;
            }

            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("PbxHttpAdmin: ip={0} loc='{1}' url='{2}'", ip, location, url);
            }
            // WebRequest.Create returns an HttpWebRequest only for http and https URLs, so any
            // other scheme makes this cast throw. The request reuses the credentials of the SOAP
            // request client.
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            http.Credentials = pbxReq.Credentials;

            AsyncCallback cb = new AsyncCallback(llPbxHTTPAdminCallback);
            // The request travels in the async state so the completion can call EndGetResponse on
            // it, alongside the caller's context.
            http.BeginGetResponse(cb, new LowerHttpAdminContext(http, context));
        }


        private void llPbxHTTPAdminCallback(IAsyncResult ar)
        {
            SendOrPostCallback cbk = new SendOrPostCallback(PbxHTTPAdminCompleted);
            // The callback runs on a thread-pool thread, so the response is read on the dispatcher
            // thread instead.
            dispatcherUpper.Post(cbk, ar);
        }

        private void PbxHTTPAdminCompleted(object e)
        {
            try
            {
                IAsyncResult ar = e as IAsyncResult;
                LowerHttpAdminContext ctx = ar != null ? ar.AsyncState as LowerHttpAdminContext : null;

                HttpWebRequest http = ctx != null ? ctx.http : null;
                if (http != null)
                {
                    // EndGetResponse throws a WebException for HTTP error statuses. Those go to
                    // the catch below, so the upper callback receives only responses that did not
                    // fail.
                    HttpWebResponse response = (HttpWebResponse)http.EndGetResponse(ar);
                    Stream s = response.GetResponseStream();
                    StreamReader sr = new StreamReader(s);

                    // Reads in 256-character chunks until Read returns 0 at the end of the stream,
                    // collecting the whole body as the XML text.
                    char[] buffer = new char[256];
                    int count = sr.Read(buffer, 0, 256);
                    StringBuilder xml = new StringBuilder(256);

                    while (count > 0)
                    {
                        xml.Append(buffer, 0, count);
                        count = sr.Read(buffer, 0, 256);
                    }
                    if (this.lower.upperPBXHttpAdminCompleted != null)
                        this.lower.upperPBXHttpAdminCompleted(response.StatusCode, xml.ToString(), this.ip, location, this.isMaster, ctx.userContext);

                    response.Close();
                    http.Abort();
                }
            }
            catch (Exception ex)
            {
                lower.ExceptionTrace(string.Format("ip={0} resp=HttpAdmin", this.ip), ex);
            }
        }

        // ------------------------------------------------------------------
        internal void Version()
        {
            // Sent on the request client, so the reply arrives through llVersionCompleted and then
            // VersionCompleted.
            throw_if_unavailable();
            pbxReq.VersionAsync(new AsyncRequestContext(lower, null));
        }

        // ------------------------------------------------------------------
        private void llVersionCompleted(object sender, VersionCompletedEventArgs e)
        {
            SendOrPostCallback cbk = new SendOrPostCallback(VersionCompleted);
            dispatcherUpper.Post(cbk, e);
        }

		// ------------------------------------------------------------------
        private void VersionCompleted(object e)
        {
            AsyncCompletedEventArgs item = (AsyncCompletedEventArgs)e;
            if (item.Error != null)
            {
                lower.WriteEventLog(string.Format("@ip={0}: Version completion error='{1}'", ip.ToString(), item.Error.Message.ToString()));
                return;
            }

            if (IsCompletionError((AsyncCompletedEventArgs)e))
            {
                return;
            }

            // For a bridge head, the reply is only forwarded to a waiting FindUserContext. The
            // entry's own version and location are not updated, and no Initialize follows.
            if (this.isBridgeHead)
            {
                if (item.UserState != null && typeof(FindUserContext) == item.UserState.GetType())
                {
                    FindUserContext context = (FindUserContext)item.UserState;
                    context.VersionCompleted(e);
                }
                return;
            }

            VersionCompletedEventArgs ev = e as VersionCompletedEventArgs;
            if (ev != null)
            {
                this.version = ev.Result;
                // Going through the gkID property also recomputes emailDomain.
                this.gkID = ev.GatekeeperID;
                // Registers this proxy's URL under the reported location, and gives GroupDB the
                // same location.
                this.lower.locationDB.SetLocationProxy(this.pbxReq.Url, ev.Location);
                this.groupDB.location = ev.Location;
            }

            // Initialize is sent only after the version, location and config are known, because
            // InitalizeQueryUser reads noSoap for this location.
            this.InitalizeQueryUser();
        }


        internal void EchoAsync(object userState)
        {
            throw_if_unavailable();
            // Uses the dedicated echo client, sending the session handle and key from Initialize.
            // A null userState is replaced by a default context.
            pbxEcho.EchoAsync(this.session_handle, this.key, userState != null ? userState : new AsyncRequestContext(lower, null));
        }

        // ------------------------------------------------------------------
        private void llEchoCompleted(object sender, EchoCompletedEventArgs e)
        {
            SendOrPostCallback cbk = new SendOrPostCallback(EchoCompleted);
            dispatcherUpper.Post(cbk, e);
        }

        // ------------------------------------------------------------------
        private void EchoCompleted(object e)
        {
            // Replies that arrive after the session ended do not re-arm the watchdog.
            if (isClosing())
            {
                return;
            }

            Exception ex = ((AsyncCompletedEventArgs)e).Error;
            // An error leaves echoWatchTimeout set, so the next tick removes the proxy.
            if (ex != null)
            {
                return;
            }
            try
            {
                int rc = ((EchoCompletedEventArgs)e).Result;
                // Only a positive result counts as alive. Zero or a negative value is treated the
                // same as no reply.
                if (rc > 0)
                {
                    EchoTimerStart();
                }
            }
            catch { }
        }

        // ------------------------------------------------------------------
        private void EchoTimerStart()
        {
            // Created once and reused. Because it is created inside dispatcher-posted handlers,
            // its ticks run on the dispatcher thread.
            if (echoTimer == null)
            {
                echoTimer = new DispatcherTimer();
                echoTimer.Tick += new EventHandler(EchoTimer_Tick);
                echoTimer.Interval = new TimeSpan(0, 0, 10); // number of seconds
            }
            // Clearing the flag and restarting the timer gives the PBX a full new 10 second
            // interval before the next echo is sent.
            echoWatchTimeout = false;

            echoTimer.Start();
        }

        // ------------------------------------------------------------------
        private void EchoTimerStop()
        {
            if (echoTimer != null)
            {
                echoTimer.Stop();
                echoWatchTimeout = false;
            }
        }

        // ------------------------------------------------------------------
        private void EchoTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // This is a two-tick handshake. For example, a tick at 10 s sends an echo and sets
                // the flag. A positive reply at 11 s clears it and restarts the timer, so the next
                // tick comes at 21 s. With no reply, the tick at 20 s removes the proxy.
                if (echoWatchTimeout)
                {
                    RemoveFromProxyList();
                }
                else
                {
                    echoWatchTimeout = true;
                    // The flag is set before the echo is sent. If EchoAsync throws because the
                    // entry was cleared, the flag stays true and the timer keeps running, so the
                    // next tick removes the proxy.
                    EchoAsync(new AsyncRequestContext(lower, null));
                    echoTimer.Start();
                }
            }
            catch { }
        }
	}
}
