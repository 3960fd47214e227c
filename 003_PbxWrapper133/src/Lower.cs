using System;
using System.Net;
using System.ComponentModel;
using System.Web.Services.Protocols;
using pelvovo.pbx.com.pelvovo.www;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using pelvovo.util;
using pelvovo.ldap;
using System.Collections;

namespace pelvovo.pbx {

	// delegates to allow communication to the upper layers
#if OLDER_UPPER_DELEGATES // an older copy: the callers match the delegates in pelvovo.pbx/pelvovoPbxService.cs
	internal delegate void UpperException(string info, Exception exc);
	internal delegate void UpperUpdateLocationProxy(string url, string location, bool isNewProxy, string error, bool removed, bool noSoap, bool isRoot);
    
	internal delegate void UpperNotify(IPbxNotify notification, string info, Exception exc);
	internal delegate void UpperUserInfoHandler(UserInfo e);
	internal delegate void UpperCallInfoHandler(CallInfo e);
	internal delegate void UpperMethodCompleted(object e);
	internal delegate void UpperMethodResult(ApplicationResult e, object userState);
	internal delegate void UpperPBXHttpAdminCompleted(string url, string data, object context, string addr);
	internal delegate bool UpperConfigSearchXmlList(string section, string subsection, string listName, string searchValue);
	internal delegate void UpperUserDBUpdate(string cn);
#endif
	
	/// <summary>
	/// Summary description for LowerInterface.
	/// This is a lower framework acting as a communication layer, the main parts being
	/// translating and handling/forwarding events from PBX to IUpper; it is controlled by 
	/// ILower, called by Upper Framework Class.
	// Configuration and settings are made from the outside world via public instance variables.
	/// </summary>
	internal class Lower {
		private com.pelvovo.www.pbx pbxReq;
		private com.pelvovo.www.pbx pbxPoll;
		private com.pelvovo.www.pbx pbxEcho;

        internal string ip;
		internal string configMaster;
		internal bool isHTTPS = false;
		internal string pbxMod;
		internal bool isDynPbx = false;
		internal bool noMasterSearch = false;

        private string account;
        private string password;
        private string queryUser;
        private string operatorUser;

		private int session_handle = 0;
		private int key = 0;
        private bool isOperatorRegistered = false;

		private DispatcherSynchronizationContext dispatcherUpper = (DispatcherSynchronizationContext) SynchronizationContext.Current;

		internal UpperException upperExceptionOccurred;
		internal UpperUpdateLocationProxy upperUpdateLocationProxy;
		internal UpperNotify upperNotify;
		internal UpperUserInfoHandler upperUserInfoHandler;
		internal UpperCallInfoHandler upperCallInfoHandler;
		internal UpperMethodCompleted upperInitializeCompleted;
		internal UpperMethodCompleted upperUserInitializeCompleted;
		internal UpperMethodCompleted upperEndCompleted;
		internal UpperMethodCompleted upperUserConnectCompleted;
		internal UpperMethodCompleted upperUserClearCompleted;
		internal UpperMethodCompleted upperUserCallCompleted;
		internal UpperMethodCompleted upperUserRedirectCompleted;
		internal UpperMethodCompleted upperUserRerouteCompleted;
		internal UpperMethodCompleted upperUserTransferCompleted;
		internal UpperMethodCompleted upperUserPickupCompleted;
		internal UpperMethodCompleted upperLicenseCompleted;
		internal UpperMethodResult upperAdminResult;
		internal UpperMethodCompleted upperEchoCompleted;
		internal UpperMethodResult upperFindUserResult;
		internal UpperMethodCompleted upperLocationUrlCompleted;
		internal UpperMethodResult upperCallsResult;
		internal UpperMethodCompleted upperUserMessageCompleted;
		internal UpperMethodCompleted upperUserParkCompleted;
		internal UpperMethodCompleted upperUserRetrieveCompleted;
		internal UpperMethodCompleted upperUserHoldCompleted;
		internal UpperMethodCompleted upperVersionCompleted;
		internal UpperPBXHttpAdminCompleted upperPBXHttpAdminCompleted;
        internal UpperMethodCompleted upperUserLocalNumCompleted;
        internal UpperConfigSearchXmlList upperConfigSearchXmlList;
        internal UpperUserDBUpdate upperUserDBUpdate;
        internal Hashtable userBlacklist = new Hashtable(10);
        internal Hashtable userTypesGroupDBSupportedList = new Hashtable(10);

        internal LocationDB locationDB;
        private UserLocalizedNumberList userLocalizedNumberList;

        internal static Lower s_lower;

        private Regex rxIP;
        
        internal Lower() {
			locationDB = new LocationDB(this);
            userLocalizedNumberList = new UserLocalizedNumberList();
            s_lower	= this;
		}

		internal bool SetupProxy(string pbx_url, string pbx_standby_url, string user, string password, 
            string queryUser, string operatorUser, bool noMasterSearch, string configMaster) {

			pbxReq	= new com.pelvovo.www.pbx();
			pbxPoll	= new com.pelvovo.www.pbx();
			pbxEcho	= new com.pelvovo.www.pbx();
			if (pbxReq == null || pbxPoll == null || pbxEcho == null) {
				return false;
			} // if
	
			// separate HTTP-connections for polling, etc.
			Guid guidReq = Guid.NewGuid();
			Guid guidPoll = Guid.NewGuid();
			Guid guidEcho = Guid.NewGuid();

            // Take standby-URL as initial URL
            if (!string.IsNullOrEmpty(pbx_standby_url) && RootProxyStandbyMonitor.IsActive())
            { 
                pbx_url = pbx_standby_url;
            }

			account = user;
			this.password = password;
            this.queryUser = queryUser;
            this.operatorUser = operatorUser;

            Regex ipRex = new Regex(@"((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>.*)");
			Match m = ipRex.Match(pbx_url);
			if (m != null && m.Success) {
				ip = m.Result("${IP}");
				string	scheme = m.Result("${SCHEME}");
				isHTTPS = scheme != null ? 0 == string.Compare("https://", scheme, true) : false;
			}
            AddToUserBlackList(queryUser);
            SetupLowerCacheTypesList();
            string urlPath = null;
			if (m.Success) {
				urlPath = m.Result("${PATH}");
			}
			if (urlPath != null && urlPath.Length > 0) {
				ipRex = new Regex(@"/(?<MOD>[^/]*)");
				m = ipRex.Match(urlPath);
				if (m != null && m.Success) {
					pbxMod = m.Result("${MOD}");
					if (pbxMod != null && !pbxMod.StartsWith("PBX")) { pbxMod = null; }
				}
			}
			isDynPbx = (pbxMod != null && pbxMod.StartsWith("PBX0-"));
			this.noMasterSearch = noMasterSearch;
			this.configMaster = configMaster;

            // Login
            pbxReq.Credentials	= new NetworkCredential(user, password, "");
			pbxReq.Url			= pbx_url;
			pbxReq.PreAuthenticate	= true;
			pbxReq.ConnectionGroupName = "req" + guidReq.ToString();
			pbxReq.Timeout		= 5000;
			
			pbxPoll.Credentials	= new NetworkCredential(user, password, "");
			pbxPoll.Url			= pbx_url;
			pbxPoll.PreAuthenticate	= true;
			pbxPoll.ConnectionGroupName = "poll" + guidPoll.ToString();
			
			pbxEcho.Credentials	= new NetworkCredential(user, password, "");
			pbxEcho.Url			= pbx_url;
			pbxEcho.PreAuthenticate	= true;
			pbxEcho.ConnectionGroupName = "echo" + guidEcho.ToString();
			
			pbxPoll.PollCompleted += new com.pelvovo.www.PollCompletedEventHandler(llPollCompleted);
			pbxReq.FindUserCompleted +=new com.pelvovo.www.FindUserCompletedEventHandler(llFindUserCompleted);
			pbxReq.LocationUrlCompleted +=new com.pelvovo.www.LocationUrlCompletedEventHandler(llLocationUrlCompleted);
			pbxReq.CallsCompleted +=new com.pelvovo.www.CallsCompletedEventHandler(llCallsCompleted);
			pbxReq.UserMessageCompleted +=new com.pelvovo.www.UserMessageCompletedEventHandler(llUserMessageCompleted);
			pbxReq.UserParkCompleted +=new com.pelvovo.www.UserParkCompletedEventHandler(llUserParkCompleted);
			pbxReq.UserPickupCompleted +=new com.pelvovo.www.UserPickupCompletedEventHandler(llUserPickupCompleted);

			// pbx api
			pbxReq.InitializeCompleted +=new com.pelvovo.www.InitializeCompletedEventHandler(llInitializeCompleted);
			pbxReq.UserInitializeCompleted +=new com.pelvovo.www.UserInitializeCompletedEventHandler(llUserInitializeCompleted);
			pbxReq.EndCompleted +=new com.pelvovo.www.EndCompletedEventHandler(llEndCompleted);
			pbxReq.UserConnectCompleted +=new com.pelvovo.www.UserConnectCompletedEventHandler(llUserConnectCompleted);
			pbxReq.UserClearCompleted +=new com.pelvovo.www.UserClearCompletedEventHandler(llUserClearCompleted);
			pbxReq.UserCallCompleted +=new com.pelvovo.www.UserCallCompletedEventHandler(llUserCallCompleted);
			pbxReq.UserRedirectCompleted +=new com.pelvovo.www.UserRedirectCompletedEventHandler(llUserRedirectCompleted);
			pbxReq.UserRerouteCompleted +=new com.pelvovo.www.UserRerouteCompletedEventHandler(llUserRerouteCompleted);
			pbxReq.UserRetrieveCompleted +=new com.pelvovo.www.UserRetrieveCompletedEventHandler(llUserRetrieveCompleted);
			pbxReq.UserHoldCompleted +=new com.pelvovo.www.UserHoldCompletedEventHandler(llUserHoldCompleted);
			pbxReq.UserRcCompleted +=new com.pelvovo.www.UserRcCompletedEventHandler(llUserRcCompleted);
			pbxReq.UserTransferCompleted +=new com.pelvovo.www.UserTransferCompletedEventHandler(llUserTransferCompleted);
			pbxReq.UserLocalNumCompleted +=new com.pelvovo.www.UserLocalNumCompletedEventHandler(llUserLocalNumCompleted);
			pbxReq.LicenseCompleted +=new com.pelvovo.www.LicenseCompletedEventHandler(llLicenseCompleted);
			pbxReq.AdminCompleted +=new com.pelvovo.www.AdminCompletedEventHandler(llAdminCompleted);
			
			pbxReq.VersionCompleted +=new com.pelvovo.www.VersionCompletedEventHandler(llVersionCompleted);
			
			pbxEcho.EchoCompleted +=new com.pelvovo.www.EchoCompletedEventHandler(llEchoCompleted);

			// Wenn der Root-Proxy im Primary-Login mit einer Zertifikats-Fehlermeldung
			// fehlschlt, dann kann die Uri nicht korrekt gesetzt werden. Dieser Fehler wird erst
			// in RootProxyStandbyMonitor angezeigt.
			locationDB.GetOrAddProxy(pbx_url, "root proxy", false, true);
					
			// Standby-Monitor
			// waehrend der Primary erreichbar ist, kommt Standby in der 'standby' Modus
			// wenn der Primary nicht erreichbar ist, kann Standby aktiv werden.
            RootProxyStandbyMonitor.CreateOrStop(pbx_standby_url, user, password, operatorUser);
			
			return true;
		}

        internal void AddToUserBlackList(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (!userBlacklist.Contains(name))
            {
                userBlacklist.Add(name, name);
            }
        }

        internal bool IsInUserBlackList(string name)
        {
            return userBlacklist.Contains(name);
        }

        internal bool IsUserTypeInGroupDBSupportedList(string name)
        {
            return userTypesGroupDBSupportedList.Contains(name);
        }

        private void SetupLowerCacheTypesList()
        {
            userTypesGroupDBSupportedList.Clear();

            // This order defines search order

            // Standard users
            AddToLowerCacheTypesList("ep");

            // Interest groups
            AddToLowerCacheTypesList("executive");
            AddToLowerCacheTypesList("waiting");

            // Gateways
            AddToLowerCacheTypesList("gw");
            AddToLowerCacheTypesList("trunk");

            // Conferences
            AddToLowerCacheTypesList("bc_conf");
            AddToLowerCacheTypesList("broadcast");

            // Line-Groups, Directory-Searches
            AddToLowerCacheTypesList("map");
        }

        private void AddToLowerCacheTypesList(string userInfoType)
        {
            if (!userTypesGroupDBSupportedList.ContainsKey(userInfoType))
            {
                userTypesGroupDBSupportedList.Add(userInfoType, userInfoType);
            }
        }

        private void SearchAndAddLowerCacheType(string userInfoType)
        {
            if (upperConfigSearchXmlList("lower-cache", "userinfo", "type", userInfoType))
            {
                AddToLowerCacheTypesList(userInfoType);
            }
        }

        internal void GetCredentialsForUrl(string url, ref string account, ref string password, ref string queryUser, bool isMaster, bool isRoot) {

			account = this.account;
			password = this.password;
			queryUser = this.queryUser;
			
			if (string.IsNullOrEmpty(this.queryUser))	// see PbxLogin: loginQueryUser
			{
				if (isMaster || isRoot)	
				{
					queryUser = operatorUser;
				}
			}
		}

		#region --- GetReqProxy ---
		// For RootProxyStandbyMonitor.
		// Although a SOAP-Proxy is targeted towards a proxy (via URI), in the end there can only
		// be one proxy for a IP session on the session objects. To recognize that hosts react
		// in the same way, the monitor utilitizes a proxy to check for status.
		internal com.pelvovo.www.pbx GetReqProxy() {
			if (isClosing())
			{
				return null;
			}
			return pbxReq;
		}
		#endregion

		#region --- Clear ---
		internal void Clear() {
			upperExceptionOccurred = null;
			upperNotify = null;
			upperUserInfoHandler = null;
			upperCallInfoHandler = null;
			upperInitializeCompleted = null;
			upperUserInitializeCompleted = null;
			upperEndCompleted = null;
			upperUserConnectCompleted = null;
			upperUserClearCompleted = null;
			upperUserCallCompleted = null;
			upperUserRedirectCompleted = null;
			upperUserRerouteCompleted = null;
			upperUserTransferCompleted = null;
			upperUserPickupCompleted = null;
			upperLicenseCompleted = null;
			upperAdminResult = null;
			upperEchoCompleted = null;
			upperFindUserResult = null;
			upperLocationUrlCompleted = null;
			upperCallsResult = null;
			upperUserMessageCompleted = null;
			upperUserParkCompleted = null;
			upperUpdateLocationProxy = null;
			upperUserRetrieveCompleted = null;
			upperVersionCompleted = null;
			upperPBXHttpAdminCompleted = null;
            upperUserLocalNumCompleted = null;
            upperConfigSearchXmlList = null;
            upperUserDBUpdate = null;
			pbxReq?.Abort();
			if (session_handle > 0)
			{
				pbxReq?.EndAsync(session_handle);
			}
			session_handle = 0;
			pbxPoll?.Abort();
			pbxEcho?.Abort();
			pbxReq	= null;
			pbxPoll	= null;
			pbxEcho	= null;

			locationDB.Clear();
            userLocalizedNumberList.Clear();
		}
		#endregion

		//---------- -Server------------
		#region Poll
		internal void PollAsync() {
			throw_if_unavailable();
			pbxPoll.PollAsync(session_handle);
		}
		
		private void llPollCompleted(object sender, com.pelvovo.www.PollCompletedEventArgs e) {
			if (session_handle == 0) {
				// safeguard async session that is already closed
				return;
			}

			dispatcherUpper.Post(PollCompleted, e);
						
			// run a new Poll, even if upper is currently closing down, until the very end
			if (isClosing()) { return; }
			PollAsync();
		}
		
		private void PollCompleted(object e) {
			try {
				if (isClosing()) { return; } // if closing, do nothing
				Exception exc = ((com.pelvovo.www.PollCompletedEventArgs)e).Error;
				if (exc != null) {
					session_handle = 0;		// session lost
					ExceptionOcurred(ip, "PollCompleted-In", exc); // let user know
					Notify(IPbxNotify.SessionLost, null, null);
					return;
				}
				// No exception from WebService (there are still some errors in messages)
				AnyInfo r = ((com.pelvovo.www.PollCompletedEventArgs)e).Result;
				if (r != null) {
					if (r.user != null) {
						for (int i = 0; i < r.user.Length; i++) {
							if (r.user[i].GetType() == typeof(UserInfo)) {
								UserInfo userInfo = (UserInfo)(r.user[i]);
								if (upperUserInfoHandler!=null) {
									upperUserInfoHandler(userInfo);
								}

								if (string.Compare(operatorUser, userInfo.cn) == 0)
								{
									//100fty-state-unknown 0fty-state-unregistered 1fty-state-busy 2fty-state-conn 3fty-state-alertInternal 4fty-state-alertExternal 5fty-state-externDivert 6fty-state-externDivert2 7fty-state-confInternal 8fty-state-confExtern
									bool state = (userInfo.state == 1);

									if (state != isOperatorRegistered)
									{
										isOperatorRegistered = state;
                                        if (upperNotify != null && !RootProxyStandbyMonitor.IsActive())
                                        {
									upperNotify(isOperatorRegistered?
                                                IPbxNotify.Root_OperatorRegistered : IPbxNotify.Root_OperatorUnregistered, null, null);
										}
									}
								}
							}
						}
					}
					if (r.call != null) {
						for (int i = 0; i < r.call.Length; i++) {
							if (r.call[i].GetType() == typeof (CallInfo) && upperCallInfoHandler != null) {
								upperCallInfoHandler ((CallInfo) (r.call[i]));
							}
						}
					}
				}
			}
			catch (Exception exc) {
				// poll loop is restarted outside
				ExceptionOcurred(ip, "PollCompleted Out", exc);
			}
		}
		#endregion

		#region Initialize
		internal void InitializeAsync(string user, string appl, object userState) {
			throw_if_no_pbx();
			// let PBX identify the subscriber by it's cn
			// request xfer-ed calls without state code
			pbxReq.InitializeAsync(user, appl, true /* isCn */, false /* useStateCode */, true, true, true, userState);
			Notify(IPbxNotify.Initializing, user, null);
		}

		private void llInitializeCompleted(object sender, com.pelvovo.www.InitializeCompletedEventArgs e) {
			dispatcherUpper.Post(InitializeCompleted, e);
		}

		private void InitializeCompleted(object e) {	
			if (pbxReq == null) { return; }
			Exception exc = ((com.pelvovo.www.InitializeCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred(ip, "Initialize operation", exc); 
			} else {
				if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }
				session_handle = ((com.pelvovo.www.InitializeCompletedEventArgs)e).Result;
				key = ((com.pelvovo.www.InitializeCompletedEventArgs)e).key;
			}

			if (upperInitializeCompleted!=null) { 
				upperInitializeCompleted(e);
			}
		}
		#endregion

		#region UserInitialize
		internal void UserInitializeAsync(string user, bool  request_xferred_calls, string hwID, object userState) {
			throw_if_unavailable();
			pbxReq.UserInitializeAsync(session_handle, user, request_xferred_calls, true, hwID, userState);
		}

		private void llUserInitializeCompleted(object sender, com.pelvovo.www.UserInitializeCompletedEventArgs e) {
			dispatcherUpper.Post(UserInitializeCompleted, e);
		}

		private void UserInitializeCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.UserInitializeCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred(ip, "UserInitialize operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserInitializeCompleted!=null) {
				upperUserInitializeCompleted(e);
			}
		}

		#endregion
		
		#region End
		internal void EndAsync(int Session, object userState) {
			throw_if_unavailable();
			if (Session == 0) {
				if (session_handle == 0) { return; }
				Session = session_handle;
			}
			pbxReq.EndAsync(Session, userState);
		}

		private void llEndCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(EndCompleted, e);
		}

		private void EndCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((System.ComponentModel.AsyncCompletedEventArgs)e).Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "End operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperEndCompleted!=null) {
				upperEndCompleted (e);
			}
		}
		#endregion
		
		#region UserConnect
		internal void UserConnectAsync (int call, object userState) {
			throw_if_unavailable();
			pbxReq.UserConnectAsync (call, userState);
		}
		
		private void llUserConnectCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserConnectCompleted, e);		
		}
		
		private void UserConnectCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((System.ComponentModel.AsyncCompletedEventArgs)e).Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "UserConnect operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserConnectCompleted!=null) { 
				upperUserConnectCompleted (e);
			}
		}
		#endregion
		
		#region UserClear
		internal void UserClearAsync (int call, object userState) {
			throw_if_unavailable();
			pbxReq.UserClearAsync (call, 26, 
				null /* info */, userState);
		}
		
		private void llUserClearCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserClearCompleted, e);		
		}
		
		private void UserClearCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((System.ComponentModel.AsyncCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred (ip, "UserClear operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserClearCompleted!=null) { 
				upperUserClearCompleted (e);
			}
		}
		#endregion
		
		#region UserCall
		internal void UserCallAsync (int user_handle, string cn, string e164, string h323, 
			bool no_cf, 
			object userState) 
		{
			throw_if_unavailable();
			
			Info[] callInfos = null;
			int cntInfos = 0;
			if (no_cf) {
				cntInfos++;
			}

			if (cntInfos > 0)
			{
				callInfos = new Info[cntInfos];
			}

			if (no_cf)
			{
				callInfos[0] = new Info();
				callInfos[0].type = "fty-no-cf";
			}

			pbxReq.UserCallAsync (user_handle, cn, e164, h323, 0 /*adv*/, 
				callInfos, 
				0 /* request_transfer */, null /*transfer_cc*/, userState);
		}
		
		private void llUserCallCompleted(object sender, com.pelvovo.www.UserCallCompletedEventArgs e) {
			dispatcherUpper.Post(UserCallCompleted, e);		
		}
		
		private void UserCallCompleted (object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.UserCallCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred (ip, "UserCall operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			// no LogCall here, only incoming call leg is possible for logging
			
			if (upperUserCallCompleted!=null) { 
				upperUserCallCompleted (e);
			}
		}
		#endregion
		
		#region UserRedirect
		internal void UserRedirectAsync (int call_handle, string cn, string e164, 
			string h323,  object userState) 
		{
			throw_if_unavailable();
			pbxReq.UserRedirectAsync (call_handle, cn, e164, h323,
				null /* info */, 
				0 /* request_transfer */, userState);
		}
		
		private void llUserRedirectCompleted(object sender, UserRedirectCompletedEventArgs e) {
			dispatcherUpper.Post(UserRedirectCompleted, e);		
		}
		
		private void UserRedirectCompleted (object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.UserRedirectCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred (ip, "UserRedirect operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserRedirectCompleted!=null) { 
				upperUserRedirectCompleted (e);
			}
		}
		#endregion

		#region UserReroute
		internal void UserRerouteAsync (int call_handle, string cn, string e164, 
			string h323,  object userState) 
		{
			throw_if_unavailable();
			pbxReq.UserRerouteAsync (call_handle, cn, e164, h323,
				null /* info */, 
				userState);
		}
		
		private void llUserRerouteCompleted(object sender, UserRerouteCompletedEventArgs e) {
			dispatcherUpper.Post(UserRerouteCompleted, e);		
		}
		
		private void UserRerouteCompleted (object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.UserRerouteCompletedEventArgs)e).Error;
			if (exc != null) {
				ExceptionOcurred (ip, "UserReroute operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserRerouteCompleted!=null) { 
				upperUserRerouteCompleted (e);
			}
		}
		#endregion
		
		#region UserTransfer
		internal void UserTransferAsync (int a, int b, object userState) {
			throw_if_unavailable();
			pbxReq.UserTransferAsync (a, b, userState);
		}
		
		private void llUserTransferCompleted(object sender, AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserTransferCompleted, e);		
		}
		
		private void UserTransferCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((AsyncCompletedEventArgs) e).Error;
			if (exc != null) {
				this.ExceptionOcurred(ip, "UserTransfer operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }
			// no LogCall here, only incoming call leg is possible for logging

			if (upperUserTransferCompleted!=null) { 
				upperUserTransferCompleted(e);
			}
		}
		#endregion
		
		#region UserLocalNum
		private void llUserLocalNumCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserLocalNumCompleted, e);		
		}

		internal void UserLocalNumAsync(int user, string num, object userState) {
			throw_if_unavailable();
			pbxReq.UserLocalNumAsync(user, num, userState);
		}

        internal void UserLocalNumCached(int user, string nodeNumber, string e164, ref string result) {
            try
            {
                throw_if_unavailable();
                string localizedNumber = null;

                if (!string.IsNullOrEmpty(nodeNumber))
                {
                    localizedNumber = userLocalizedNumberList.Lookup(user, nodeNumber, e164);

                    if (localizedNumber == null)
                    {
                        localizedNumber = pbxReq.UserLocalNum(user, nodeNumber);
                        userLocalizedNumberList.Add(user, nodeNumber, e164, localizedNumber);
                    }
                }

                result = localizedNumber + e164;
            }
            catch (Exception exc)
            {
                this.ExceptionOcurred("UserLocalNum", exc);
            }
        }

		private void UserLocalNumCompleted (object e) {
            try
            {
                if (isClosing()) { return; }
                Exception exc = ((AsyncCompletedEventArgs)e).Error;
                if (exc != null) { ExceptionOcurred(ip, "UserLocalNum operation", exc); return; }
                if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

                if (upperUserLocalNumCompleted != null)
                {
                    upperUserLocalNumCompleted(e);
                }
            }
            catch (Exception exc)
            {
                this.ExceptionOcurred("UserLocalNumCompleted", exc);
            }
		}
		#endregion

		#region UserPickup
		internal void UserPickupAsync(int user, string cn, int call, object userState) {
			throw_if_unavailable();
			pbxReq.UserPickupAsync(user, cn, call, null, 0, null, userState);
		}

		private void llUserPickupCompleted(object sender, UserPickupCompletedEventArgs e) {
			dispatcherUpper.Post(UserPickupCompleted, e);
		}

		private void UserPickupCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.UserPickupCompletedEventArgs)e).Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "UserPickup operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperUserPickupCompleted!=null) {
				upperUserPickupCompleted(e);
			}
		}
		#endregion
		
		#region License
        internal void LicenseAsync(string license, object userState)
        {
            throw_if_unavailable();
            pbxReq.LicenseAsync(this.session_handle, license, userState);
        }

        private void llLicenseCompleted(object sender, com.pelvovo.www.LicenseCompletedEventArgs e)
        {
            dispatcherUpper.Post(LicenseCompleted, e);
        }

        private void LicenseCompleted(object e)
        {
            if (isClosing()) { return; }
            Exception exc = ((com.pelvovo.www.LicenseCompletedEventArgs)e).Error;
            if (exc != null)
            {
                this.ExceptionOcurred(this.ip, "License operation", exc);
                return;
            }
            if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

            if (this.upperLicenseCompleted != null)
            {
                upperLicenseCompleted(e);
            }
        }
		#endregion
		
		#region Admin
		internal void AdminAsync(string xml, string loc, object userState) {
			throw_if_unavailable();
			AdminContext context = new AdminContext(this, xml, loc, userState);
			context.SubmitRequest();
		}
		
		private void llAdminCompleted(object sender, com.pelvovo.www.AdminCompletedEventArgs e) {
			dispatcherUpper.Post(AdminCompleted, e);		
		} 
		
	    private void AdminCompleted (Object e) {
				throw new Exception ("Not Implemented!");
		}
		#endregion
		
		#region Echo

		internal void EchoAsync(object userState) {
			throw_if_unavailable();
			pbxEcho.EchoAsync(session_handle, key, userState);
		}
		
		private void llEchoCompleted(object sender, com.pelvovo.www.EchoCompletedEventArgs e) {
			dispatcherUpper.Post(EchoCompleted, e);		
		}
		
		private void EchoCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((System.ComponentModel.AsyncCompletedEventArgs)e).Error;
			if (exc != null) {
				// silence echo exception
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			if (upperEchoCompleted!=null) { 
				 upperEchoCompleted (e);
			}
		}
		#endregion
		
		#region FindUser
		internal void FindUserAsync(string location, string cn, string h323, string e164, int count, object userState,
			bool noMaster) {
			throw_if_unavailable();
			FindUserContext.State state = FindUserContext.State.SEARCH_MASTER_;

			if (location != null && location.Length > 0) {
				state = FindUserContext.State.SEARCH_USER_AT_LOCATION;
			}

			if (noMaster) {
				// treffer sind immer auf diesem pbx/push
				state = FindUserContext.State.SEARCH_USER_AT_ROOT_PROXY;
			}

			FindUserContext context = new FindUserContext(this, state, location, cn, h323, e164, count, userState);
			context.SubmitRequest();
		}
		
		private void llFindUserCompleted(object sender, com.pelvovo.www.FindUserCompletedEventArgs e) {
			dispatcherUpper.Post(FindUserCompleted, e);		
		}
		
		private void FindUserCompleted(object e) {
			if (isClosing()) { return; }
			Exception exc = ((com.pelvovo.www.FindUserCompletedEventArgs)e).Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "FindUser operation", exc); 
				return;
			}
			if (IsCompletionError((AsyncCompletedEventArgs)e)) { return; }

			FindUserContext c = (FindUserContext) ((com.pelvovo.www.FindUserCompletedEventArgs)e).UserState;
			c.FindUserCompleted (e);
		}
		#endregion

		#region LocationUrl
		internal void LocationUrlAsync(string location, object userState) {
			throw_if_unavailable();
			pbxReq.LocationUrlAsync(null, null, null, null, location, false, userState);
		}

		private void llLocationUrlCompleted(object sender, com.pelvovo.www.LocationUrlCompletedEventArgs e) {
			dispatcherUpper.Post(LocationUrlCompleted, e);		
		}
		
		private void LocationUrlCompleted(object e) {
			if (isClosing()) { return; }
 			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "LocationURL operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (x.UserState != null && typeof (FindUserContext) == x.UserState.GetType ()) {
				FindUserContext c = (FindUserContext) x.UserState;
				c.LocationUrlCompleted (e);
			} else {
				if (upperLocationUrlCompleted!=null) { 
					upperLocationUrlCompleted(e);
				}
			}
		}
		#endregion
		
		#region Calls
		internal void CallsAsync(string cn, string loc, object userState) {
			throw_if_unavailable();
			GetCallsContext context = new GetCallsContext (this, GetCallsContext.State.GET_CALLS, cn, loc, userState);
			context.SubmitRequest();
		}
		
		private void llCallsCompleted(object sender, com.pelvovo.www.CallsCompletedEventArgs e) {
			dispatcherUpper.Post(CallsCompleted, e);		
		}
		
		private void CallsCompleted (Object e) {
			throw new Exception ("not implemented");
		}
		#endregion
		
		#region UserMessage
		internal void UserMessageAsync(int user, string e164, string h323, string msg, string src_e164, object userState) {
			throw_if_unavailable();
			pbxReq.UserMessageAsync(user, e164, h323, msg, src_e164,
				null, /* src_display */
				userState);
		}
		
		private void llUserMessageCompleted(object sender, UserMessageCompletedEventArgs e) {
			dispatcherUpper.Post(UserMessageCompleted, e);		
		}
		
		private void UserMessageCompleted(object e) {
			if (isClosing()) { return; }
			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				this.ExceptionOcurred(this.ip, "UserMessage operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (upperUserMessageCompleted!=null) { 
				upperUserMessageCompleted(e);
			}
		}
		#endregion
		
		#region Park
		internal void UserParkAsync(int call, string user, int position, object userState) {
			throw_if_unavailable();
			pbxReq.UserParkAsync (call, user, position, userState);
		}
		
		private void llUserParkCompleted(object sender, UserParkCompletedEventArgs e) {
			dispatcherUpper.Post(UserParkCompleted, e);		
		}

		private void UserParkCompleted(object e) {
			if (isClosing()) { return; }
			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				ExceptionOcurred(ip, "UserPakr operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (upperUserParkCompleted!=null) { 
				upperUserParkCompleted(e);
			}
		}
		#endregion
		
		#region Retrieve
		internal void UserRetrieveAsync(int call, object userState) {
			throw_if_unavailable();
			pbxReq.UserRetrieveAsync (call, userState);
		}
		
		private void llUserRetrieveCompleted(object sender, AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserRetrieveCompleted, e);		
		}
		
		private void UserRetrieveCompleted(object e) {
			if (isClosing()) { return; }
			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				ExceptionOcurred(ip, "UserRetrieve operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (upperUserRetrieveCompleted!=null) { 
				upperUserRetrieveCompleted(e);
			}
		}
		#endregion

		#region Hold
		internal void UserHoldAsync(int call, object userState) {
			throw_if_unavailable();
			pbxReq.UserHoldAsync(call, true, userState);
		}

		private void llUserHoldCompleted(object sender, AsyncCompletedEventArgs e) {
			dispatcherUpper.Post(UserHoldCompleted, e);		
		}

		private void UserHoldCompleted(object e) {
			if (isClosing()) { return; }
			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				ExceptionOcurred(ip, "UserHold operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (upperUserHoldCompleted!=null) { 
				upperUserHoldCompleted(e);
			}
		}
		#endregion
		
		#region Version (IP-PBX)
		internal void Version () {
			throw_if_unavailable();
			pbxReq.VersionAsync ();
		}
		
		private void llVersionCompleted(object sender, VersionCompletedEventArgs e) {
			dispatcherUpper.Post (VersionCompleted, e);		
		}
		
		private void VersionCompleted (object e) {
			if (isClosing()) { return; }
			System.ComponentModel.AsyncCompletedEventArgs x = (System.ComponentModel.AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				ExceptionOcurred (ip, "Version operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }

			if (upperVersionCompleted!=null) {
				upperVersionCompleted (e);
			}
		}
		#endregion

		#region Control Media
		internal void UserRcAsync (int call, int rc, object userState) {
			throw_if_unavailable();
			pbxReq.UserRcAsync (call, rc, userState);
		}
		
		private void llUserRcCompleted(object sender, AsyncCompletedEventArgs e) {
			dispatcherUpper.Post (UserRcCompleted, e);		
		}
		
		private void UserRcCompleted (object e) {
			if (isClosing()) { return; }
			AsyncCompletedEventArgs x = (AsyncCompletedEventArgs) e;
			Exception exc = x.Error;
			if (exc != null) {
				ExceptionOcurred (ip, "UserRc operation", exc); 
				return;
			}
			if (IsCompletionError(x)) { return; }
		}
		#endregion
		
		internal void WriteEventLog (string msg) {
			Tracer.WriteLine(msg);
		}
		internal void WriteEventLog (string msg, EventLogEntryType evType) {
			Tracer.WriteLine(msg);
		}
		
		internal void ExceptionOcurred (string info, Exception exc) {
			if (upperExceptionOccurred != null) {
				upperExceptionOccurred (info, exc);
			} else {
				Tracer.WriteLine ("lower:exception:{0}={1}",
					info != null ? info : "",
					exc.Message != null ? exc.Message.ToString () : "");
			}
		}
		internal void ExceptionTrace (string info, Exception exc) {
			if (!Tracer.traceToBuf) { return; }
			Tracer.WriteLine ("exception:{0}={1}",
				info != null ? info : "",
				exc.Message != null ? exc.Message.ToString () : "");
		}

		internal void ExceptionOcurred (string ip, string info, Exception exc) {
			info = "ip=" + ip + ":" + info;
			if (upperExceptionOccurred != null) {
				upperExceptionOccurred(info, exc);
			} else {
				Tracer.WriteLine ("lower:exception:{0}={1}",
					info != null ? info : "",
					exc.Message != null ? exc.Message.ToString () : "");
			}
		}
		internal void ExceptionTrace (string ip, string info, Exception exc) {
			if (!Tracer.traceToBuf) { return; }
			info = "ip=" + ip + ":" + info;
			Tracer.WriteLine ("exception:{0}={1}",
				info != null ? info : "",
				exc.Message != null ? exc.Message.ToString () : "");
			if (exc.StackTrace != null)
				Tracer.WriteLine ("\tStack='{0}'", exc.StackTrace);
		}
		
		internal void UpdateLocationProxy(string url, string location, 
			bool isNewProxy, string error, bool removed, bool isRoot) {
			if (upperUpdateLocationProxy != null) {
				bool noSoap = false;
				if (!removed) {
					ProxyDBEntry p = locationDB.GetLocationProxy (location);
					if (p != null) {
						p.ReadConfigParameters ();
						noSoap = p.noSoap;
					}
				}
				if (Tracer.traceToBuf) {
					Tracer.WriteLine ("Update Location Proxy: loc='{0}' isnew={1} removed={2} nosoap={3} err='{4}'",
						location, isNewProxy, removed, noSoap, error);
				}
				if (Tracer.traceToBuf) {
					Tracer.WriteLine ("\tURL='{0}'", url);
				}
				upperUpdateLocationProxy (url, location, isNewProxy, error, removed, noSoap, isRoot);
			}
		}
		
		internal void CheckForLocationProxy(string location, ProxyDBEntry triggeringProxy) {
			if (location != null && location.Length > 0) {
				ProxyDBEntry p = locationDB.GetLocationProxy (location);
				if (Tracer.traceToBuf) {
					Tracer.WriteLine ("Check Location: loc='{0}' @{1}",
						location, p == null ? "unknown" : p.ip);
				}
				if (p == null) {
					FindUserContext context = new FindUserContext (this, 
						FindUserContext.State.SEARCH_LOCATION, location,
						null, null, null, 1, null);
					context.triggeringProxy = triggeringProxy;
					if (Tracer.traceToBuf && triggeringProxy != null) {
						Tracer.WriteLine ("\tTriggering Proxy: {0}", triggeringProxy.GetShortProxyInfo ());
					}
					context.SubmitRequest();
				}
			}
		}

		internal void PbxHTTPAdmin(string location, string urlReq, object context) {
			if (null == urlReq || 0 == urlReq.Length) { return; }
			ProxyDBEntry proxy;
			if (!string.IsNullOrEmpty(location)) {
				proxy = locationDB.GetLocationProxy(location);
			} else {
				proxy = locationDB.GetMasterProxy();
			}
			if (null == proxy) { proxy = locationDB.GetRootProxy(); }
			if (proxy != null) {
				string url = (proxy.isHTTPS ? "https://" : "http://") + proxy.ip + "/" + proxy.pbxMod + urlReq;
				proxy.PbxHTTPAdmin(url, context);
			}
		}

		internal bool PbxHTTPAdminMaster(string urlReq, object context) {
			if (null == urlReq || 0 == urlReq.Length) { return false; }
            
			ProxyDBEntry proxy = locationDB.GetMasterProxy();
			if (null == proxy) { return false; }
            
			string url = (proxy.isHTTPS ? "https://" : "http://") + proxy.ip + "/" + proxy.pbxMod + urlReq;
			proxy.PbxHTTPAdmin(url, context);
			return true;
		}

		internal bool HasMasterProxy() {
			return null != locationDB.GetMasterProxy();
		}

		internal bool HasConfigurationMaster() {
			return !string.IsNullOrEmpty(this.configMaster);
		}

		internal bool PbxHTTPAdminConfigurationMaster(string urlReq, object context) {
			if (null == urlReq || 0 == urlReq.Length) { return false; }
            
            if (string.IsNullOrEmpty(this.configMaster))
            {
                return false;
            }

            string configMasterUri = (isHTTPS ? "https://" : "http://") + this.configMaster + "/PBX0/user.soap";
            ProxyDBEntry proxy = locationDB.GetOrAddBridgeHead(configMasterUri);
            
			if (proxy != null) {
				string url = (proxy.isHTTPS ? "https://" : "http://") + proxy.ip + "/" + proxy.pbxMod + urlReq;
				proxy.PbxHTTPAdmin(url, context);
				return true;
			}
			return false;
		}
		
		internal IUser[] GetPbxGroupMembers(string loc, string group) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.GetGroupMembers (group);
			}
			return null;
		}

		internal IUser[] GetAllUsers(string loc) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.GetAllUsers ();
			}
			return null;
		}
		
		internal IUser[] FindPbxGroupMembersByCN(string loc, string group, string cn, int count) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.FindGroupMembersByCN (group, cn, count);
			}
			return null;
		}
		internal IUser[] FindPbxGroupMembersByH323(string loc, string group, string h323, int count) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.FindGroupMembersByH323 (group, h323, count);
			}
			return null;
		}
		internal IUser[] FindPbxGroupMembersByE164(string loc, string group, string e164, int count) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.FindGroupMembersByE164 (group, e164, count);
			}
			return null;
		}
		
		internal IGroup[] GetPbxGroups(string loc) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				return p.GetGroups ();
			}
			return null;
		}

        internal IPBXProxyInfo[] GetPBXProxyInfos(string location)
        {
            return locationDB.GetPBXProxyInfos(location);
        }
		
		internal IUser GetUserByGuid (string guid) {
			return locationDB.GetUserByGuid(guid);
		}
		
		internal void  ReconnectProxy (string loc) {
			ProxyDBEntry p = locationDB.GetLocationProxy (loc);
			if (p != null) {
				locationDB.RemoveLocationProxy (p);
				locationDB.RemoveProxy (p);
				p.Clear ();
				CheckForLocationProxy (loc, null);
			} else {
				CheckForLocationProxy (loc, null);
			}
		}
		
		internal string TweakLocationUrl(string inUrl) {
			string fixUrl = inUrl;
			if (this.isHTTPS && !string.IsNullOrEmpty(fixUrl) && fixUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)) {
				// Primary ist https, Standby gibt http, fixe das
				fixUrl = fixUrl.Replace("http://", "https://");
			}
			
			return fixUrl;
		}
		
		internal string IpFromLocationUrl(string inUrl) {
			string ip = null;
			if (this.rxIP == null) {
				this.rxIP = new Regex(@"((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>.*)");
			}
			
			Match m = rxIP.Match(inUrl);
			if (m != null && m.Success) {
				ip = m.Result("${IP}");
			}
			
			return ip;
		}
		
		internal string GetSupportStatistics() {

			string statistics = null;

			statistics += this.locationDB.GetSupportStatistics();
			if (RootProxyStandbyMonitor.s_rootStandbyMonitor != null) {
				statistics += RootProxyStandbyMonitor.s_rootStandbyMonitor.GetSupportStatistics();
			}

			return statistics;
		}

		private bool isClosing() {
			return session_handle == 0;
		}

		private void throw_if_no_session() {
			if (session_handle == 0) {
				throw new Exception("pbx session is unavailable!");
			}
		}

		private void throw_if_no_pbx() {
			if (pbxReq == null || pbxPoll == null) {
				throw new Exception("pbx proxy is unavailable!");
			}
		}

		private void throw_if_unavailable() {
			throw_if_no_pbx();
			throw_if_no_session();
		}

		private bool IsCompletionError(AsyncCompletedEventArgs e) {
			if (e.Error != null) {
				WriteEventLog("lower: completion error=" + e.Error.Message.ToString());
				return true;
			}
			return false;
		}

		internal void Notify(IPbxNotify notification, string info, Exception exc) {
			if (notification == IPbxNotify.SessionLost) {
				session_handle = 0;
			}
			if (upperNotify != null) {
				upperNotify(notification, info, exc);
			}
		}
    }
}
