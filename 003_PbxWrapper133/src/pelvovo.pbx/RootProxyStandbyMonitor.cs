/*
 * Keeps one static standby monitor that watches whether the configured operator user is registered
 * at the PBX. CreateOrStop creates, replaces or drops it. SetupProxy parses the URL, wires three
 * SOAP clients and starts a chain of calls: Version, then Initialize, then an endless Poll loop.
 * Every completion is posted to the dispatcher context captured at construction, and a 10-second
 * echo timer tears the monitor down when an echo goes unanswered. The session handle is shared
 * state: zero means closed, and each change raises a connected or disconnected notification.
 */
using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Security.Cryptography;
using pelvovo.util;

namespace pelvovo.pbx
{
	internal class RootProxyStandbyMonitor
	{				
		/// <summary>
		/// Each client gets its own connection group in SetupProxy, so the pending poll, the echo
		/// and other requests travel on separate connections instead of queuing behind one another.
		/// </summary>
		private com.pelvovo.www.pbx pbxReq;
		private com.pelvovo.www.pbx pbxPoll;				
		private com.pelvovo.www.pbx pbxEcho;
				
		/// <summary>
		/// Completion handlers Post to this context. The constructor must run on a WPF dispatcher
		/// thread, because the cast throws when the current context is of another type.
		/// </summary>
		private System.Windows.Threading.DispatcherSynchronizationContext dispatcherUpper;
		private string account;
		private string password;
		private string operatorUser;

		private int _session_handle;
		/// <summary>
		/// The setter notifies only on a real change: 0 to 17 raises Connected, 17 to 0 raises
		/// Disconnected, and 0 to 0 raises nothing.
		/// </summary>
		private int session_handle
		{
			get { return _session_handle; }

			set
			{
				int old_session = _session_handle;
				_session_handle = value;

				if (old_session != _session_handle && Lower.s_lower != null)
				{
					Lower.s_lower.Notify(_session_handle > 0 ? IPbxNotify.RootStandby_Connected : IPbxNotify.RootStandby_Disconnected,
								null, null);
				}
			}
		}

		/// <summary>
		/// Taken from the Initialize result and sent back with every Echo call.
		/// </summary>
		private int key;

		internal string ip;
		internal bool isHTTPS; // not used here

		internal string pbxMod;
		private int version;
		/// <summary>
		/// The single live instance. CreateOrStop sets it, and Clear resets it to null.
		/// </summary>
		internal static RootProxyStandbyMonitor s_rootStandbyMonitor;
		/// <summary>
		/// Shared by all instances and created by the first constructor. It is started when a
		/// connection attempt begins or the echo times out, and stopped once Initialize returns a
		/// session.
		/// </summary>
		internal static RootProxyStandbyMonitorAmbulance s_rootStandbyMonitorAmbulance;

		private DispatcherTimer echoTimer;
		/// <summary>
		/// True from sending an echo until a positive reply. A timer tick that still finds it true
		/// counts as a timeout.
		/// </summary>
		private bool echoRequesting = false; // echo is "open"
		private bool isOperatorRegistered = false;

		internal RootProxyStandbyMonitor()
		{
			if (s_rootStandbyMonitorAmbulance == null)
			{
				s_rootStandbyMonitorAmbulance = new RootProxyStandbyMonitorAmbulance();
			}
			dispatcherUpper = (DispatcherSynchronizationContext) System.Threading.SynchronizationContext.Current;
		}

		/// <summary>
		/// True only when a monitor exists and the operator was last reported registered.
		/// </summary>
		internal static bool IsActive()
		{
			if(s_rootStandbyMonitor==null) return false;
			return s_rootStandbyMonitor.isOperatorRegistered;
		}
		internal string GetSupportStatistics()
		{
			string str = null;
			str += string.Format("\r\nstandby: sess={0} ip={1} operator='{2}' registered={3}",
					this.session_handle, (this.ip!=null?this.ip:""),
					(this.operatorUser!=null?this.operatorUser:""),this.isOperatorRegistered);
			
			return str;
		}

		/// <summary>
		/// Static, so it outlives the instances that CreateOrStop replaces.
		/// </summary>
		private static int s_configHash = 0;
		/// <summary>
		/// Sums the four hash codes, with a null adding 0. The sum wraps silently on overflow,
		/// since the code runs unchecked by default.
		/// </summary>
		private int CalcHash(string pbx_url, string user, string password, string operatorUser)
		{
			int hash = 0;
			hash += pbx_url != null ? pbx_url.GetHashCode() : 0;
			hash += user != null ? user.GetHashCode() : 0;
			hash += password != null ? password.GetHashCode() : 0;
			hash += operatorUser != null ? operatorUser.GetHashCode() : 0;

			return hash;
		}

		/// <summary>
		/// Stores the new hash on every call, so a second call with the same values returns false.
		/// </summary>
		private bool HasConfigChanged(string pbx_url, string user, string password, string operatorUser)
		{
			int hash = CalcHash(pbx_url, user, password, operatorUser);

			bool hasChanged = hash != s_configHash;

			s_configHash = hash;

			return hasChanged;
		}

		/// <summary>
		/// An empty or null URL stops and drops the monitor. A URL whose config hash differs
		/// replaces it. A URL with no monitor present creates one.
		/// </summary>
		internal static void CreateOrStop(string pbx_url, string user, string password, string operatorUser)
		{
			bool isUnlock = !String.IsNullOrEmpty(pbx_url);
			
			if(s_rootStandbyMonitor != null)
			{
				if(!isUnlock)
				{
					s_rootStandbyMonitor.Clear();
					s_rootStandbyMonitor = null;
				}
				else if(s_rootStandbyMonitor.HasConfigChanged(pbx_url, user, password, operatorUser))
				{
					s_rootStandbyMonitor.Clear();
					s_rootStandbyMonitor = null;
				}
			}
			if(isUnlock && s_rootStandbyMonitor == null)
			{
				s_rootStandbyMonitor = new RootProxyStandbyMonitor();
				s_rootStandbyMonitor.SetupProxy(pbx_url, user, password, operatorUser);
			}
		}

		private void throw_if_no_session()
		{
			if (this.session_handle == 0)
			{
				throw new Exception("Standby: pbx session is unavailable!");
			}
		}

		private void throw_if_no_pbx()
		{
			if (this.pbxReq == null || this.pbxPoll == null)
			{
				throw new Exception("Standby: pbx proxy is unavailable!");
			}
		
		}

		/// <summary>
		/// Checks the clients before the session, so a cleared monitor reports the proxy as
		/// unavailable.
		/// </summary>
		private void throw_if_unavailable()
		{
			this.throw_if_no_pbx();
			this.throw_if_no_session();
		}

		/// <summary>
		/// A zero handle covers both "not yet initialized" and "cleared".
		/// </summary>
		private bool isClosing()
		{
			if (this.session_handle == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Logs the error when the lower layer exists and returns true, so callers stop processing
		/// that completion.
		/// </summary>
		private bool IsCompletionError(System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				if (Lower.s_lower != null)
				{
					Lower.s_lower.WriteEventLog("Standby: completion error=" + e.Error.Message.ToString());
				}

				return true;
			}

			return false;
		}

		private bool SetupProxy(string pbx_url, string user, string password, string operatorUser)
		{
			// The ambulance is configured first so that its Start call further down has the
			// current credentials.
			s_rootStandbyMonitorAmbulance.SetConfig(pbx_url, user, password, operatorUser);

			this.pbxReq = new com.pelvovo.www.pbx();
			this.pbxPoll = new com.pelvovo.www.pbx();
			this.pbxEcho = new com.pelvovo.www.pbx();

			if (pbxReq == null || pbxPoll == null || pbxEcho == null)
			{
				return false;
			}

			Guid guid_req = Guid.NewGuid();
			Guid guid_poll = Guid.NewGuid();
			Guid guid_echo = Guid.NewGuid();

			this.account = user;
			this.password = password;
			this.operatorUser = operatorUser;

			Regex r = new Regex(@"((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>.*)");
			Match m = r.Match(pbx_url);

			if (m != null && m.Success)
			{
				this.ip = m.Result("${IP}");

				string scheme = m.Result("${SCHEME}"); // https:// or http://
				this.isHTTPS = (scheme != null) ? 0 == string.Compare("https://", scheme, true) : false;
			}

			string pathl = null; // extra path domain variable /'PBX'

			if (m.Success)
			{
				pathl = m.Result("${PATH}"); 
			}

			if (pathl != null && pathl.Length > 0)
			{
				// Takes the first path segment and keeps it only if it starts with "PBX":
				// "/PBX1/soap" gives "PBX1", while "/soap" gives null.
				r = new Regex(@"/(?<MOD>[^/]*)");
				Match matchPath = r.Match(pathl);

				m = matchPath;
				if (matchPath != null && m.Success)
				{
					this.pbxMod = m.Result("${MOD}");
					
					if (this.pbxMod != null && !this.pbxMod.StartsWith("PBX"))
					{
						this.pbxMod = null;
					}
				}
			}


			this.pbxReq.Credentials = new System.Net.NetworkCredential(user, password, "");
			this.pbxReq.Url = pbx_url;
			this.pbxReq.PreAuthenticate = true;			
			this.pbxReq.ConnectionGroupName = "req" + guid_req.ToString();
			// Only the request client gets a 5-second timeout; poll and echo keep the client
			// default.
			this.pbxReq.Timeout = 5000; /* 5 seconds */

			this.pbxReq.InitializeCompleted += new com.pelvovo.www.InitializeCompletedEventHandler(llInitializeCompleted);

			this.pbxReq.VersionCompleted += new com.pelvovo.www.VersionCompletedEventHandler(llVersionCompleted);


			this.pbxPoll.Credentials = new System.Net.NetworkCredential(user, password, "");
			this.pbxPoll.Url = pbx_url;
			this.pbxPoll.PreAuthenticate = true;
			this.pbxPoll.ConnectionGroupName = "poll" + guid_poll.ToString();

			this.pbxPoll.PollCompleted += new com.pelvovo.www.PollCompletedEventHandler(llPollCompleted);
			
			this.pbxEcho.Credentials = new System.Net.NetworkCredential(user, password, "");
			this.pbxEcho.Url = pbx_url;
			this.pbxEcho.PreAuthenticate = true;
			this.pbxEcho.ConnectionGroupName = "echo" + guid_echo.ToString();
			
			this.pbxEcho.EchoCompleted += new com.pelvovo.www.EchoCompletedEventHandler(llEchoCompleted);

			if (Tracer.traceToBuf)
			{
				Tracer.WriteLine("Standby: Starting..");
			}

			if(Lower.s_lower != null)
			{
				Lower.s_lower.Notify(IPbxNotify.RootStandby_Connecting, null, null);
			}

			s_rootStandbyMonitorAmbulance.Start();

			// Starts the chain Version, then InitalizeOperatorUser, then InitializeCompleted, then
			// PollAsync.
			this.Version();
			
			return true;
		}

		/// <summary>
		/// Runs on the completion thread and only marshals the event args to the dispatcher. The
		/// other ll handlers work the same way.
		/// </summary>
		private void llInitializeCompleted(Object sender, com.pelvovo.www.InitializeCompletedEventArgs e)
		{
			System.Threading.SendOrPostCallback call_back = new System.Threading.SendOrPostCallback(this.InitializeCompleted);

			this.dispatcherUpper.Post(call_back, e);
		}

		private void InitializeCompleted(Object e)
		{
			try
			{
				// The timer starts before any check. If Initialize fails, the first tick's
				// EchoAsync throws on the zero session and the catch marks the echo open. The
				// second tick, 20 seconds in, then clears the monitor and restarts the ambulance.
				this.EchoTimerStart();
				
				// A null client means Clear ran before this completion arrived.
				if (this.pbxReq == null)
				{
					return;
				}

				Exception ex = ((com.pelvovo.www.InitializeCompletedEventArgs)e).Error;
				if (ex != null)
				{
					if (Lower.s_lower != null)
					{
						Lower.s_lower.ExceptionTrace(this.ip, "Standby: Initialize operation!", ex);
					}
					
					return;
				}
					
				if (this.IsCompletionError((System.ComponentModel.AsyncCompletedEventArgs)e))
				{
					return;
				}

				// Assigning a nonzero handle raises the Connected notification through the setter.
				this.session_handle = ((com.pelvovo.www.InitializeCompletedEventArgs)e).Result;
				this.key = ((com.pelvovo.www.InitializeCompletedEventArgs)e).key;
					
				if (Tracer.traceToBuf)
				{
					Tracer.WriteLine("Standby: InitializeOperatorUser: ip={0} handle={1}", this.ip, this.session_handle);
				}
					
				if (this.session_handle != 0)
				{
					s_rootStandbyMonitorAmbulance.Stop();

					this.PollAsync(); // keep polling outer loop
				}
			}
			catch(Exception ex)
			{
				if (Lower.s_lower != null)
				{
					Lower.s_lower.ExceptionOcurred(this.ip, "Standby: Initialize Completed", ex);
				}
			}
		}

		private void Version()
		{
			this.throw_if_no_pbx();

			this.pbxReq.VersionAsync(null);
		}


		private void llVersionCompleted(Object sender, com.pelvovo.www.VersionCompletedEventArgs e)
		{
			System.Threading.SendOrPostCallback call_back = new System.Threading.SendOrPostCallback(this.VersionCompleted);

			this.dispatcherUpper.Post(call_back, e);
		}

		private void VersionCompleted(Object e)
		{
			System.ComponentModel.AsyncCompletedEventArgs v = (System.ComponentModel.AsyncCompletedEventArgs)e;

			// An error returns before IsCompletionError, so a failed Version call is not logged
			// and no Initialize follows.
			if (v.Error != null)
			{
				return;
			}

			if (this.IsCompletionError((System.ComponentModel.AsyncCompletedEventArgs)e))
			{
				return;
			}

			com.pelvovo.www.VersionCompletedEventArgs vce = e as com.pelvovo.www.VersionCompletedEventArgs;
			if (vce != null)
			{
				this.version = vce.Result;
			}

			// Sends nothing when no operator user is configured, so no session is ever opened.
			this.InitalizeOperatorUser();
		}

		private void PollAsync()
		{
			this.throw_if_unavailable();
		
			this.pbxPoll.PollAsync(this.session_handle);
		}

		/// <summary>
		/// Only one poll is outstanding at a time: each completion posts its result and immediately
		/// issues the next poll from this thread. The loop stops once the handle is zero.
		/// </summary>
		private void llPollCompleted(Object sender, com.pelvovo.www.PollCompletedEventArgs e)
		{
			if (this.session_handle == 0)
			{
				return;
			}

			System.Threading.SendOrPostCallback call_back = new System.Threading.SendOrPostCallback(this.PollCompleted);

			this.dispatcherUpper.Post(call_back, e);

			if (this.isClosing())
			{
				return;
			}

			this.PollAsync();
		}

		private void PollCompleted(Object e)
		{

			try
			{
				if (this.isClosing())
				{
					return;
				}

				Exception ex = ((com.pelvovo.www.PollCompletedEventArgs)e).Error;
				if (ex != null)
				{
					// Zeroing the handle raises Disconnected and ends the poll loop at its next
					// completion.
					this.session_handle = 0;

					if (Lower.s_lower != null)
					{
						Lower.s_lower.ExceptionOcurred(this.ip, "Standby: PollCompleted-In", ex);
					}

					return;
				}

				com.pelvovo.www.AnyInfo a = ((com.pelvovo.www.PollCompletedEventArgs)e).Result;

				for (int i = 0; i < a.user.Length; i++)
				{
					// Matches the exact type, so entries of any other type, derived types
					// included, are skipped.
					if (a.user[i].GetType() == typeof(com.pelvovo.www.UserInfo))
					{
						this.HandlerUserInfo(a.user[i]);
					}
				}
			}
			catch (Exception ex)
			{
				if (Lower.s_lower != null)
				{
					Lower.s_lower.ExceptionOcurred(this.ip, "Standby: PollCompleted Out", ex);
				}
			}
		}

		private void llEchoCompleted(Object sender, com.pelvovo.www.EchoCompletedEventArgs e)
		{
			System.Threading.SendOrPostCallback call_back = new System.Threading.SendOrPostCallback(this.EchoCompleted);

			this.dispatcherUpper.Post(call_back, e);
		}

		private void EchoCompleted(Object e)
		{
			if (this.isClosing())
			{
				return;
			}

			Exception ex = ((System.ComponentModel.AsyncCompletedEventArgs)e).Error;
			if (ex != null)
			{
				// ignore exception
				return;
			}

			try
			{
				int result = ((com.pelvovo.www.EchoCompletedEventArgs)e).Result;
				// Only a positive result closes the echo. An error or a result of 0 or less leaves
				// it open, so the next tick counts a timeout.
				if (result > 0)
				{
					this.echoRequesting = false;
				}
			}
			catch
			{

			}
		}

		internal void EchoAsync(object user_state)
		{
			this.throw_if_unavailable();

			this.pbxEcho.EchoAsync(this.session_handle, this.key, user_state);
		}

		private void EchoTimerStart()
		{
			if (this.echoTimer == null)
			{
				this.echoTimer = new System.Windows.Threading.DispatcherTimer();
				this.echoTimer.Tick += this.EchoTimer_Tick;
				// One echo cycle is 10 seconds; a reply must arrive before the following tick.
				this.echoTimer.Interval = new TimeSpan(0, 0, 10);
			}

			this.echoTimer.Start();
		}

		private void EchoTimerStop()
		{
			if (this.echoTimer != null)
			{
				this.echoTimer.Stop();
			}
		}

		private void EchoTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// Stops the timer first, so at most one echo is in flight. Each branch below
				// restarts it or hands over to the ambulance.
				this.EchoTimerStop();

				if (this.echoRequesting)
				{
					if (Tracer.traceToBuf)
					{	
						Tracer.WriteLine("Standby: Echo Timeout!");
					}
					this.Clear();
					s_rootStandbyMonitorAmbulance.Start();
				}
				else
				{
					this.EchoAsync(null);
					this.echoRequesting = true;
					this.EchoTimerStart();
				}
			}
			catch
			{
				// A failed send, for example on a zero session, is treated as an unanswered echo,
				// so the next tick clears the monitor.
				this.echoRequesting = true;
				this.EchoTimerStart();
			}
		}

		private void InitalizeOperatorUser()
		{
			if (!String.IsNullOrEmpty(this.operatorUser))
			{
				string appName = null;
				System.Diagnostics.FileVersionInfo v = UtilFileIO.GetApplicationVersion(out appName);
				// Falls back to ".NET 3.0" when no application version info is found.
				string clientInfo = (v != null) ? String.Format("{0} {1}[{2}] (Query)", appName, v.ProductName, v.ProductVersion) : ".NET 3.0";

				if (Tracer.traceToBuf)
				{
					Tracer.WriteLine("Standby: InitializeOperatorUser: ip={0} user={1}", this.ip, this.operatorUser);
				}

				// The completion arrives in llInitializeCompleted; the result carries the session
				// handle and key.
				this.pbxReq.InitializeAsync(this.operatorUser, clientInfo,
						true,false,true,true,true,
						null);
			}
		}
		
		internal void Clear()
		{
			if (Tracer.traceToBuf)
			{
				Tracer.WriteLine("Standby: Stopping..");
			}

			// The timer stops first so that no tick fires against clients that are being torn
			// down.
			this.EchoTimerStop();

			if (this.pbxReq != null)
			{
				this.pbxReq.Abort();
				
				// EndAsync needs the live handle, so the handle is zeroed only after this call.
				// Zeroing it then raises Disconnected.
				if (this.session_handle > 0)
				{
					this.pbxReq.EndAsync(session_handle);
				}							
			}

			if (this.pbxPoll != null)
			{
				this.pbxPoll.Abort();
			}

			if (this.pbxEcho != null)
			{
				this.pbxEcho.Abort();
			}

			this.session_handle = 0;

			this.pbxReq = null;
			this.pbxPoll = null;
			this.pbxEcho = null;

			// Clearing the static reference makes IsActive return false and lets CreateOrStop
			// build a new monitor.
			s_rootStandbyMonitor = null;

			this.account = null;
			this.ip = null;
			this.password = null;
		}

		private void HandlerUserInfo(com.pelvovo.www.UserInfo ui)
		{
			if (ui == null)
			{
				return;
			}

			// The comparison is case-sensitive. State 1 counts as registered and any other state
			// as unregistered, and only a change raises a notification.
			if (string.Compare(this.operatorUser, ui.cn) == 0)
			{
				bool isRegistered = ui.state == 1; 
				if (isRegistered != this.isOperatorRegistered)
				{
					if (Tracer.traceToBuf)
					{
						Tracer.WriteLine("Standby: '{0}',registered={1}", ui.cn, isRegistered);
					}

					this.isOperatorRegistered = isRegistered;

					if(Lower.s_lower!=null)
					{
						Lower.s_lower.Notify(this.isOperatorRegistered ? IPbxNotify.RootStandby_OperatorRegistered : IPbxNotify.RootStandby_OperatorUnregistered, null, null);
					}
				}
			}
		}		
	} // class RootProxyStandbyMonitor
} // namespace pelvovo.pbx
