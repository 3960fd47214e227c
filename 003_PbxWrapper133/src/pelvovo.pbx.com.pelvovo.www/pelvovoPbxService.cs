#pragma warning disable 1591

namespace pelvovo.pbx.com.pelvovo.www {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="pbxSoapBinding", Namespace="http://pelvovo.com/pbx")]
    public partial class pbx : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback InitializeOperationCompleted;
        private System.Threading.SendOrPostCallback UserInitializeOperationCompleted;
        private System.Threading.SendOrPostCallback PollOperationCompleted;
        private System.Threading.SendOrPostCallback EchoOperationCompleted;
        private System.Threading.SendOrPostCallback EndOperationCompleted;
        private System.Threading.SendOrPostCallback VersionOperationCompleted;
        private System.Threading.SendOrPostCallback LicenseOperationCompleted;
        private System.Threading.SendOrPostCallback FindUserOperationCompleted;
        private System.Threading.SendOrPostCallback LocationUrlOperationCompleted;
        private System.Threading.SendOrPostCallback CallsOperationCompleted;
        private System.Threading.SendOrPostCallback AdminOperationCompleted;
        private System.Threading.SendOrPostCallback UserCallOperationCompleted;
        private System.Threading.SendOrPostCallback UserConnectOperationCompleted;
        private System.Threading.SendOrPostCallback UserClearOperationCompleted;
        private System.Threading.SendOrPostCallback UserRedirectOperationCompleted;
        private System.Threading.SendOrPostCallback UserRerouteOperationCompleted;
        private System.Threading.SendOrPostCallback UserTransferOperationCompleted;
        private System.Threading.SendOrPostCallback UserLocalNumOperationCompleted;
        private System.Threading.SendOrPostCallback UserPickupOperationCompleted;
        private System.Threading.SendOrPostCallback UserMessageOperationCompleted;
        private System.Threading.SendOrPostCallback UserParkOperationCompleted;
        private System.Threading.SendOrPostCallback UserRetrieveOperationCompleted;
        private System.Threading.SendOrPostCallback UserHoldOperationCompleted;
        private System.Threading.SendOrPostCallback UserRcOperationCompleted;

        /// <remarks/>
        public pbx() {
        }

        /// <remarks/>
        public event InitializeCompletedEventHandler InitializeCompleted;

        /// <remarks/>
        public event UserInitializeCompletedEventHandler UserInitializeCompleted;

        /// <remarks/>
        public event PollCompletedEventHandler PollCompleted;

        /// <remarks/>
        public event EchoCompletedEventHandler EchoCompleted;

        /// <remarks/>
        public event EndCompletedEventHandler EndCompleted;

        /// <remarks/>
        public event VersionCompletedEventHandler VersionCompleted;

        /// <remarks/>
        public event LicenseCompletedEventHandler LicenseCompleted;

        /// <remarks/>
        public event FindUserCompletedEventHandler FindUserCompleted;

        /// <remarks/>
        public event LocationUrlCompletedEventHandler LocationUrlCompleted;

        /// <remarks/>
        public event CallsCompletedEventHandler CallsCompleted;

        /// <remarks/>
        public event AdminCompletedEventHandler AdminCompleted;

        /// <remarks/>
        public event UserCallCompletedEventHandler UserCallCompleted;

        /// <remarks/>
        public event UserConnectCompletedEventHandler UserConnectCompleted;

        /// <remarks/>
        public event UserClearCompletedEventHandler UserClearCompleted;

        /// <remarks/>
        public event UserRedirectCompletedEventHandler UserRedirectCompleted;

        /// <remarks/>
        public event UserRerouteCompletedEventHandler UserRerouteCompleted;

        /// <remarks/>
        public event UserTransferCompletedEventHandler UserTransferCompleted;

        /// <remarks/>
        public event UserLocalNumCompletedEventHandler UserLocalNumCompleted;

        /// <remarks/>
        public event UserPickupCompletedEventHandler UserPickupCompleted;

        /// <remarks/>
        public event UserMessageCompletedEventHandler UserMessageCompleted;

        /// <remarks/>
        public event UserParkCompletedEventHandler UserParkCompleted;

        /// <remarks/>
        public event UserRetrieveCompletedEventHandler UserRetrieveCompleted;

        /// <remarks/>
        public event UserHoldCompletedEventHandler UserHoldCompleted;

        /// <remarks/>
        public event UserRcCompletedEventHandler UserRcCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Initialize", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int Initialize(string user, string appl, bool v, bool v501, bool v700, bool v800, bool vx1000, out int key) {
            object[] results = this.Invoke("Initialize", new object[] {
                        user,
                        appl,
                        v,
                        v501,
                        v700,
                        v800,
                        vx1000});
            key = ((int)(results[1]));
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void InitializeAsync(string user, string appl, bool v, bool v501, bool v700, bool v800, bool vx1000, object userState) {
            if ((this.InitializeOperationCompleted == null)) {
                this.InitializeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInitializeOperationCompleted);
            }
            this.InvokeAsync("Initialize", new object[] {
                        user,
                        appl,
                        v,
                        v501,
                        v700,
                        v800,
                        vx1000}, this.InitializeOperationCompleted, userState);
        }

        private void OnInitializeOperationCompleted(object arg) {
            if ((this.InitializeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InitializeCompleted(this, new InitializeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserInitialize", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserInitialize(int session, string user, bool xfer, bool disc, string hw) {
            object[] results = this.Invoke("UserInitialize", new object[] {
                        session,
                        user,
                        xfer,
                        disc,
                        hw});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserInitializeAsync(int session, string user, bool xfer, bool disc, string hw, object userState) {
            if ((this.UserInitializeOperationCompleted == null)) {
                this.UserInitializeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserInitializeOperationCompleted);
            }
            this.InvokeAsync("UserInitialize", new object[] {
                        session,
                        user,
                        xfer,
                        disc,
                        hw}, this.UserInitializeOperationCompleted, userState);
        }

        private void OnUserInitializeOperationCompleted(object arg) {
            if ((this.UserInitializeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserInitializeCompleted(this, new UserInitializeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Poll", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public AnyInfo Poll(int session) {
            object[] results = this.Invoke("Poll", new object[] {
                        session});
            return ((AnyInfo)(results[0]));
        }

        /// <remarks/>
        public void PollAsync(int session) {
            this.PollAsync(session, null);
        }

        /// <remarks/>
        public void PollAsync(int session, object userState) {
            if ((this.PollOperationCompleted == null)) {
                this.PollOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPollOperationCompleted);
            }
            this.InvokeAsync("Poll", new object[] {
                        session}, this.PollOperationCompleted, userState);
        }

        private void OnPollOperationCompleted(object arg) {
            if ((this.PollCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PollCompleted(this, new PollCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Echo", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int Echo(int session, int key) {
            object[] results = this.Invoke("Echo", new object[] {
                        session,
                        key});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void EchoAsync(int session, int key, object userState) {
            if ((this.EchoOperationCompleted == null)) {
                this.EchoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEchoOperationCompleted);
            }
            this.InvokeAsync("Echo", new object[] {
                        session,
                        key}, this.EchoOperationCompleted, userState);
        }

        private void OnEchoOperationCompleted(object arg) {
            if ((this.EchoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EchoCompleted(this, new EchoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#End", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void End(int session) {
            this.Invoke("End", new object[] {
                        session});
        }

        /// <remarks/>
        public void EndAsync(int session) {
            this.EndAsync(session, null);
        }

        /// <remarks/>
        public void EndAsync(int session, object userState) {
            if ((this.EndOperationCompleted == null)) {
                this.EndOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEndOperationCompleted);
            }
            this.InvokeAsync("End", new object[] {
                        session}, this.EndOperationCompleted, userState);
        }

        private void OnEndOperationCompleted(object arg) {
            if ((this.EndCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EndCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Version", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int Version(out string GatekeeperID, out string FirmwareVersion, out string SerialNumber, out string Location) {
            object[] results = this.Invoke("Version", new object[] {});
            GatekeeperID = ((string)(results[1]));
            FirmwareVersion = ((string)(results[2]));
            SerialNumber = ((string)(results[3]));
            Location = ((string)(results[4]));
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void VersionAsync() {
            this.VersionAsync(null);
        }

        /// <remarks/>
        public void VersionAsync(object userState) {
            if ((this.VersionOperationCompleted == null)) {
                this.VersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnVersionOperationCompleted);
            }
            this.InvokeAsync("Version", new object[] {}, this.VersionOperationCompleted, userState);
        }

        private void OnVersionOperationCompleted(object arg) {
            if ((this.VersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.VersionCompleted(this, new VersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#License", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string License(int session, string name) {
            object[] results = this.Invoke("License", new object[] {
                        session,
                        name});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void LicenseAsync(int session, string name, object userState) {
            if ((this.LicenseOperationCompleted == null)) {
                this.LicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseOperationCompleted);
            }
            this.InvokeAsync("License", new object[] {
                        session,
                        name}, this.LicenseOperationCompleted, userState);
        }

        private void OnLicenseOperationCompleted(object arg) {
            if ((this.LicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LicenseCompleted(this, new LicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#FindUser", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public UserInfo[] FindUser(string v501, string v700, string v800, string vx1000, string cn, string h323, string e164, int count, int nonblocking, bool globalsearch) {
            object[] results = this.Invoke("FindUser", new object[] {
                        v501,
                        v700,
                        v800,
                        vx1000,
                        cn,
                        h323,
                        e164,
                        count,
                        nonblocking,
                        globalsearch});
            return ((UserInfo[])(results[0]));
        }

        /// <remarks/>
        public void FindUserAsync(string v501, string v700, string v800, string vx1000, string cn, string h323, string e164, int count, int nonblocking, bool globalsearch, object userState) {
            if ((this.FindUserOperationCompleted == null)) {
                this.FindUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnFindUserOperationCompleted);
            }
            this.InvokeAsync("FindUser", new object[] {
                        v501,
                        v700,
                        v800,
                        vx1000,
                        cn,
                        h323,
                        e164,
                        count,
                        nonblocking,
                        globalsearch}, this.FindUserOperationCompleted, userState);
        }

        private void OnFindUserOperationCompleted(object arg) {
            if ((this.FindUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FindUserCompleted(this, new FindUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#LocationUrl", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string LocationUrl(string v501, string v700, string v800, string vx1000, string loc, bool nonblocking) {
            object[] results = this.Invoke("LocationUrl", new object[] {
                        v501,
                        v700,
                        v800,
                        vx1000,
                        loc,
                        nonblocking});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void LocationUrlAsync(string v501, string v700, string v800, string vx1000, string loc, bool nonblocking, object userState) {
            if ((this.LocationUrlOperationCompleted == null)) {
                this.LocationUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLocationUrlOperationCompleted);
            }
            this.InvokeAsync("LocationUrl", new object[] {
                        v501,
                        v700,
                        v800,
                        vx1000,
                        loc,
                        nonblocking}, this.LocationUrlOperationCompleted, userState);
        }

        private void OnLocationUrlOperationCompleted(object arg) {
            if ((this.LocationUrlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LocationUrlCompleted(this, new LocationUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Calls", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public CallInfo[] Calls(int session, string user) {
            object[] results = this.Invoke("Calls", new object[] {
                        session,
                        user});
            return ((CallInfo[])(results[0]));
        }

        /// <remarks/>
        public void CallsAsync(int session, string user, object userState) {
            if ((this.CallsOperationCompleted == null)) {
                this.CallsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCallsOperationCompleted);
            }
            this.InvokeAsync("Calls", new object[] {
                        session,
                        user}, this.CallsOperationCompleted, userState);
        }

        private void OnCallsOperationCompleted(object arg) {
            if ((this.CallsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CallsCompleted(this, new CallsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#Admin", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Admin(string xml) {
            object[] results = this.Invoke("Admin", new object[] {
                        xml});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void AdminAsync(string xml, object userState) {
            if ((this.AdminOperationCompleted == null)) {
                this.AdminOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAdminOperationCompleted);
            }
            this.InvokeAsync("Admin", new object[] {
                        xml}, this.AdminOperationCompleted, userState);
        }

        private void OnAdminOperationCompleted(object arg) {
            if ((this.AdminCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AdminCompleted(this, new AdminCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserCall", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserCall(int user, string cn, string e164, string h323, int adv, Info[] info, int rc, string srce164) {
            object[] results = this.Invoke("UserCall", new object[] {
                        user,
                        cn,
                        e164,
                        h323,
                        adv,
                        info,
                        rc,
                        srce164});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserCallAsync(int user, string cn, string e164, string h323, int adv, Info[] info, int rc, string srce164, object userState) {
            if ((this.UserCallOperationCompleted == null)) {
                this.UserCallOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserCallOperationCompleted);
            }
            this.InvokeAsync("UserCall", new object[] {
                        user,
                        cn,
                        e164,
                        h323,
                        adv,
                        info,
                        rc,
                        srce164}, this.UserCallOperationCompleted, userState);
        }

        private void OnUserCallOperationCompleted(object arg) {
            if ((this.UserCallCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserCallCompleted(this, new UserCallCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserConnect", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserConnect(int call) {
            this.Invoke("UserConnect", new object[] {
                        call});
        }

        /// <remarks/>
        public void UserConnectAsync(int call, object userState) {
            if ((this.UserConnectOperationCompleted == null)) {
                this.UserConnectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserConnectOperationCompleted);
            }
            this.InvokeAsync("UserConnect", new object[] {
                        call}, this.UserConnectOperationCompleted, userState);
        }

        private void OnUserConnectOperationCompleted(object arg) {
            if ((this.UserConnectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserConnectCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserClear", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserClear(int call, int cause, Info[] info) {
            this.Invoke("UserClear", new object[] {
                        call,
                        cause,
                        info});
        }

        /// <remarks/>
        public void UserClearAsync(int call, int cause, Info[] info, object userState) {
            if ((this.UserClearOperationCompleted == null)) {
                this.UserClearOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserClearOperationCompleted);
            }
            this.InvokeAsync("UserClear", new object[] {
                        call,
                        cause,
                        info}, this.UserClearOperationCompleted, userState);
        }

        private void OnUserClearOperationCompleted(object arg) {
            if ((this.UserClearCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserClearCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserRedirect", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserRedirect(int call, string cn, string e164, string h323, Info[] info, int rc) {
            object[] results = this.Invoke("UserRedirect", new object[] {
                        call,
                        cn,
                        e164,
                        h323,
                        info,
                        rc});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserRedirectAsync(int call, string cn, string e164, string h323, Info[] info, int rc, object userState) {
            if ((this.UserRedirectOperationCompleted == null)) {
                this.UserRedirectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserRedirectOperationCompleted);
            }
            this.InvokeAsync("UserRedirect", new object[] {
                        call,
                        cn,
                        e164,
                        h323,
                        info,
                        rc}, this.UserRedirectOperationCompleted, userState);
        }

        private void OnUserRedirectOperationCompleted(object arg) {
            if ((this.UserRedirectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserRedirectCompleted(this, new UserRedirectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserReroute", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserReroute(int call, string cn, string e164, string h323, Info[] info) {
            object[] results = this.Invoke("UserReroute", new object[] {
                        call,
                        cn,
                        e164,
                        h323,
                        info});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserRerouteAsync(int call, string cn, string e164, string h323, Info[] info, object userState) {
            if ((this.UserRerouteOperationCompleted == null)) {
                this.UserRerouteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserRerouteOperationCompleted);
            }
            this.InvokeAsync("UserReroute", new object[] {
                        call,
                        cn,
                        e164,
                        h323,
                        info}, this.UserRerouteOperationCompleted, userState);
        }

        private void OnUserRerouteOperationCompleted(object arg) {
            if ((this.UserRerouteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserRerouteCompleted(this, new UserRerouteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserTransfer", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserTransfer(int a, int b) {
            this.Invoke("UserTransfer", new object[] {
                        a,
                        b});
        }

        /// <remarks/>
        public void UserTransferAsync(int a, int b, object userState) {
            if ((this.UserTransferOperationCompleted == null)) {
                this.UserTransferOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserTransferOperationCompleted);
            }
            this.InvokeAsync("UserTransfer", new object[] {
                        a,
                        b}, this.UserTransferOperationCompleted, userState);
        }

        private void OnUserTransferOperationCompleted(object arg) {
            if ((this.UserTransferCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserTransferCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserLocalNum", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UserLocalNum(int user, string num) {
            object[] results = this.Invoke("UserLocalNum", new object[] {
                        user,
                        num});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void UserLocalNumAsync(int user, string num, object userState) {
            if ((this.UserLocalNumOperationCompleted == null)) {
                this.UserLocalNumOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserLocalNumOperationCompleted);
            }
            this.InvokeAsync("UserLocalNum", new object[] {
                        user,
                        num}, this.UserLocalNumOperationCompleted, userState);
        }

        private void OnUserLocalNumOperationCompleted(object arg) {
            if ((this.UserLocalNumCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserLocalNumCompleted(this, new UserLocalNumCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserPickup", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserPickup(int user, string cn, int call, string group, int rc, Info[] info) {
            object[] results = this.Invoke("UserPickup", new object[] {
                        user,
                        cn,
                        call,
                        group,
                        rc,
                        info});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserPickupAsync(int user, string cn, int call, string group, int rc, Info[] info, object userState) {
            if ((this.UserPickupOperationCompleted == null)) {
                this.UserPickupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserPickupOperationCompleted);
            }
            this.InvokeAsync("UserPickup", new object[] {
                        user,
                        cn,
                        call,
                        group,
                        rc,
                        info}, this.UserPickupOperationCompleted, userState);
        }

        private void OnUserPickupOperationCompleted(object arg) {
            if ((this.UserPickupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserPickupCompleted(this, new UserPickupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserMessage", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserMessage(int user, string e164, string h323, string msg, string src_e164, string src_dn) {
            object[] results = this.Invoke("UserMessage", new object[] {
                        user,
                        e164,
                        h323,
                        msg,
                        src_e164,
                        src_dn});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserMessageAsync(int user, string e164, string h323, string msg, string src_e164, string src_dn, object userState) {
            if ((this.UserMessageOperationCompleted == null)) {
                this.UserMessageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserMessageOperationCompleted);
            }
            this.InvokeAsync("UserMessage", new object[] {
                        user,
                        e164,
                        h323,
                        msg,
                        src_e164,
                        src_dn}, this.UserMessageOperationCompleted, userState);
        }

        private void OnUserMessageOperationCompleted(object arg) {
            if ((this.UserMessageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserMessageCompleted(this, new UserMessageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserPark", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int UserPark(int call, string cn, int position) {
            object[] results = this.Invoke("UserPark", new object[] {
                        call,
                        cn,
                        position});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void UserParkAsync(int call, string cn, int position, object userState) {
            if ((this.UserParkOperationCompleted == null)) {
                this.UserParkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserParkOperationCompleted);
            }
            this.InvokeAsync("UserPark", new object[] {
                        call,
                        cn,
                        position}, this.UserParkOperationCompleted, userState);
        }

        private void OnUserParkOperationCompleted(object arg) {
            if ((this.UserParkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserParkCompleted(this, new UserParkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserRetrieve", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserRetrieve(int call) {
            this.Invoke("UserRetrieve", new object[] {
                        call});
        }

        /// <remarks/>
        public void UserRetrieveAsync(int call, object userState) {
            if ((this.UserRetrieveOperationCompleted == null)) {
                this.UserRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserRetrieveOperationCompleted);
            }
            this.InvokeAsync("UserRetrieve", new object[] {
                        call}, this.UserRetrieveOperationCompleted, userState);
        }

        private void OnUserRetrieveOperationCompleted(object arg) {
            if ((this.UserRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserRetrieveCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserHold", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserHold(int call, bool remote) {
            this.Invoke("UserHold", new object[] {
                        call,
                        remote});
        }

        /// <remarks/>
        public void UserHoldAsync(int call, bool remote, object userState) {
            if ((this.UserHoldOperationCompleted == null)) {
                this.UserHoldOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserHoldOperationCompleted);
            }
            this.InvokeAsync("UserHold", new object[] {
                        call,
                        remote}, this.UserHoldOperationCompleted, userState);
        }

        private void OnUserHoldOperationCompleted(object arg) {
            if ((this.UserHoldCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserHoldCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://pelvovo.com/pbx#UserRc", RequestNamespace="http://pelvovo.com/pbx", ResponseNamespace="http://pelvovo.com/pbx")]
        public void UserRc(int call, int rc) {
            this.Invoke("UserRc", new object[] {
                        call,
                        rc});
        }

        /// <remarks/>
        public void UserRcAsync(int call, int rc, object userState) {
            if ((this.UserRcOperationCompleted == null)) {
                this.UserRcOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserRcOperationCompleted);
            }
            this.InvokeAsync("UserRc", new object[] {
                        call,
                        rc}, this.UserRcOperationCompleted, userState);
        }

        private void OnUserRcOperationCompleted(object arg) {
            if ((this.UserRcCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserRcCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class AnyInfo {
        
        /// <remarks/>
        public UserInfo[] user;
        
        /// <remarks/>
        public CallInfo[] call;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class UserInfo {
        
        /// <remarks/>
        public string cn;
        
        /// <remarks/>
        public string guid;
        
        /// <remarks/>
        public string dn;
        
        /// <remarks/>
        public string type;
        
        /// <remarks/>
        public string e164;
        
        /// <remarks/>
        public string h323;
        
        /// <remarks/>
        public string loc;
        
        /// <remarks/>
        public string node;
        
        /// <remarks/>
        public string nodenum;
        
        /// <remarks/>
        public string domain;
        
        /// <remarks/>
        public int state;
        
        /// <remarks/>
        public int alert;
        
        /// <remarks/>
        public int channel;
        
        /// <remarks/>
        public bool active;
        
        /// <remarks/>
        public bool cfg;
        
        /// <remarks/>
        public bool h323email;
        
        /// <remarks/>
        public string[] email;
        
        /// <remarks/>
        public Group[] groups;
        
        /// <remarks/>
        public Info[] info;
        
        /// <remarks/>
        public Presence presence;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class Presence {
        
        /// <remarks/>
        public PresenceStatus status;
        
        /// <remarks/>
        public PresenceActivity activity;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool activitySpecified;
        
        /// <remarks/>
        public string note;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class CallInfo {
        
        /// <remarks/>
        public int user;
        
        /// <remarks/>
        public int call;
        
        /// <remarks/>
        public int state;
        
        /// <remarks/>
        public bool active;
        
        /// <remarks/>
        public No[] No;
        
        /// <remarks/>
        public Info[] info;
        
        /// <remarks/>
        public string msg;
        
        /// <remarks/>
        public string reg;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class No {
        
        /// <remarks/>
        public string type;
        
        /// <remarks/>
        public string e164;
        
        /// <remarks/>
        public string h323;
        
        /// <remarks/>
        public string cn;
        
        /// <remarks/>
        public string dn;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class Info {
        
        /// <remarks/>
        public string type;
        
        /// <remarks/>
        public int vali;
        
        /// <remarks/>
        public string vals;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public partial class Group {
        
        /// <remarks/>
        public string group;
        
        /// <remarks/>
        public bool active;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public enum PresenceStatus {
        
        /// <remarks/>
        open,
        
        /// <remarks/>
        closed,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public enum PresenceActivity {
        
        /// <remarks/>
        appointment,
        
        /// <remarks/>
        away,
        
        /// <remarks/>
        breakfast,
        
        /// <remarks/>
        busy,
        
        /// <remarks/>
        dinner,
        
        /// <remarks/>
        holiday,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("in-transit")]
        intransit,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("looking-for-work")]
        lookingforwork,
        
        /// <remarks/>
        lunch,
        
        /// <remarks/>
        meal,
        
        /// <remarks/>
        meeting,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("on-the-phone")]
        onthephone,
        
        /// <remarks/>
        other,
        
        /// <remarks/>
        performance,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("permanent-absence")]
        permanentabsence,
        
        /// <remarks/>
        playing,
        
        /// <remarks/>
        presentation,
        
        /// <remarks/>
        shopping,
        
        /// <remarks/>
        sleeping,
        
        /// <remarks/>
        spectator,
        
        /// <remarks/>
        steering,
        
        /// <remarks/>
        travel,
        
        /// <remarks/>
        tv,
        
        /// <remarks/>
        unknown,
        
        /// <remarks/>
        vacation,
        
        /// <remarks/>
        working,
        
        /// <remarks/>
        worship,
        
        /// <remarks/>
        dnd,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void AdminCompletedEventHandler(object sender, AdminCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void CallsCompletedEventHandler(object sender, CallsCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void DevicesCompletedEventHandler(object sender, DevicesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void EchoCompletedEventHandler(object sender, EchoCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void FindUserCompletedEventHandler(object sender, FindUserCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void InitializeCompletedEventHandler(object sender, InitializeCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void LicenseCompletedEventHandler(object sender, LicenseCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void PollCompletedEventHandler(object sender, PollCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserCallCompletedEventHandler(object sender, UserCallCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void EndCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserClearCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserConnectCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void LocationUrlCompletedEventHandler(object sender, LocationUrlCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void SetPresenceCompletedEventHandler(object sender, SetPresenceCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserInitializeCompletedEventHandler(object sender, UserInitializeCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void VersionCompletedEventHandler(object sender, VersionCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserRedirectCompletedEventHandler(object sender, UserRedirectCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserRerouteCompletedEventHandler(object sender, UserRerouteCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserTransferCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserLocalNumCompletedEventHandler(object sender, UserLocalNumCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserPickupCompletedEventHandler(object sender, UserPickupCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserMessageCompletedEventHandler(object sender, UserMessageCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserParkCompletedEventHandler(object sender, UserParkCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserRetrieveCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserHoldCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserRcCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class InitializeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal InitializeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public int key {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserInitializeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserInitializeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PollCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal PollCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AnyInfo Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AnyInfo)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EchoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal EchoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal VersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string GatekeeperID {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public string FirmwareVersion {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
        
        /// <remarks/>
        public string SerialNumber {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[3]));
            }
        }
        
        /// <remarks/>
        public string Location {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[4]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class LicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal LicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class FindUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal FindUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public UserInfo[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((UserInfo[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class LocationUrlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal LocationUrlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CallsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CallsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public CallInfo[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CallInfo[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AdminCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AdminCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserCallCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserCallCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserRedirectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserRedirectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserRerouteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserRerouteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserLocalNumCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserLocalNumCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserPickupCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserPickupCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserMessageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserParkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserParkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DevicesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DevicesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SetPresenceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SetPresenceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
}

#pragma warning restore 1591
