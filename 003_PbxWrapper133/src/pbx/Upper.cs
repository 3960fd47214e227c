/*
 * Upper sits between a GUI (IPbxGui) and a Lower PBX session object. GUI requests are checked,
 * traced and forwarded to Lower as asynchronous calls, and Lower's completion events, subscribed
 * in PbxSetupAsync, come back as GUI callbacks. A session exists from PbxSetupAsync, which first
 * tears down any old one, reads the connection settings from the Configuration object and starts
 * initialization, until PbxShutdown clears Lower, the user and conference lists and the LDAP
 * client; while lower is null, most request methods fail inside their own try block. Several
 * DispatcherTimers run in the background: a 10 s echo watchdog, a 30 min demo timer, a 6 min
 * license retry and a night-switch poller whose period grows from 1 s to 10 s. The class also
 * reads and writes waiting-queue, message-template and LDAP settings as XML fragments in the
 * configuration, and starts LDAP reverse lookups whose answers come back through the ILdapGui
 * callbacks.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using pelvovo.ldap;
using pelvovo.pbx.com.pelvovo.www;
using pelvovo.util;

namespace pelvovo.pbx
{
    /// <summary>
    /// Implements both the wrapper interface the GUI calls and the LDAP GUI callback interface, so
    /// the LDAP client created in PbxSetupAsync with this object reports its search results back
    /// into the same instance.
    /// </summary>
    class Upper : IPbxWrapper, ILdapGui
    {
        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed instance;
        /// static code can reach the live object through it.
        /// </summary>
        internal static Upper s_upper = null;        // wegen Xml-Serialisation, bis ConfigObjekt moeglich wird

        /// <summary>
        /// Null whenever no session is open: PbxSetupAsync creates a fresh Lower and subscribes to
        /// all its events, PbxShutdown clears it and sets it back to null, and throw_if_unavailable
        /// tests exactly this field.
        /// </summary>
        internal Lower lower = null;
        /// <summary>
        /// Receives every result and notification; many handlers call it without a null check, so
        /// it has to be set for the whole lifetime of the object.
        /// </summary>
        internal IPbxGui gui = null;
        /// <summary>
        /// Handle of the first user initialized with isOperator set. Request methods given a user
        /// handle of 0 (or of 0 or less for pickup and messages) use it instead. Reset to 0 on
        /// shutdown, and LicenseRetry does nothing while it is 0.
        /// </summary>
        private int firstUserHandle = 0;
        private ILdap ldap = null;
        /// <summary>
        /// Last mute state reported to the GUI; SetMuteStatus notifies only when this value flips.
        /// </summary>
        private bool muteStatus = false;
        /// <summary>
        /// Built on first use by GetuserType and shared by all instances.
        /// </summary>
        private static Hashtable userTypes = null;

        /// <summary>
        /// Set when the demo timer fires or a license answer fails, and cleared only by
        /// LicensePositive; while it is set, PbxSetupAsync counts setups in demoCnt and refuses
        /// them after 30.
        /// </summary>
        private bool demoMode = false;
        private int demoCnt = 0;
        DispatcherTimer demoTimer = null;
        DispatcherTimer licenseTimer = null;
        DispatcherTimer echoTimer = null;
        /// <summary>
        /// True from the moment an echo request is sent until a positive echo answer rearms the
        /// watchdog; if the next tick still finds it set, the session is reported lost.
        /// </summary>
        bool echoWatchTimeout = false;
        DispatcherTimer nightSwitchTimer = null;
        /// <summary>
        /// Index into nightSwitchSpans for the current poll period; the array holds 1 s up to 10 s
        /// and is filled when the timer is first created.
        /// </summary>
        private int curNightSwitchSpan = 0;
        TimeSpan[] nightSwitchSpans = new TimeSpan[10];

        /// <summary>
        /// Users of the current session by handle; CallHandler routes each call update to the user
        /// that owns it, and the list is cleared on shutdown.
        /// </summary>
        UserList list_users = new UserList();
        internal ConferenceList list_confs = new ConferenceList();
        /// <summary>
        /// Kept across PbxShutdown, unlike the user and conference lists; PbxCallAsync adds every
        /// dialled destination.
        /// </summary>
        RedialList redial = new RedialList();
        Configuration swConfig = new Configuration();
        /// <summary>
        /// Handed out by reference through groups_get; nothing in this class fills it.
        /// </summary>
        internal Hashtable groups = new Hashtable(100);
        /// <summary>
        /// Waiting-queue names polled by the night-switch timer; key and value are both the name,
        /// so adding a name that is already present is skipped.
        /// </summary>
        internal Hashtable nightSwitches = new Hashtable(10);

        public Upper(IPbxGui gui)
        {
            s_upper = this;
            this.gui = gui;
            // The user list reports to the same GUI as this object.
            list_users.form = gui;
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
        }

        static bool ValidateServerCertificate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            return true;
        }

        /// <summary>
        /// Looks a call up in the call list of the given user. A call handle of 0 or less, or an
        /// unknown user, gives null instead of an exception.
        /// </summary>
        internal ICall get_call(int user_handle, int call_handle)
        {
            User user = null;
            if (call_handle <= 0) return null;
            if (user_handle == 0) user = (User)get_user_by_handle(user_handle);
            else user = list_users.get_user_by_handle(user_handle);
            if (user == null) return null;
            return user.list_calls.search_call(call_handle);
        }

        // ***************************************** Upper Helper

        internal static IUserType GetuserType(string stringUserType)
        {
            // The table is built lazily on the first call; keys are compared case-sensitively, so
            // 'GW' does not find Gw.
            if (null == userTypes)
            {
                userTypes = new Hashtable(25);
                userTypes.Add("waiting", IUserType.Waiting);
                userTypes.Add("gw", IUserType.Gw);
                userTypes.Add("ep", IUserType.Ep);
                userTypes.Add("vm", IUserType.Vm);
                userTypes.Add("loc", IUserType.Loc);
                userTypes.Add("map", IUserType.Map);
                userTypes.Add("trunk", IUserType.Trunk);
                userTypes.Add("dect", IUserType.Dect);
                userTypes.Add("dirsearch", IUserType.DirSearch);
                userTypes.Add("bc_conf", IUserType.BC_Conf);
                userTypes.Add("bool", IUserType.Bool);
                userTypes.Add("config", IUserType.Config);
                userTypes.Add("mobility", IUserType.Mobility);
                userTypes.Add("broadcast", IUserType.Broadcast);
                userTypes.Add("dtmf-ctrl", IUserType.DTMFControl);
                userTypes.Add("executive", IUserType.Executive);
            }

            // Any name not in the table, e.g. 'pri' or 'GW', falls through to Other; a null name
            // throws from the Hashtable indexer.
            object userType = userTypes[stringUserType];
            if (null != userType)
            {
                return (IUserType)userType;
            }
            return IUserType.Other;
        }

        /// <summary>
        /// Each public request method calls this inside its try block, so with no session the
        /// exception only reaches the GUI through ExceptionOccurred and never the caller.
        /// </summary>
        private void throw_if_unavailable()
        {
            if (null == lower) throw new System.Exception("pbx layer unavailable!");
        }

        /// <summary>
        /// Creates the 30-minute timer once and reuses it afterwards. PbxLicenseAsync starts it
        /// only when it is not already running, so repeated license requests do not push the
        /// deadline back.
        /// </summary>
        private void DemoTimerStart()
        {
            if (null == demoTimer)
            {
                demoTimer = new DispatcherTimer();
                demoTimer.Tick += new EventHandler(DemoTimer_Tick);
                demoTimer.Interval = new TimeSpan(0, 30, 0);
            }
            demoTimer.Start();
        }
        private void DemoTimerStop()
        {
            if (null != demoTimer)
            {
                demoTimer.Stop();
            }
        }
        /// <summary>
        /// Runs on the dispatcher thread. When 30 minutes pass without LicensePositive stopping the
        /// timer, demo mode is switched on and, while a session exists, the GUI is told the demo
        /// has expired.
        /// </summary>
        private void DemoTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                demoMode = true;
                if ((null != lower) && (null != gui))
                {
                    gui.GuiNotify(IPbxNotify.DemoExpired, "Demo ended!");
                }
            }
            catch
            {
                gui.GuiNotify(IPbxNotify.SessionLost, "Demo Failure!");
            }
        }
        /// <summary>
        /// True only while the timer exists and is running.
        /// </summary>
        private bool DemoTimer_IsRunning()
        {
            return (null != demoTimer && demoTimer.IsEnabled);
        }

        /// <summary>
        /// Six-minute retry timer, created once and reused; LicenseError starts it after the first
        /// failed license answer since the last shutdown.
        /// </summary>
        private void LicenseTimerStart()
        {
            if (null == licenseTimer)
            {
                licenseTimer = new DispatcherTimer();
                licenseTimer.Tick += new EventHandler(LicenseTimer_Tick);
                licenseTimer.Interval = new TimeSpan(0, 6, 0);
            }
            if (Tracer.traceToBuf) Tracer.WriteLine("lic: retry in {0}s", licenseTimer.Interval.TotalSeconds);
            licenseTimer.Start();
        }
        private void LicenseTimerStop()
        {
            if (Tracer.traceToBuf) Tracer.WriteLine("lic: retry stop");
            if (null != licenseTimer)
            {
                licenseTimer.Stop();
            }
        }
        /// <summary>
        /// The timer is stopped before retrying, so each start yields at most one retry;
        /// LicenseRetry itself checks for an operator user. Exceptions are swallowed because
        /// nothing above a timer tick would catch them.
        /// </summary>
        private void LicenseTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("lic: tick");
                LicenseTimerStop();
                if ((null != lower) && (null != gui))
                {
                    LicenseRetry();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing without a session and GUI. Clearing echoWatchTimeout here is what rearms
        /// the watchdog: InitializeCompleted calls this after a successful setup and EchoCompleted
        /// after each positive echo answer.
        /// </summary>
        private void EchoTimerStart()
        {
            if ((null == lower) || (null == gui)) return;
            if (null == echoTimer)
            {
                echoTimer = new DispatcherTimer();
                echoTimer.Tick += new EventHandler(EchoTimer_Tick);
                echoTimer.Interval = new TimeSpan(0, 0, 10);    // 10 s
            }
            echoWatchTimeout = false;
            echoTimer.Start();
        }
        private void EchoTimerStop()
        {
            if (null != echoTimer)
            {
                echoTimer.Stop();
                echoWatchTimeout = false;
            }
        }
        /// <summary>
        /// Watchdog step every 10 s. Tick 1 sends an echo and sets the flag; if EchoCompleted sees
        /// a positive result before tick 2, it calls EchoTimerStart, which clears the flag, and
        /// tick 2 sends the next echo. If no positive answer arrives in time, tick 2 finds the flag
        /// still set and reports SessionLost.
        /// </summary>
        private void EchoTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if ((null == lower) || (null == gui))
                {
                    return;
                }

                if (echoWatchTimeout)
                {
                    gui.GuiNotify(IPbxNotify.SessionLost, "Echo Timeout!");
                }
                else
                {
                    echoWatchTimeout = true;
                    lower.EchoAsync(new UpperContext(null));
                    echoTimer.Start();      // restart timer!
                }
            }
            catch
            {
                // An exception while sending the echo is also reported as a lost session.
                gui.GuiNotify(IPbxNotify.SessionLost, "Echo Failure!");
            }
        }

        /// <summary>
        /// Spans are filled only when the timer is first created: index i gives i+1 seconds, so 1 s
        /// up to 10 s. Start is skipped when the timer already runs, so adding another queue name
        /// does not disturb the current pace.
        /// </summary>
        private void NightSwitchTimerStart()
        {
            if (null == nightSwitchTimer)
            {
                for (int i = 0; i < nightSwitchSpans.Length; ++i) nightSwitchSpans[i] = new TimeSpan(0, 0, i + 1);
                curNightSwitchSpan = 0;
                nightSwitchTimer = new DispatcherTimer();
                nightSwitchTimer.Tick += new EventHandler(NightSwitchTimer_Tick);
                nightSwitchTimer.Interval = nightSwitchSpans[curNightSwitchSpan];
            }
            if (!nightSwitchTimer.IsEnabled) nightSwitchTimer.Start();
        }
        private void NightSwitchTimerStop()
        {
            if (null != nightSwitchTimer)
            {
                nightSwitchTimer.Stop();
            }
        }

        /// <summary>
        /// On each tick, polls the bool state of every registered waiting queue, then lengthens the
        /// period by one step.
        /// </summary>
        private void NightSwitchTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if ((null == lower) || (null == gui))
                {
                    return;
                }
                IDictionaryEnumerator myEnumerator = nightSwitches.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    String wqName = (String)myEnumerator.Value;
                    // stateOnly is true, so only the bool object state is queried;
                    // WqQueryNightSwitchAsync adds the name again, which is a no-op for names
                    // already in the table.
                    WqQueryNightSwitchAsync(wqName, true, null);
                }
                // Back-off: the period goes 1 s, 2 s, 3 s and so on until index 9 (10 s), after
                // which the condition fails and it stays at 10 s. The modulo never wraps, because
                // the index is below 9 before the increment.
                if (curNightSwitchSpan < nightSwitchSpans.Length - 1)
                {
                    curNightSwitchSpan = (1 + curNightSwitchSpan) % nightSwitchSpans.Length;
                    nightSwitchTimer.Interval = nightSwitchSpans[curNightSwitchSpan];
                    if (Tracer.traceToBuf) Tracer.WriteLine("NIGHTSWITCH-SPAN={0}", nightSwitchTimer.Interval.Duration().ToString());
                }
                NightSwitchTimerStart();       // restart timer!
            }
            catch 
            {
                // Any failure stops polling until NightswitchTimerShortestSpan or a newly added
                // queue name starts the timer again.
                NightSwitchTimerStop();     // stop timer in failure case
            }
        }

        /// <summary>
        /// Called right after a night switch is set, so the changed state is polled again after 1 s
        /// and then with the growing back-off. It needs the timer to exist; WqSetNightSwitchAsync
        /// calls AddToNightSwitchTimerList first, which creates the timer for any new name.
        /// </summary>
        private void NightswitchTimerShortestSpan()
        {
            NightSwitchTimerStop();
            curNightSwitchSpan = 0;
            nightSwitchTimer.Interval = nightSwitchSpans[curNightSwitchSpan];
            NightSwitchTimerStart();
        }

        /// <summary>
        /// Names are stored once; only a new name starts or creates the timer.
        /// </summary>
        private void AddToNightSwitchTimerList(String wqName)
        {
            if (null == nightSwitches[wqName])
            {
                nightSwitches.Add(wqName, wqName);
                NightSwitchTimerStart();
            }
        }


        /// <summary>
        /// Errors are written to the event log when a session exists and are always reported to the
        /// GUI; nothing is rethrown.
        /// </summary>
        public void ConfigReadFromFile()
        {
            try
            {
                swConfig.ReadFromXmlDoc();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("Read Config: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("ConfigReadFromFile", ex);
            }
        }

        /// <summary>
        /// Same lookup the Lower layer reaches through its upperConfigSearchXmlList event.
        /// </summary>
        public bool ConfigSearchXmlList(string list, string node, string attr, string value)
        {
            return UpperConfigSearchXmlList(list, node, attr, value);
        }

        public void ConfigWriteToFile()
        {
            try
            {
                swConfig.WriteToXmlDoc();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("Write Config: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("ConfigWriteToFile", ex);
            }
        }

        // ***************************************** Soap Config

        public void ConfigSetValue(string name, object val)
        {
            // Failures are logged and reported but not rethrown, so callers such as
            // ConfigSetLdapConfig carry on as if the value had been stored.
            try
            {
                swConfig.SetValue(name, val);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("ConfigSetValue: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("ConfigSetValue", ex);
            }
        }

        // For GUI Ldap-Config
        public void ConfigGetLdapConfig(
            ref string server,
            ref bool ldapTLS,
            ref string user,
            ref string password,
            ref string baseDN,
            ref string numberAttrs,
            ref string nameAttrs,
            ref string displayAttrs,
            ref string detailAttrs,
            ref string dlCC,
            ref string dlAC,
            ref string dlCol,
            ref string dlNTP,
            ref string dlITP,
            ref string filter,
            ref string dlSubscribers)
        {
            // Copies the LDAP settings into the caller's variables. With no LDAP section yet,
            // defaults are filled in, and server, ldapTLS, user, password, filter and
            // dlSubscribers keep whatever the caller passed in.
            if (null == swConfig) return;

            if (null == swConfig.ldapConfig)
            {
                baseDN = "dc=meta";
                numberAttrs = "telephoneNumber,mobile,homePhone";
                nameAttrs = "company,sn,givenName,c";
                displayAttrs = "sn,company";
                detailAttrs = "title,c,l,st,streetAddress,postalCode,mail,url,info";
                dlCC = "49";
                dlAC = "7031";
                dlCol = "0";
                dlNTP = "0";
                dlITP = "00";
            }
            else
            {
                server = swConfig.ldapConfig.server;
                // The port is appended only when it is above zero: server 'dir' with port 389
                // gives 'dir:389', while port 0 leaves 'dir'.
                if (null != server && 0ul < swConfig.ldapConfig.port)
                {
                    server += ":" + swConfig.ldapConfig.port.ToString();
                }

                baseDN = swConfig.ldapConfig.baseDN;
                ldapTLS = swConfig.ldapConfig.ldapTLS;
                user = swConfig.ldapConfig.user;
                password = swConfig.ldapConfig.password;
                filter = swConfig.ldapConfig.cfgFilter;

                // The lists are appended to the incoming ref values, so callers pass null to get
                // only the configured entries; an incoming 'x' would give 'x,telephoneNumber,...'.
                if (null != swConfig.ldapConfig.numberAttrs)
                {
                    foreach (string attr in swConfig.ldapConfig.numberAttrs)
                    {
                        string label = swConfig.ldapConfig.FriendlyNameForNumberAttr(attr);
                        // An attribute with a friendly label is written as 'attr:label', e.g.
                        // 'mobile:Cell'; without a label only the attribute name is written.
                        string formated = (null != label) ? attr + ":" + label : attr;
                        if (null == numberAttrs)
                        {
                            numberAttrs = formated;
                        }
                        else
                        {
                            numberAttrs += "," + formated;
                        }
                    }
                }
                if (null != swConfig.ldapConfig.nameAttrs)
                {
                    foreach (string attr in swConfig.ldapConfig.nameAttrs)
                    {
                        string formated = attr;
                        // Substring-search attributes get a leading '*', so 'sn' configured for
                        // substring matching is shown as '*sn'.
                        bool isSubst = swConfig.ldapConfig.IsSubstringAttribute(formated);
                        if (isSubst)
                        {
                            formated = "*" + formated;
                        }
                        if (null == nameAttrs)
                        {
                            nameAttrs = formated;
                        }
                        else
                        {
                            nameAttrs += "," + formated;
                        }
                    }
                }
                if (null != swConfig.ldapConfig.displayAttrs)
                {
                    foreach (string attr in swConfig.ldapConfig.displayAttrs)
                    {
                        if (null == displayAttrs)
                        {
                            displayAttrs = attr;
                        }
                        else
                        {
                            displayAttrs += "," + attr;
                        }
                    }
                }
                if (null != swConfig.ldapConfig.detailAttrs)
                {
                    foreach (string attr in swConfig.ldapConfig.detailAttrs)
                    {
                        if (null == detailAttrs)
                        {
                            detailAttrs = attr;
                        }
                        else
                        {
                            detailAttrs += "," + attr;
                        }
                    }
                }
                dlCC = swConfig.ldapConfig.dlCC;
                dlAC = swConfig.ldapConfig.dlAC;
                dlCol = swConfig.ldapConfig.dlCol;
                dlNTP = swConfig.ldapConfig.dlNTP;
                dlITP = swConfig.ldapConfig.dlITP;
                dlSubscribers = swConfig.ldapConfig.dlSubscribers;
            }
        }

        // For GUI Ldap-Config
        public void ConfigSetLdapConfig(
            string server,
            bool ldapTLS,
            string user,
            string password,
            string baseDN,
            string numberAttrs,
            string nameAttrs,
            string displayAttrs,
            string detailAttrs,
            string dlCC,
            string dlAC,
            string dlCol,
            string dlNTP,
            string dlITP,
            string filter,
            string dlSubscribers)
        {
            // The GUI strings are turned into XML, parsed into the in-memory LDAP configuration at
            // once so later lookups use it, and the XML itself is stored under the 'query' key.
            string query = ILdapUtil.XmlFromAttrs(
                server, ldapTLS, user, password, baseDN, numberAttrs, nameAttrs, displayAttrs, detailAttrs, dlCC, dlAC, dlCol, dlNTP, dlITP, filter, dlSubscribers);
            swConfig.ldapConfig = ILdapUtil.ConfigFromXml(query);
            ConfigSetValue("query", query);
        }

        // Get current WQ configuration
        public WqConfig[] ConfigGetWqConfig()
        {
            try
            {
                WqConfig[] wqConfigArr = null;
                // The 'wqs' value holds only the inner XML of the wqs element written by
                // ConfigSetWqConfig, so it is wrapped in a root element again before parsing.
                string xmlWqs = ConfigGetValue("wqs") as string;
                if (null != xmlWqs)
                {
                    XmlDocument xmlConf = new XmlDocument();
                    xmlConf.LoadXml("<wqs>" + xmlWqs + "</wqs>");
                    // One result slot per child node of the root; each child element's name is the
                    // queue index, such as 'wq1'.
                    wqConfigArr = new WqConfig[xmlConf.DocumentElement.ChildNodes.Count];

                    // read and process all WQs
                    int wqCnt = 0;
                    foreach (XmlNode wqNode in xmlConf.DocumentElement.ChildNodes)
                    {
                        // cfg
                        XmlNodeList listUser = wqNode.SelectNodes("./user");
                        ConfigUser user = new ConfigUser();
                        if (null != listUser) user.FromXmlNode(listUser[0]);

                        ConfigBool confBool = user.configPseudo as ConfigBool;
                        int nightState = 0;
                        // The nested user's manual bool value is stored as the integer of an
                        // IBoolState; when it is missing, 0 is used.
                        if (null != confBool.BoolMan) nightState = int.Parse(confBool.BoolMan);

                        XmlAttribute attr;
                        attr = wqNode.Attributes["diversion"];
                        string wqDiversion = (null != attr) ? attr.Value : null;
                        attr = wqNode.Attributes["name"];
                        string wqName = (null != attr) ? attr.Value : null;
                        attr = wqNode.Attributes["show-connected-calls"];
                        // A missing show-connected-calls attribute defaults to true; any other
                        // value goes through bool.Parse, which accepts only 'true' or 'false' in
                        // any case, and anything else lands in the catch.
                        bool showConnected = (null != attr) ? bool.Parse(attr.Value) : true;

                        wqConfigArr[wqCnt++] = new WqConfig(
                            wqNode.Name, wqName, wqDiversion, (IBoolState)nightState, confBool.maps, showConnected);
                    }
                    return wqConfigArr;

                }
                else
                {
                    // Fallback for the single-queue setting 'wq1', whose value is the queue name:
                    // it is returned as one entry in Auto state, with connected calls shown and no
                    // diversion or maps.
                    string s1Wq = ConfigGetValue("wq1") as string;
                    if (null != s1Wq)
                    {
                        wqConfigArr = new WqConfig[] { new WqConfig("wq1", s1Wq, null, IBoolState.Auto, null, true) };
                        return wqConfigArr;
                    }
                }
                // No queue is configured in either form.
                return null;
            }
            catch (System.Exception ex)
            {
                // Parse or cast failures are reported through Lower and give null.
                lower.ExceptionOcurred("Get WQ Config", ex);
                return null;
            }
        }

        // Set current WQ configuration
        public void ConfigSetWqConfig(WqConfig[] wqs)
        {
            try
            {
                // remove old config if necessary
                if (null != ConfigGetValue("wq1"))
                {
                    // Writing the new list replaces the single-queue key, so ConfigGetWqConfig
                    // reads 'wqs' from then on.
                    ConfigSetValue("wq1", null);
                }

                XmlDocument myDoc = new XmlDocument();
                XmlNode xmlWqs = myDoc.CreateNode(XmlNodeType.Element, "wqs", null);
                foreach (WqConfig wq in wqs)
                {
                    // Entries without a name or an index are dropped silently; the index becomes
                    // the element name.
                    if (null != wq && !string.IsNullOrEmpty(wq.wqName) && !string.IsNullOrEmpty(wq.wqIndex))
                    {
                        ConfigUser user = new ConfigUser();
                        ConfigBool confBool = (user.configPseudo = new ConfigBool()) as ConfigBool;

                        XmlNode node = myDoc.CreateNode(XmlNodeType.Element, wq.wqIndex, null);
                        // The nested user is named after the queue with '-nightswitch' appended,
                        // e.g. 'sales-nightswitch' for queue 'sales'.
                        user.userCn = wq.wqName + "-nightswitch";

                        XmlAttribute attr;
                        attr = myDoc.CreateAttribute("name");
                        attr.Value = wq.wqName;
                        node.Attributes.Append(attr);

                        attr = myDoc.CreateAttribute("diversion");
                        attr.Value = wq.divNightSwitch;
                        node.Attributes.Append(attr);


                        attr = myDoc.CreateAttribute("show-connected-calls");
                        attr.Value = wq.showConnectedCalls.ToString();
                        node.Attributes.Append(attr);

                        // The state is saved as its integer value, which ConfigGetWqConfig parses
                        // back and casts to IBoolState.
                        confBool.BoolMan = ((int)wq.boolState).ToString();
                        confBool.maps = wq.maps;
                        user.WriteToXmlDoc(myDoc, node);

                        xmlWqs.AppendChild(node);
                    }
                }
                // Only the children are stored, without the wqs wrapper. A null array ends in the
                // catch, after the 'wq1' removal but before 'wqs' is written.
                ConfigSetValue("wqs", xmlWqs.InnerXml);
            }
            catch (System.Exception ex)
            {
                lower.ExceptionOcurred("Set WQ Config", ex);
            }
        }

        public MessageTemplateConfig[] ConfigGetMessageTemplates()
        {
            String element = "message-templates";
            try
            {
                MessageTemplateConfig[] messageTemplateArr = null;
                string xmlMsgTemplates = ConfigGetValue(element) as string;
                if (null != xmlMsgTemplates)
                {
                    // The stored text is inner XML only, so it is wrapped in a message-templates
                    // root; the XPath then finds the message-template children.
                    xmlMsgTemplates = string.Format("<{0}>{1}</{2}>", element, xmlMsgTemplates, element);
                    XmlDocument xmlConf = new XmlDocument();
                    xmlConf.LoadXml(xmlMsgTemplates);
                    XmlNodeList templateList = xmlConf.SelectNodes("//message-templates/message-template");
                    // No templates gives null, not an empty array.
                    if (null == templateList || 0 >= templateList.Count) return null;

                    messageTemplateArr = (null != templateList) ? new MessageTemplateConfig[templateList.Count] : null;

                    // read and process all message templates
                    int templateCnt = 0;
                    foreach (XmlNode messageTemplateNode in templateList)
                    {
                        // body
                        XmlNodeList bodyList = messageTemplateNode.SelectNodes("./body");
                        MessageTemplateConfig messageTemplate = new MessageTemplateConfig();
                        // Only the first body child is read; a template without body keeps the
                        // default body of MessageTemplateConfig.
                        if (null != bodyList && 0 < bodyList.Count) messageTemplate.body = bodyList[0].InnerText;

                        XmlAttribute attr;
                        attr = messageTemplateNode.Attributes["menu-label"];
                        messageTemplate.menuLabel = (null != attr) ? attr.Value : null;

                        attr = messageTemplateNode.Attributes["subject"];
                        messageTemplate.subject = (null != attr) ? attr.Value : null;

                        messageTemplateArr[templateCnt++] = messageTemplate;
                    }

                    return messageTemplateArr;
                }

                return null;
            }
            catch (System.Exception ex)
            {
                lower.ExceptionOcurred("Get message config", ex);
                return null;
            }
        }

        // Set current message template configuration
        public void ConfigSetMessageTemplates(MessageTemplateConfig[] templates)
        {
            try
            {
                // remove old config if necessary
                if (null != ConfigGetValue("message-templates"))
                {
                    ConfigSetValue("message-templates", null);
                }

                // The old value is cleared before this check, so passing null or an empty array
                // deletes all templates.
                if (null == templates || 0 >= templates.Length) return;

                XmlDocument myDoc = new XmlDocument();
                XmlNode xmlTemplates = myDoc.CreateNode(XmlNodeType.Element, "message-templates", null);
                foreach (MessageTemplateConfig messageTemplate in templates)
                {
                    if (null == messageTemplate) continue;
                    // Templates with neither subject nor body are skipped. Empty strings produce
                    // no attribute or element at all, which the reader then returns as null.
                    if (string.IsNullOrEmpty(messageTemplate.subject) && string.IsNullOrEmpty(messageTemplate.body)) continue;
                    XmlNode node = myDoc.CreateNode(XmlNodeType.Element, "message-template", null);

                    if (!string.IsNullOrEmpty(messageTemplate.menuLabel))
                    {
                        XmlAttribute attr = myDoc.CreateAttribute("menu-label");
                        attr.Value = messageTemplate.menuLabel;
                        node.Attributes.Append(attr);
                    }
                    if (!string.IsNullOrEmpty(messageTemplate.subject))
                    {
                        XmlAttribute attr = myDoc.CreateAttribute("subject");
                        attr.Value = messageTemplate.subject;
                        node.Attributes.Append(attr);
                    }
                    if (!string.IsNullOrEmpty(messageTemplate.body))
                    {
                        XmlNode body = myDoc.CreateNode(XmlNodeType.Element, "body", null);
                        body.InnerText = messageTemplate.body;
                        node.AppendChild(body);
                    }

                    xmlTemplates.AppendChild(node);
                }
                ConfigSetValue("message-templates", xmlTemplates.InnerXml);
            }
            catch (System.Exception ex)
            {
                lower.ExceptionOcurred("Set message config", ex);
            }
        }

        // Search for requested pbx in list and add or remove it. If something changed, future requests to it must occur with no soap interface!
        public void ConfigNoSoapList(string pbxName, bool noSoap)
        {
            try
            {
                // swConfig reports whether the list changed; only then is the proxy for that PBX
                // reconnected, so later requests use the changed mode.
                if (swConfig.ConfigNoSoapList(pbxName, noSoap))
                {
                    // try get ip address
                    lower.ReconnectProxy(pbxName);
                }
            }
            catch (System.Exception ex)
            {
                lower.ExceptionOcurred("ConfigNoSoapList", ex);
            }
        }

        /// <summary>
        /// Errors are logged and reported and null is returned, so a failed read looks the same as
        /// a missing key.
        /// </summary>
        public object ConfigGetValue(string name)
        {
            try
            {
                return swConfig.GetValue(name);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("ConfigGetValue: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("ConfigGetValue", ex);
                return null;
            }
        }


        // ***************************************** Pbx ... Setup / Shutdown / Initialize

        public void PbxSetupAsync(string appl, FlagsUpdateOptions updateOptions)
        {
            // Tears down any running session first, so calling setup again restarts the session
            // from scratch.
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Setup");

                PbxShutdown();

                // In demo mode each setup counts: calls that find demoCnt at 0 to 29 proceed, and
                // the 31st finds 30 and is refused. The old session is already shut down at that
                // point, and PbxShutdown never resets demoMode or demoCnt.
                if (demoMode)
                {
                    // normal operation, only allow some calls
                    if (demoCnt++ >= 30)
                    {
                        gui.GuiLogException(null, new System.Exception("Demo - application must be restarted."));
                        return;
                    }
                }

                // All handlers are subscribed before SetupProxy and InitializeAsync, so no
                // completion raised during setup is lost.
                lower = new Lower();
                lower.upperExceptionOccurred += new UpperException(ExceptionOccurred);
                lower.upperNotify += new UpperNotify(NotifyOccurred);

                lower.upperCallInfoHandler += new UpperCallInfoHandler(CallHandler);
                lower.upperUserInfoHandler += new UpperUserInfoHandler(UserHandler);

                lower.upperLicenseCompleted += new UpperMethodCompleted(LicenseCompleted);
                lower.upperAdminResult += new UpperMethodResult(AdminResult);
                lower.upperEchoCompleted += new UpperMethodCompleted(EchoCompleted);
                lower.upperEndCompleted += new UpperMethodCompleted(EndCompleted);
                lower.upperFindUserResult += new UpperMethodResult(FindUserResult);
                lower.upperInitializeCompleted += new UpperMethodCompleted(InitializeCompleted);
                lower.upperLocationUrlCompleted += new UpperMethodCompleted(LocationUrlCompleted);
                lower.upperUserConnectCompleted += new UpperMethodCompleted(UserConnectCompleted);
                lower.upperUserInitializeCompleted += new UpperMethodCompleted(UserInitializeCompleted);
                lower.upperUserCallCompleted += new UpperMethodCompleted(UserCallCompleted);
                lower.upperUserClearCompleted += new UpperMethodCompleted(UserClearCompleted);
                lower.upperUserPickupCompleted += new UpperMethodCompleted(UserPickupCompleted);
                lower.upperUserRedirectCompleted += new UpperMethodCompleted(UserRedirectCompleted);
                lower.upperUserRerouteCompleted += new UpperMethodCompleted(UserRerouteCompleted);
                lower.upperUserTransferCompleted += new UpperMethodCompleted(UserTransferCompleted);
                lower.upperCallsResult += new UpperMethodResult(GetCallsResult);
                lower.upperUserMessageCompleted += new UpperMethodCompleted(UserMessageCompleted);
                lower.upperUserParkCompleted += new UpperMethodCompleted(UserParkCompleted);
                lower.upperUpdateLocationProxy += new UpperUpdateLocationProxy(UpdateLocationProxy);
                lower.upperUserRetrieveCompleted += new UpperMethodCompleted(UserRetrieveCompleted);
                lower.upperUserHoldCompleted += new UpperMethodCompleted(UserHoldCompleted);
                lower.upperVersionCompleted += new UpperMethodCompleted(VersionCompleted);
                lower.upperPBXHttpAdminCompleted += new UpperPBXHttpAdminCompleted(PBXHttpAdminCompleted);
                lower.upperUserLocalNumCompleted += new UpperMethodCompleted(UserLocalNumCompleted);
                lower.upperConfigSearchXmlList += new UpperConfigSearchXmlList(UpperConfigSearchXmlList);
                // The user database update event is forwarded only when the caller asks for
                // side-proxy updates.
                if ((updateOptions & FlagsUpdateOptions.SideProxyUserDBUpdate) == FlagsUpdateOptions.SideProxyUserDBUpdate)
                {
                    lower.upperUserDBUpdate += new UpperUserDBUpdate(UpperUserDBUpdate);
                }

                object _url = swConfig.config["url"];
                object _stdby_url = swConfig.config["standby-url"];
                object _account = swConfig.config["account"];
                object _pwd = swConfig.config["password"];
                object _user = swConfig.config["user"];
                object _queryuser = swConfig.config["query_user"];
                object _nomastersearch = swConfig.config["no-master-search"];
                object _configmaster = swConfig.config["config-master"];

                // The GUI learns whether a standby root is configured: 'True' when standby-url is
                // a non-empty string, otherwise null.
                lower.Notify(IPbxNotify.RootStandby_Configuration,
                    (null != _stdby_url && !string.IsNullOrEmpty(_stdby_url as string)) ? true.ToString() : null, null);

                bool bNoMasterSearch = false;
                // Only a string value is parsed; bool.Parse accepts 'true' or 'false' in any case
                // and throws into the catch for anything else.
                if (null != _nomastersearch && _nomastersearch.GetType() == typeof(string)) bNoMasterSearch = bool.Parse((string)_nomastersearch);

                // mal ein bisschen checken, nu!
                if (null == _url || _url.GetType() != typeof(string) ||
                    null == _account || _account.GetType() != typeof(string) ||
                    null == _pwd || _pwd.GetType() != typeof(string) ||
                    null == _user || _user.GetType() != typeof(string))
                {
                    // url, account, password and user must all be strings. standby-url, query_user
                    // and config-master are cast below and may be null, but a non-string value
                    // there throws an InvalidCastException into the catch.
                    throw new System.Exception("Config not Ok. Please, reconfigure.");
                }
                // A refused proxy setup ends the attempt with a failure report, and
                // InitializeAsync is not called.
                if (false == lower.SetupProxy((string)_url, (string)_stdby_url, (string)_account, (string)_pwd,
                    (string)_queryuser, (string)_user, bNoMasterSearch, (string)_configmaster))
                {
                    gui.GuiPbxSetupCompleted(false, "err=lower.SetupProxy");
                    return;
                }

                // Success is reported later by InitializeCompleted, not here. The LDAP client is
                // created right after the request, so it exists before initialization finishes.
                lower.InitializeAsync((string)_user, appl, new UpperInitializeContext((string)_user, null));
                ldap = ILdapUtil.Create(this);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_pbx_setup: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxSetupAsync", ex);
                // Any failure in the sequence is reported both as an exception and as an
                // unsuccessful setup.
                gui.GuiPbxSetupCompleted(false, null);
            }
        }

        public void PbxShutdown()
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Shutdown");

                // Timers stop before the session is cleared, so no tick uses it halfway; the mute
                // reset notifies the GUI if mute was on.
                firstUserHandle = 0;
                EchoTimerStop();
                LicenseTimerStop();
                NightSwitchTimerStop();
                nightSwitches.Clear();
                SetMuteStatus(false);

                if (null != lower)
                {
                    lower.Clear();
                    lower = null;
                }
                list_users.Clear();
                list_confs.Clear();
                if (null != ldap)
                {
                    ldap.Clear();
                    ldap = null;
                }

                // With licenseRetry back at 0, the next failed license answer notifies again and
                // restarts the retry timer. Demo state, the redial list and the configuration
                // survive shutdown.
                licenseRetry = 0;

            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_pbx_shutdown: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxShutdown", ex);
            }
        }

        public void PbxUserInitializeAsync(object context, bool isOperator, string name, bool request_xferred_calls, string hwID)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("UserInitialize for " + name);

                throw_if_unavailable();

                // A null or empty name is ignored without any callback to the GUI.
                if (null == name || 0 >= name.Length) return;

                // The context keeps isOperator and the name, so UserInitializeCompleted can map
                // the returned handle to that user and may make it firstUserHandle.
                lower.UserInitializeAsync(name, request_xferred_calls, hwID, new UpperUserInitializeContext(isOperator, name, context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_user_initialize: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("UserInitialize", ex);
            }
        }

        public void PbxBeginPoll()
        {
            try
            {
                throw_if_unavailable();

                // Polling needs an open session; without one, throw_if_unavailable has already
                // ended the method.
                lower.PollAsync();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_beginpoll: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxBeginPoll", ex);
            }
        }

        public void PbxAcceptAsync(int call_handle)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Accept: call={0}", call_handle);

                throw_if_unavailable();

                // Handle 0 is ignored.
                if (0 == call_handle) return;

                lower.UserConnectAsync(call_handle, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_accept: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxAccept", ex);
            }
        }

        public void PbxClearAsync(int call_handle)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Clear: call={0}", call_handle);

                throw_if_unavailable();

                if (0 == call_handle) return;

                // The call is looked up among the calls of the operator user.
                Call call = get_call_by_handle(firstUserHandle, call_handle) as Call;
                if (null != call)
                {
                    // Only the low four bits are the call state, so 0x85 and 0x05 both give 5.
                    // States 5 and 8 make the GUI announce an operator call clear, passing the
                    // call's conference id.
                    int call_state = call.state & 15;
                    if (call_state == 5 || call_state == 8)
                    {
                        gui.GuiNotify(IPbxNotify.OperatorCallClear, string.Format("guid={0}", call.confId));
                    }
                }
                else
                {
                    // An unknown handle is still cleared at the PBX; the GUI is only told about
                    // it.
                    if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Clear: unknown call={0}", call_handle);
                    gui.GuiNotify(IPbxNotify.CallClearForUnknownHandle, string.Format("handle={0}", call_handle));
                }

                lower.UserClearAsync(call_handle, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_clear: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxClear", ex);
            }
        }

        public void PbxRedirectAsync(int call_handle, string cn, string e164, string h323)
        {
            try
            {
                // if both cn and h323 are given -> clear cn
                if (!string.IsNullOrEmpty(cn) && !string.IsNullOrEmpty(h323))
                {
                    cn = null;
                }
                // When the configuration says this number is dialled by number only, the H.323
                // name is dropped. Example: cn 'a', h323 'a', e164 '123' loses cn in the step
                // above and h323 here, leaving only '123'.
                if (swConfig.ShallNumberOnlyDial(e164))
                {
                    h323 = null;
                }
                if (Tracer.traceToBuf) Tracer.WriteLine(
                    "Pbx-Redirect: call={0} cn='{1}' e164='{2}' h323='{3}'",
                    call_handle,
                    (null != cn) ? cn : "",
                    (null != e164) ? e164 : "",
                    (null != h323) ? h323 : "");

                throw_if_unavailable();

                // The destination is adjusted and traced before the session check, but handle 0 is
                // dropped only after it.
                if (0 == call_handle) return;

                lower.UserRedirectAsync(call_handle, cn, e164, h323, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_redirect: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxRedirect", ex);
            }
        }

        public void PbxRerouteAsync(int call_handle, string cn, string e164, string h323)
        {
            try
            {
                // if both cn and h323 are given -> clear cn
                if (!string.IsNullOrEmpty(cn) && !string.IsNullOrEmpty(h323))
                {
                    cn = null;
                }

                if (Tracer.traceToBuf) Tracer.WriteLine(
                    "Pbx-Reroute: call={0} cn='{1}' e164='{2}' h323='{3}'",
                    call_handle,
                    (null != cn) ? cn : "",
                    (null != e164) ? e164 : "",
                    (null != h323) ? h323 : "");

                throw_if_unavailable();

                if (0 == call_handle) return;

                lower.UserRerouteAsync(call_handle, cn, e164, h323, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_reroute: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxReroute", ex);
            }
        }

        public void PbxTransferAsync(int call_handle_A, int call_handle_B)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Transfer: call-A={0} call-B='{1}'", call_handle_A, call_handle_B);

                throw_if_unavailable();

                // Both legs are needed; a 0 in either ends the request silently.
                if (0 == call_handle_A || 0 == call_handle_B) return;

                lower.UserTransferAsync(call_handle_A, call_handle_B, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_transfer: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxTransfer", ex);
            }
        }

        public void PbxUserLocalNumAsync(int user, string num, object context)
        {
            try
            {
                // A user handle of 0 means the operator user.
                if (0 == user) user = firstUserHandle;
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserLocalNum: user={0} num='{1}'", user, num);

                throw_if_unavailable();

                lower.UserLocalNumAsync(user, num, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_localnum: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserLocalNum", ex);
            }
        }

        public void PbxUserLocalNumCached(int user, string nodeNumber, string e164, ref string result)
        {
            try
            {
                if (0 == user) user = firstUserHandle;
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserLocalNumSync: user={0} nodeNumber='{1}' e164='{2}", user, nodeNumber, e164);

                throw_if_unavailable();

                // Synchronous variant: Lower fills result in place from its cache.
                lower.UserLocalNumCached(user, nodeNumber, e164, ref result);
                if (Tracer.traceToBuf) Tracer.WriteLine("\tresult={0}", result);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_localnum: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserLocalNumSync", ex);
            }
        }

        public void PbxCallAsync(int user_handle, string cn, string e164, string h323, bool no_cf)
        {
            try
            {
                // if both cn and h323 are given -> clear cn
                if (!string.IsNullOrEmpty(cn) && !string.IsNullOrEmpty(h323))
                {
                    cn = null;
                }
                if (swConfig.ShallNumberOnlyDial(e164))
                {
                    h323 = null;
                }
                if (Tracer.traceToBuf) Tracer.WriteLine(
                    "Pbx-Call: user={0} cn='{1}' e164='{2}' h323='{3}' no_cf={4}",
                    user_handle,
                    (null != cn) ? cn : "",
                    (null != e164) ? e164 : "",
                    (null != h323) ? h323 : "",
                    no_cf.ToString());

                throw_if_unavailable();

                // despite this check, of if we know from the app layer, we check it here again...
                if (!string.IsNullOrEmpty(h323) && 0 == string.Compare(h323, cn))
                {
                    cn = null;
                    if (Tracer.traceToBuf)
                    {
                        Tracer.WriteLine(
                            "\t=>: user={0} cn='{1}' e164='{2}' h323='{3}' no_cf={4}",
                            user_handle,
                            (null != cn) ? cn : "",
                            (null != e164) ? e164 : "",
                            (null != h323) ? h323 : "",
                            no_cf.ToString());
                    }
                }

                // Unlike the other request methods, a 0 user handle here is rejected rather than
                // replaced by firstUserHandle.
                if (0 == user_handle) throw new System.Exception("pbx_call: invalid user handle!");

                // The destination is recorded for redial before the call request is sent, so it is
                // kept even if the call then fails.
                redial.Add(cn, e164, h323);
                lower.UserCallAsync(user_handle, cn, e164, h323, no_cf, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_call: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxCall", ex);
            }
        }

        public void PbxPickupAsync(object context, int user_handle, string cn, int call)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Pickup: user={0} cn='{1}' call={2}", user_handle, (null != cn) ? cn : "", call);

                throw_if_unavailable();

                // A user handle of 0 or less falls back to the operator user.
                lower.UserPickupAsync(user_handle > 0 ? user_handle : firstUserHandle, cn, call, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_pickup: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxPickupAsync", ex);
            }
        }

        /// <summary>
        /// Checks a license text of the form '&lt;license&gt;:&lt;hash&gt;'. The greedy LIC group
        /// takes everything up to and including the last colon, so 'a:b:c' splits into 'a:b:' and
        /// 'c'; either part empty fails.
        /// </summary>
        private bool dit(string lic)
        {
            Regex regexDit = new Regex("(?<LIC>.*:)(?<HASH>.*)");
            Match match = regexDit.Match(lic);
            if (null == match || !match.Success) return false;
            string ls = match.Result("${LIC}");
            string ds = match.Result("${HASH}");
            if (null == ls || 0 == ls.Length || null == ds || 0 == ds.Length) return false;

            // The MD5 digest is taken over the four bytes in data followed by the ASCII bytes of
            // the license part, colon included; the two Array.Copy calls place them at offsets 0
            // and 4.
            MD5 md5 = MD5.Create();
            byte[] data = new byte[] { 0, 0, 0, 0 };     // license salt placeholder
            byte[] lb = new byte[ls.Length];
            lb = Encoding.ASCII.GetBytes(ls);
            byte[] dff = new byte[data.Length + lb.Length];
            Array.Copy(data, 0, dff, 0, data.Length);
            Array.Copy(lb, 0, dff, 4, lb.Length);
            byte[] dd = md5.ComputeHash(dff);
            if (null == dd || 0 == dd.Length) return false;
            // The first 8 of the 16 digest bytes become four groups of four lowercase hex digits
            // joined by hyphens, 19 characters such as '0a1b-2c3d-4e5f-6a7b', which must equal the
            // hash part exactly, case included.
            string lsx = string.Format(
                "{0:x2}{1:x2}-{2:x2}{3:x2}-{4:x2}{5:x2}-{6:x2}{7:x2}",
                dd[0], dd[1], dd[2], dd[3], dd[4], dd[5], dd[6], dd[7]);
            return lsx.Equals(ds);
        }
 
        /// <summary>
        /// Sends the license to the PBX for confirmation; the answer is checked in
        /// LicenseCompleted.
        /// </summary>
        public void PbxLicenseAsync(string license)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("lic: call");
                // A null argument reuses the last license, which is how LicenseRetry resends it;
                // if no license was ever given, nothing happens.
                if (null == license) license = licenseLast;
                if (null == license) return;
                licenseLast = license;
                if (!DemoTimer_IsRunning())
                {
                    // keep demo mode until license proven; supports: try later
                    DemoTimerStart();
                }

                // The demo timer is started before the session check, so a license given without a
                // session still starts the countdown.
                throw_if_unavailable();

                // Each request carries a fresh random number; the remainder modulo 1073741823
                // keeps it in 0 to 1073741822. LicenseCompleted accepts an answer only if it
                // contains this number's decimal text.
                byte[] rndBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(rndBytes);
                randLic = (int)(BitConverter.ToUInt32(rndBytes, 0) % 1073741823u);
                if (Tracer.traceToBuf) Tracer.WriteLine("lic: req");
                // Sent as '<license>,<number>'.
                lower.LicenseAsync(license + "," + randLic.ToString(), new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_license: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxLicense", ex);
            }
        }

        public void PbxAdminAsync(object context, string xml, string loc)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-Admin: loc='{0}' xml='{1}'", (null != loc) ? loc : "", (null != xml) ? xml : "");

                throw_if_unavailable();

                // The raw XML goes to Lower; the answer comes back through AdminResult, which
                // ignores it unless the context carries one of the request states handled there.
                lower.AdminAsync(xml, loc, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_admin: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxAdmin", ex);
            }
        }

        public void PbxFindUserAsync(object context, string location, string cn, string h323, string e164, int count, bool noMaster)
        {
            try
            {
                throw_if_unavailable();

                // The caller's context is passed as it is, not wrapped in UpperContext;
                // FindUserResult hands it back as userState.
                lower.FindUserAsync(location, cn, h323, e164, count, context, noMaster);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxFindUserAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxFindUserAsync", ex);
            }
        }

        public void PbxGetCallsAsync(object context, string cn, string loc)
        {
            try
            {
                throw_if_unavailable();

                // The calls found are turned into Call objects by GetCallsResult and returned with
                // the caller's context.
                lower.CallsAsync(cn, loc, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxGetCallsAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxGetCallsAsync", ex);
            }
        }

        public void PbxUserMessageAsync(object context, int user, string e164, string h323, string msg, string src_e164)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine(
                    "Pbx-UserMsg: user={0} e164='{1}' h323='{2}' src_e164='{3}' msg='{4}'",
                    user,
                    (null != e164) ? e164 : "",
                    (null != h323) ? h323 : "",
                    (null != src_e164) ? src_e164 : "",
                    (null != msg) ? msg : "");

                throw_if_unavailable();

                // A user handle of 0 or less falls back to the operator user.
                lower.UserMessageAsync(user > 0 ? user : firstUserHandle, e164, h323, msg, src_e164, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxUserMessageAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserMessageAsync", ex);
            }
        }

        public void PbxUserParkAsync(object context, int call, string user)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserPark: call={0} user={1}", call, user);

                throw_if_unavailable();

                // Without a user, the configured 'user' value is parked for.
                if (null == user) user = (string)ConfigGetValue("user");

                lower.UserParkAsync(
                    call,
                    user,
                    -1,     // park timeout in seconds; set to '-1': Use park default of PBX.
                    new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxUserParkAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserParkAsync", ex);
            }
        }

        public void PbxUserRetrieveAsync(object context, int call)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserRetrieve: call={0}", call);

                throw_if_unavailable();

                lower.UserRetrieveAsync(call, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxUserRetrieveAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserRetrieveAsync", ex);
            }
        }

        public void PbxUserHoldAsync(object context, int call)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserHold: call={0}", call);

                throw_if_unavailable();

                lower.UserHoldAsync(call, new UpperContext(context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxUserHoldAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxUserHoldAsync", ex);
            }
        }

        public void PbxSetPresenceAsync(string location, string guid, IPresenceActivity activity, string note)
        {
           try
           {
              throw_if_unavailable();

              // The context object carries out the presence update itself; its HTTP admin answers
              // are routed back to it by PBXHttpAdminCompleted.
              SetPresenceContext spc = new SetPresenceContext(null, this, location, guid, activity, note);
              spc.Query();
           }
           catch (System.Exception ex)
           {
              if (null != lower) lower.WriteEventLog("PbxSetPresenceAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
              ExceptionOccurred("PbxSetPresenceAsync", ex);
           }
        }
        
        public void PbxVersionAsync()
        {
            try
            {
                throw_if_unavailable();

                // Version details arrive later through VersionCompleted.
                lower.Version();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("PbxVersionAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("PbxVersionAsync", ex);
            }
        }

        public void PbxUserRcAsync(int call, int rc)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-UserRc: call={0} rc={1}", call, (IPBXUserRc)rc);

                throw_if_unavailable();

                lower.UserRcAsync(call, rc, null);

                // check new call status
                User user = list_users.get_user_by_handle(firstUserHandle);
                // Only calls of the operator user are updated here, and the local mic state
                // changes right away, without waiting for an answer from the PBX.
                Call pbxCall = ((null != user) ? user.list_calls.search_call(call) : null);
                if (null != pbxCall)
                {
                    IPBXUserRc _rc = (IPBXUserRc)rc;
                    switch (_rc)
                    {
                        case IPBXUserRc.FTY_REMOTE_CONTROL_MIC_ON: // user activated mute
                        case IPBXUserRc.FTY_REMOTE_CONTROL_MIC_OFF: // user decativated mute
                            {
                                // MIC_OFF sets IsMicOff and MIC_ON clears it; the GUI redraws the
                                // call, and the global mute status follows, notifying only on a
                                // change.
                                pbxCall.IsMicOff = (IPBXUserRc.FTY_REMOTE_CONTROL_MIC_OFF == _rc);
                                gui.GuiUpdateCall(pbxCall);
                                SetMuteStatus(pbxCall.IsMicOff);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionOccurred("PbxUserRcAsync", ex);
            }
        }

        public void PbxTryReconnectLocation(string location)
        {
            try
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("Pbx-TryReconnectLoc: loc='{0}'", (null != location) ? location : "");

                throw_if_unavailable();
            
                lower.ReconnectProxy(location);
            }
            catch (System.Exception ex)
            {
                ExceptionOccurred("PbxTryReconnectLocation", ex);
            }     
        }

        public string GetSupportStatistics()
        {
            // Starts as null; string concatenation treats null as empty, so the result is the LDAP
            // part followed by the Lower part, or null when neither exists.
            string result = null;
            if (null != ldap)
            {
                result += ldap.GetSupportStatistics();
            }
            if (null != lower)
            {
                result += lower.GetSupportStatistics();
            }
            return result;
        }

        public void PbxQueryDiversionAsync(object context, string cn, string loc)
        {
            try
            {
                throw_if_unavailable();

                // The common name is XML-escaped, e.g. 'A&B' becomes 'A&amp;B'. The state on the
                // context makes AdminResult parse the answer as diversions.
                string cmd = "<show><user cn=\"" + System.Security.SecurityElement.Escape(cn) + "\"></user></show>";
                lower.AdminAsync(cmd, loc, new UpperContext(context, UpperContext.State.REQUEST_FROM_QUERY_DIVERSION));
            }
            catch (System.Exception ex)
            {
                ExceptionOccurred("PbxQueryDiversionAsync", ex);
            }
        }
        
        public void WqSetNightSwitchAsync(WqConfig wqConfig, object context)
        {
            try
            {
                throw_if_unavailable();

                if (null != wqConfig && Tracer.traceToBuf)
                {
                    Tracer.WriteLine("WqSetNightSwitch: wq={0}-{1}",
                        null != wqConfig.wqIndex ? wqConfig.wqIndex : "",
                        null != wqConfig.wqName ? wqConfig.wqName : "");
                    Tracer.WriteLine("    div={0} boolState={1}",
                        null != wqConfig.divNightSwitch ? wqConfig.divNightSwitch : "",
                        wqConfig.boolState.ToString());
                }

                // The context starts in its QUERY_WQ_OBJECT state; answers for it are routed back
                // through AdminResult or PBXHttpAdminCompleted.
                WqSetNightSwitchContext spc = new WqSetNightSwitchContext(this, wqConfig, WqSetNightSwitchContext.SetBoolState.QUERY_WQ_OBJECT, context);
                spc.Request_SetWqObjectCfg();
                // Order matters: adding the name creates the timer when needed, and
                // NightswitchTimerShortestSpan then drops the poll period to 1 s, so the new state
                // is read back soon.
                AddToNightSwitchTimerList(wqConfig.wqName);
                NightswitchTimerShortestSpan();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("WqSetNightSwitchContextAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("Set Nightswitch", ex);
            }
        }

        public void WqQueryNightSwitchAsync(string wqName, bool stateOnly, object context)
        {
            try
            {
                throw_if_unavailable();

                WqSetNightSwitchContext spc = new WqSetNightSwitchContext(this, wqName, stateOnly, context);
                // stateOnly reads only the bool object's state, as the poll timer does; otherwise
                // the whole queue configuration is requested.
                if (stateOnly)
                {
                    spc.Request_QueryBoolObjectState();
                }
                else
                {
                    spc.Request_QueryWqObjectCfg();
                }
                // Querying a queue also subscribes it to periodic polling.
                AddToNightSwitchTimerList(wqName);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("WqQueryNightSwitchContextAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("Query Nightswitch", ex);
            }
        }

        public void JoinLeaveGroupAsync(string cn, string group, bool active, JoinLeaveGroupOperation operation, object context)
        {
            try
            {
                throw_if_unavailable();

                // Read Out Groups from User
                var cmd = PrepAdmin1Xml("show", cn, null, null);
                // The command is '<show><user cn="..." /></show>'; JoinLeaveGroupContext receives
                // the answer through AdminResult and carries the operation on from there.
                lower.AdminAsync(cmd, null, new JoinLeaveGroupContext(this, operation, cn, group, active, context));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("JoinLeaveGroupAsync: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("Join/Leave Group", ex);
            }
        }


        // data access / state

        public void DirectoryReverseLookupForCall(ICall call)
        {
            // Calls already looked up are skipped. The flag is set only once a query is sent, so a
            // call first seen in another state is tried again on a later update.
            if (null == ldap || null == call || call.isReverseLookupTriggered) return;

            // The external-call guess runs before the state filter, so every call gets it once.
            DirectoryGuessIsExternalCall(call);


            // The low four bits are the state; only proceeding, alerting, connected and parked
            // calls are looked up.
            switch ((ICallState)(call.state & 15))
            {
                case ICallState.CALL_PROC:
                case ICallState.ALERT:
                case ICallState.CONNECT:
                case ICallState.PARKED:
                    break;

                default:
                    return;
            }

            if (null != swConfig.ldapConfig && swConfig.ldapConfig.isConfigOk)
            {
                string filter = null;
                string lookupNumber = null;

                // A number qualifies only if it starts with the configured dlCol and is longer
                // than it: with dlCol '0', '07031123' is looked up while '0' alone is not. The
                // remote number is preferred, and the call's own number is the fallback.
                int start = 0;
                start += (null != swConfig.ldapConfig.dlCol) ? swConfig.ldapConfig.dlCol.Length : 0;
                if (null != call.e164 && swConfig.ldapConfig.StartsWithDlCol(call.e164) && call.e164.Length > start)
                {
                    lookupNumber = call.e164;
                    filter = swConfig.ldapConfig.FilterFromIncomingNumber(call.e164);
                }
                else if (null != call.this_e164 && swConfig.ldapConfig.StartsWithDlCol(call.this_e164) && call.this_e164.Length > start)
                {
                    lookupNumber = call.this_e164;
                    filter = swConfig.ldapConfig.FilterFromIncomingNumber(call.this_e164);
                }

                if (null != filter)
                {
                    // The number filter is merged with the configured filter. At most 25 entries
                    // are requested, and the context remembers user, call and number for
                    // LdapGuiOnSearchResponse.
                    filter = swConfig.ldapConfig.MergeFilters(filter);
                    ldap.Query(swConfig.ldapConfig.server, swConfig.ldapConfig.port,
                       swConfig.ldapConfig.ldapTLS,
                       swConfig.ldapConfig.user, swConfig.ldapConfig.password,
                       swConfig.ldapConfig.baseDN, filter,
                       swConfig.ldapConfig.queryAttributeList,
                       25ul,
                       new UpperReverseLookupContext(call.user, call.handle, lookupNumber, null)
                    );

                    ((Call)call).isReverseLookupTriggered = true;
                }
            }
        }

        public void DirectoryGuessIsExternalCall(ICall call)
        {
            Call pbxCall = call as Call;
            // Runs once per call: the checked flag is set before the configuration test, so a call
            // seen while no dlCol is configured keeps its current IsExternalCall value.
            if (null == pbxCall || pbxCall.IsExternalCallChecked) return;
            pbxCall.IsExternalCallChecked = true;
            if (null == swConfig.ldapConfig || string.IsNullOrEmpty(swConfig.ldapConfig.dlCol))
            {
                return;
            }
            // External means the remote number starts with dlCol, e.g. '0123' with dlCol '0'.
            pbxCall.IsExternalCall = (null != pbxCall.e164 && swConfig.ldapConfig.StartsWithDlCol(pbxCall.e164));
        }

        public void DirectoryReverseLookupForNumber(object context, string e164)
        {
            // Same configuration conditions as for calls, but without the length check; the answer
            // arrives in LdapGuiOnSearchResponse with an AppReverseLookupContext.
            if (null != ldap && null != swConfig.ldapConfig && swConfig.ldapConfig.isConfigOk
                && swConfig.ldapConfig.StartsWithDlCol(e164))
            {
                string filter = swConfig.ldapConfig.FilterFromIncomingNumber(e164);
                filter = swConfig.ldapConfig.MergeFilters(filter);
                ldap.Query(swConfig.ldapConfig.server, swConfig.ldapConfig.port,
                    swConfig.ldapConfig.ldapTLS,
                    swConfig.ldapConfig.user, swConfig.ldapConfig.password,
                    swConfig.ldapConfig.baseDN, filter,
                    swConfig.ldapConfig.queryAttributeList,
                    25ul,
                    new AppReverseLookupContext(e164, context)
                );
            }
        }

        public bool DirectoryIsNumberEligiblibleForLookup(string e164)
        {
            // Follows the call lookup rules: with dlCol '0', '01' is eligible while '0' and '1'
            // are not, and nothing is eligible without an LDAP client or a dlCol.
            if (null != ldap && null != swConfig.ldapConfig && swConfig.ldapConfig.isConfigOk
                && !string.IsNullOrEmpty(e164) && !string.IsNullOrEmpty(swConfig.ldapConfig.dlCol)
                && swConfig.ldapConfig.StartsWithDlCol(e164) && e164.Length > swConfig.ldapConfig.dlCol.Length)
            {
                return true;
            }
            return false;
        }

        public string DirectoryTryDialableNumberFromInternationalNumber(string e164)
        {
            // The input is trimmed first, and only numbers starting with '+' are passed on: '
            // +1234 ' qualifies, '001234' gives null.
            if (null == e164 || 0 == (e164 = e164.Trim()).Length || !e164.StartsWith("+")) return null;
            if (null == swConfig.ldapConfig) return null;
            return swConfig.ldapConfig.TryDialableNumberFromInternationalNumber(e164);
        }

        // Diversions
        private string div_typestr(IDiversion div)
        {
            // CFU and any other type map to 'cfu'.
            switch (div.type)
            {
                case IDiversionType.CFB:
                    return "cfb";
                case IDiversionType.CFNR:
                    return "cfnr";
                case IDiversionType.CFU:
                default:
                    return "cfu";
            }
        }

        public IDiversion diversion_make(string type, string dest)
        {
            Diversion diversion = new Diversion();
            // The type text is matched exactly and case-sensitively: an unknown text such as 'CFU'
            // leaves the Diversion's default type, and a null type throws.
            if (type.Equals("cfu"))
            {
                diversion.type = IDiversionType.CFU;
            }
            else if (type.Equals("cfb"))
            {
                diversion.type = IDiversionType.CFB;
            }
            else if (type.Equals("cfnr"))
            {
                diversion.type = IDiversionType.CFNR;
            }
            diversion.dest = dest;
            return diversion;
        }

        public IDiversion diversion_make(string type, string dest, string boolean)
        {
            Diversion diversion = new Diversion();
            if (type.Equals("cfu"))
            {
                diversion.type = IDiversionType.CFU;
            }
            else if (type.Equals("cfb"))
            {
                diversion.type = IDiversionType.CFB;
            }
            else if (type.Equals("cfnr"))
            {
                diversion.type = IDiversionType.CFNR;
            }
            diversion.dest = dest;
            // Same as the two-argument form, plus a bool name stored on the diversion.
            diversion.boolean = boolean;
            return diversion;
        }

        public void UserDiversionAdd(IDiversion div, string name, string loc)
        {
            try
            {
                throw_if_unavailable();
                if (null == name || 0 == name.Length) return;

                // An empty bool name counts as none, and then PrepAdmin2Xml writes no bool
                // attribute. Example: type CFB, bool 'night', dest '200' for user 'u' gives
                // <add-attrib><user cn="u"><cd type="cfb" bool="night"><ep e164="200"
                // /></cd></user></add-attrib>.
                var boolean = (!string.IsNullOrEmpty(div.boolean)) ? div.boolean : null;
                var cmd = PrepAdmin2Xml("add-attrib", name, "cd", "type", div_typestr(div), (null != boolean) ? "bool" : null, boolean, "ep", new object[] { "e164", div.dest });
                lower.AdminAsync(cmd, loc, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("UserDiversionAdd: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                // Unlike the Pbx request methods, failures are logged and then rethrown to the
                // caller.
                throw ex;
            }
        }

        public void UserDiversionDelete(IDiversion div, string name, string loc)
        {
            try
            {
                throw_if_unavailable();
                if (null == name || 0 == name.Length) return;

                var boolean = (!string.IsNullOrEmpty(div.boolean)) ? div.boolean : null;
                // When the diversion still holds the XML it was read with, that fragment is sent
                // unchanged inside the escaped user element; otherwise the command is built the
                // same way as in UserDiversionAdd.
                var cmd =   (null != div.xml) ? 
                                "<del-attrib><user cn=\"" + System.Security.SecurityElement.Escape(name) + "\">" + div.xml + "</user></del-attrib>" :
                                PrepAdmin2Xml("del-attrib", name, "cd", "type", div_typestr(div), (null != boolean) ? "bool" : null, boolean, "ep", new object[] { "e164", div.dest });
                lower.AdminAsync(cmd, loc, new UpperContext(null));
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("UserDiversionDel: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// These lookups go straight to Lower without throw_if_unavailable, so they need an open
        /// session.
        /// </summary>
        public IUser[] GetPbxGroupMembers(string loc, string group)
        {
            return lower.GetPbxGroupMembers(loc, group);
        }

        public IUser[] GetAllUsers(string loc)
        {
            return lower.GetAllUsers(loc);
        }
        

        public IUser[] PbxFindPbxGroupMembers(string location,string group,string cn, string h323, string e164, int count)
        {
            // Search keys are tried in this order: cn, then h323, then e164, which is used even
            // when null.
            if (null != cn) return lower.FindPbxGroupMembersByCN(location, group, cn, count);
            if (null != h323) return lower.FindPbxGroupMembersByH323(location, group, h323, count);
            return lower.FindPbxGroupMembersByE164(location, group, e164, count);
        }




        public IGroup[] GetPbxGroups(string loc)
        {
            return lower.GetPbxGroups(loc);
        }
        
        public IPBXProxyInfo[] GetPBXProxyInfos(string location)
        {
            return lower.GetPBXProxyInfos(location);
        }

        public ICall get_call_by_handle(int user_handle, int call_handle)
        {
            try
            {
                return get_call(user_handle, call_handle);
            }
            catch (System.Exception ex)
            {
                // Failures are logged as warnings and rethrown.
                if (null != lower) lower.WriteEventLog("upper_get_call_by_handle: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public IUser get_user_by_handle(int handle)
        {
            try
            {
                return list_users.get_user_by_handle(handle);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_get_user_by_handle: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public IUser GetUserByGuid(string guid)
        {
            try
            {
                if (string.IsNullOrEmpty(guid)) return null;
                return lower.GetUserByGuid(guid);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("GetUserByGuid: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public ICollection get_user_collection()
        {
            try
            {
                return list_users.get_user_collection();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("upper_get_user_coll: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public IRedialEntry[] RedialList_GetEntries()
        {
            try
            {
                return redial.GetEntries();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("RedialList_GetEntries: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public IRedialEntry RedialList_GetHead()
        {
            try
            {
                return redial.GetHead();
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("RedialList_GetHead: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                throw ex;
            }
        }

        public int conf_count_calls(string confId)
        {
            return list_confs.count_calls(confId);
        }

        public Hashtable groups_get()
        {
            return groups;
        }

        public object QueryInfo(IQueryInfo info)
        {
            string s = null;
            switch (info)
            {
                case IQueryInfo.CurrentRootIPAddress:
                    if (null == lower) return null;
                    return lower.ip;

                case IQueryInfo.IsStandbyActive:
                    // Boolean answers are returned as the strings 'True' or 'False'; unknown
                    // queries give null.
                    bool res = RootProxyStandbyMonitor.IsActive();
                    return res.ToString();

                case IQueryInfo.HasStandbyConfig:
                    s = ConfigGetValue("standby-url") as string;
                    return (!string.IsNullOrEmpty(s)).ToString();
            }
            return null;
        }


        // ldap lookup event functions, from ILdapGui

        public void LdapGuiOnSearchResponse(object ctx, object userState)
        {
            // Two kinds of request end here: call lookups carry an UpperReverseLookupContext, and
            // number lookups carry an AppReverseLookupContext or some other state.
            UpperReverseLookupContext luCtx = userState as UpperReverseLookupContext;
            if (null != luCtx)
            {
                Call call = get_call_by_handle(luCtx.user, luCtx.call) as Call;
                // The call may have ended while LDAP was searching; its answer is then dropped.
                if (null == call) return;
                int index;
                if (!ldap.IsReverseLookupMatching(swConfig.ldapConfig, luCtx.lookupNumber, ctx, out index))
                {
                    // we got some 'wildcard' result
                    return;
                }
                // The display text comes from the entry at the matching index; the response is
                // rewound before the GUI reads it again.
                call.display = ldap.CalcDisplayFromReverseLookupResponse(swConfig.ldapConfig, ctx, index);
                ldap.RewindResponse(ctx);
                gui.GuiUpdateCall(call, ldap, swConfig.ldapConfig, ctx);
            }
            else
            {
                AppReverseLookupContext appLuCtx = userState as AppReverseLookupContext;
                // The GUI first receives the raw response, with a null user context when the state
                // is not an AppReverseLookupContext.
                gui.GuiDirectoryReverseLookupForNumberResult(
                    (null != appLuCtx) ? appLuCtx.userContext : null, ldap, ctx, swConfig.ldapConfig);
                if (null != appLuCtx)
                {
                    // Rewound after the GUI's read, so the same response can be scanned again for
                    // the match test.
                    ldap.RewindResponse(ctx);
                    int index;
                    if (!ldap.IsReverseLookupMatching(swConfig.ldapConfig, appLuCtx.lookupNumber, ctx, out index))
                    {
                        // We got some 'wildcard' result
                        return;
                    }
                    string result = ldap.CalcDisplayFromReverseLookupResponse(swConfig.ldapConfig, ctx, index);
                    gui.GuiDirectoryReverseLookupForNumberResult(appLuCtx.userContext, result);
                }
            }
        }

        public void LdapGuiLogWarning(string info, System.Exception exc)
        {
            if (null != gui) gui.GuiLogWarning(info, exc);
        }

        /// <summary>
        /// Response errors are ignored.
        /// </summary>
        public void LdapGuiResponseError(string info, ILdapResponseCode resultCode)
        {
        }



        // regexp


        public string UserGetDepartmentByRegex(string inputName, string inputDisplay, ref string outName, ref string outDisplay)
        {
            try
            {
                // Without department regex rules the result is null, and the ref outputs stay as
                // passed in.
                if (null == swConfig.regexDepartment) return null;
                return swConfig.regexDepartment.UserGetDepartmentByRegex(inputName, inputDisplay, ref outName, ref outDisplay);
            }
            catch (System.Exception ex)
            {
                if (null != lower) lower.WriteEventLog("UserGetDepartmentFromLongName: exception=" + ex.Message.ToString(), System.Diagnostics.EventLogEntryType.Error);
                ExceptionOccurred("UserGetDepartmentFromLongName", ex);
                return null;
            }
        }


        // ***************************************** callbacks pelvovo.pbx.com

        private void UserHandler(pelvovo.pbx.com.pelvovo.www.UserInfo u)
        {
            // Updates without a common name or guid are ignored.
            if (null == u.cn || 0 >= u.cn.Length) return;
            if (null == u.guid || 0 >= u.guid.Length) return;
            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("User cn=" + u.cn + " guid=" + u.guid + " cfg=" + u.cfg + " active=" + u.active + " state=" + u.state + " calls=" + u.channel + " alert=" + u.alert + " dn=" + u.dn + " e164=" + u.e164 + " h323=" + u.h323 + " loc=" + u.loc);
            }

            string s_grps = null;
            // The group list is joined only for the trace: groups A and B give 'A,B'.
            foreach (var grp in u.groups)
            {
                if (null != s_grps) s_grps += ",";
                s_grps += grp.group;
            }
            if (null != s_grps && Tracer.traceToBuf) Tracer.WriteLine("    groups: {0}", s_grps);

            int l_cnt = list_users.Count;
            // The user list creates and updates the User objects; comparing the count before and
            // after shows in the trace whether a user was added or removed.
            list_users.UserHandler(u, this);
            if (Tracer.traceToBuf && l_cnt != list_users.Count) Tracer.WriteLine("" + list_users.Count + " users in list");
        }

        /// <summary>
        /// Sorts the numbers of a call update into the ref slots by their type text. Unknown types
        /// are ignored, and a later number of the same type overwrites an earlier one. The slots
        /// are not reset, so callers pass them in as null. cause is reset to 0 and takes the value
        /// of the last 'cause' info.
        /// </summary>
        internal static void PeerLeg2Ct(pelvovo.pbx.com.pelvovo.www.CallInfo c,
            ref No peer, ref No leg2, ref No leg2orig, ref No ct, ref No xfer, ref No leg1, ref No thisNo, ref int cause)
        {
            cause = 0;

            foreach (pelvovo.pbx.com.pelvovo.www.No no1 in c.No)
            {
                if (null != no1.type && no1.type.Equals("peer")) peer = no1;
                else if (null != no1.type && no1.type.Equals("leg2")) leg2 = no1;
                else if (null != no1.type && no1.type.Equals("leg2orig")) leg2orig = no1;
                else if (null != no1.type && no1.type.Equals("ct")) ct = no1;
                else if (null != no1.type && no1.type.Equals("xfer")) xfer = no1;
                else if (null != no1.type && no1.type.Equals("this")) thisNo = no1;
                else if (null != no1.type && no1.type.Equals("leg1")) leg1 = no1;
            }

            if (null != c.info)
            {
                foreach (pelvovo.pbx.com.pelvovo.www.Info info in c.info)
                {
                    if (null != info.type && info.type.Equals("cause"))
                    {
                        cause = info.vali;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text of the first 'conf' info that has one, or null when there is none or no
        /// info at all.
        /// </summary>
        internal static string ConfId(pelvovo.pbx.com.pelvovo.www.CallInfo c)
        {
            if (null == c.info) return null;
            foreach (pelvovo.pbx.com.pelvovo.www.Info info in c.info)
            {
                if (null != info.type && info.type.Equals("conf")
                    && null != info.vals)
                {
                    return info.vals;
                }
            }
            return null;
        }

        private void CallHandler(pelvovo.pbx.com.pelvovo.www.CallInfo c)
        {

            No peer = null, leg2 = null, leg2orig = null, ct = null, xfer = null, leg1 = null, thisNo = null;
            int cause = 0;
            PeerLeg2Ct(c, ref peer, ref leg2, ref leg2orig, ref ct, ref xfer, ref leg1, ref thisNo, ref cause);

            if (Tracer.traceToBuf)
            {
                // state_text is indexed by the low four bits, guarded against values beyond its
                // length.
                Tracer.WriteLine("Call.Net-In={0} peer={1}:{2} leg2={3}:{4} leg2orig={5}:{6} ct={7}:{8} xfer={9}:{10} leg1={11}:{12} this={13}:{14} cn={15} dn={16} active={17} callstate={18} user={19} state={20}",
                    c.call,
                    (null != peer) ? peer.e164 : "", (null != peer) ? peer.h323 : "",
                    (null != leg2) ? leg2.e164 : "", (null != leg2) ? leg2.h323 : "",
                    (null != leg2orig) ? leg2orig.e164 : "", (null != leg2orig) ? leg2orig.h323 : "",
                    (null != ct) ? ct.e164 : "", (null != ct) ? ct.h323 : "",
                    (null != xfer) ? xfer.e164 : "", (null != xfer) ? xfer.h323 : "",
                    (null != leg1) ? leg1.e164 : "", (null != leg1) ? leg1.h323 : "",
                    (null != thisNo) ? thisNo.e164 : "", (null != thisNo) ? thisNo.h323 : "",
                    (null != peer) ? peer.cn : "", (null != peer) ? peer.dn : "",
                    c.active, ((c.state & 15) < Call.state_text.Length) ? Call.state_text[c.state & 15] : "unknown call state", c.user, c.state);
                if (null != c.info)
                {
                    foreach (pelvovo.pbx.com.pelvovo.www.Info info in c.info)
                    {
                        Tracer.WriteLine("    info: type={0} vali={1} vals={2}", info.type, info.vali, info.vals);
                    }
                }
                Tracer.WriteLine("    msg={0}", c.msg);
                Tracer.WriteLine("    reg={0}", c.reg);
            }

            // Updates are routed to the owning user by handle; a call for an unknown user is
            // dropped after a trace line.
            User user = list_users.get_user_by_handle(c.user);
            if (null != user)
            {
                user.CallHandler(c, this);
            }
            else
            {
                if (Tracer.traceToBuf) Tracer.WriteLine("No User found for call!");
            }

        }




        // ***************************************** callbacks others

        private void ExceptionOccurred(string info, System.Exception exc)
        {
            // Every layer reports its exceptions here; it needs gui to be set.
            gui.GuiLogException(info, exc);
        }

        private void NotifyOccurred(IPbxNotify notification, string info, System.Exception exc)
        {
            // Warnings go to the GUI's warning log; every other notification goes to GuiNotify
            // with its info text, and the exception is not passed on.
            switch (notification)
            {
                case IPbxNotify.Warning:
                    gui.GuiLogWarning(info, exc);
                    break;
                default:
                    gui.GuiNotify(notification, info);
                    break;
            }
        }

        private void InitializeCompleted(object e)
        {
            try
            {
                InitializeCompletedEventArgs args = e as InitializeCompletedEventArgs;
                // Any positive result counts as success; missing args count as 0, which is
                // failure. The echo watchdog starts only after a successful initialization.
                int result = (null != args) ? args.Result : 0;
                UpperInitializeContext c = (null != args) ? args.UserState as UpperInitializeContext : null;
                string info = (null != c) ? "User=\"" + c.name + "\"" : null;
                gui.GuiPbxSetupCompleted(result > 0, info);
                if (0 < result) EchoTimerStart();
            }
            catch
            {
                // A failure while reporting is itself reported as a failed setup.
                gui.GuiPbxSetupCompleted(false, "upper.InitializeCompleted");
            }
        }

        private void UserInitializeCompleted(object e)
        {
            // The args are cast directly, so a different type throws here, outside any try.
            int result = ((UserInitializeCompletedEventArgs)e).Result;
            object userCtx = null;
            UpperUserInitializeContext upperCtx = ((UserInitializeCompletedEventArgs)e).UserState as UpperUserInitializeContext;
            if (null != upperCtx)
            {
                userCtx = upperCtx.userContext;
            }

            // A positive result is stored as the user's handle, and the first operator user to
            // succeed becomes firstUserHandle until shutdown. The GUI is told the result either
            // way.
            if (0 < result && upperCtx != null)
            {
                list_users.set_user_handle(upperCtx.name, result);
                if (0 == firstUserHandle && upperCtx.isOperator) firstUserHandle = result;
                if (Tracer.traceToBuf) Tracer.WriteLine("User-Initialize: User={0},  Handle={1}, this.firstUserHandle={2}",
                    upperCtx.name, result, firstUserHandle);
            }
            gui.GuiPbxUserInitializeCompleted(result, userCtx);
        }

        private void PBXHttpAdminCompleted(System.Net.HttpStatusCode httpStatus, string response, string proxyIP, string proxyLoc, bool isMaster, object context)
        {            
            if (null != context)
            {
                // The types are compared exactly: only these two context classes receive HTTP
                // admin answers, and other contexts are ignored.
                if (context.GetType() == typeof(WqSetNightSwitchContext))
                {
                    WqSetNightSwitchContext ctx = context as WqSetNightSwitchContext;
                    if (null != ctx) ctx.PBXHttpAdminCompleted(httpStatus, response, proxyIP, proxyLoc, isMaster); 
                }
                else if (context.GetType() == typeof(SetPresenceContext))
                {
                    SetPresenceContext ctx = context as SetPresenceContext;
                    if (null != ctx) ctx.PBXHttpAdminCompleted(httpStatus, response, proxyIP, proxyLoc, isMaster);
                }
            }
        }

       
        private bool UpperConfigSearchXmlList(string list, string node, string attr, string value)
        {
            // List names are compared ignoring case; an unknown list gives false.
            if (0 == string.Compare("nosoap", list, true))
            {
                return SearchPbxNoSoapList(node, attr, value);
            }
            else if (0 == string.Compare("privacy", list, true))
            {
                return SearchPbxPrivacyList(node, attr, value);
            }
            else if (0 == string.Compare("lower-cache", list, true))
            {
                return SearchLowerCacheList(node, attr, value);
            }
            return false;
        }

        void UpperUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups)
        {
            gui.GuiUserDBUpdate(ip, location, user, action, oldGroups);
        }

        /// <summary>
        /// This completion and the other empty ones below are subscribed in PbxSetupAsync but carry
        /// nothing this class uses.
        /// </summary>
        private void EndCompleted(object e)
        {
        }

        private void UserConnectCompleted(object e)
        {
        }

        private void UserClearCompleted(object e)
        {
        }

        private void UserCallCompleted(object e)
        {
        }

        private void UserRedirectCompleted(object e)
        {
        }

        private void UserRerouteCompleted(object e)
        {
        }

        private void UserTransferCompleted(object e)
        {
        }

        private void UserMessageCompleted(object e)
        {
        }

        private void UserParkCompleted(object e)
        {
        }

        private void UserRetrieveCompleted(object e)
        {
        }

        private void UserPickupCompleted(object e)
        {
            UserPickupCompletedEventArgs ev = e as UserPickupCompletedEventArgs;
            // Missing args report 0 with a null user context.
            int result = (null != ev) ? ev.Result : 0;
            UpperContext ctx = (null != ev) ? ev.UserState as UpperContext : null;
            object userContext = (null != ctx) ? ctx.userContext : null;
            gui.GuiPbxUserPickupCompleted(result, userContext);
        }

        /// <summary>
        /// Number of failed license answers since the last shutdown; only the first one notifies
        /// and starts the retry timer.
        /// </summary>
        int licenseRetry = 0;
        /// <summary>
        /// Random number of the last license request, looked for in the answer.
        /// </summary>
        int randLic;
        /// <summary>
        /// Last license text given, reused by retries.
        /// </summary>
        private String licenseLast = null;
        private void LicenseCompleted(object e)
        {
            try
            {
                string licenseAnswer = ((LicenseCompletedEventArgs)e).Result;
                // The answer is accepted only if it contains the request's random number as
                // decimal text and passes dit. A null Result throws, and the exception is
                // swallowed with no state changed.
                if (-1 != licenseAnswer.IndexOf(randLic.ToString()) && dit(licenseAnswer))
                {
                    LicensePositive();
                }
                else
                {
                    LicenseError();
                }
            }
            catch
            {
            }
        }

        private void LicenseError()
        {
            // some kind of error: keep demo true
            demoMode = true;
            // Post-increment: the test sees 0 only on the first failure after a shutdown, so the
            // demo notice and the six-minute retry happen once, and later failures only count up.
            if (0 == licenseRetry++)
            {
                gui.GuiNotify(IPbxNotify.Limiter, string.Format("Demo, running {0}min.", demoTimer.Interval.TotalMinutes.ToString()));
                LicenseTimerStart();
            }
        }

        private void LicensePositive()
        {
            DemoTimerStop();
            LicenseTimerStop();
            demoMode = false;
            // The GUI gets, as text, the number of failed attempts before this success.
            gui.GuiNotify(IPbxNotify.LicOk, licenseRetry.ToString());
        }

        private void LicenseRetry()
        {
            // Retries only while a session is open and an operator user is initialized.
            if (null != lower && 0 != firstUserHandle)
            {
                PbxLicenseAsync(null);
            }
        }

        private void AdminResult(LowerResult result)
        {
            XmlDocument xmlDoc = null;

            // Only answers whose user state is an UpperContext are handled; anything else, or an
            // UpperContext with a state not listed below, is ignored.
            UpperContext upperCtx = result.userState as UpperContext;
            if (null == upperCtx) return;
            string str = (string)result.result;
            switch (upperCtx.state)
            {
                case UpperContext.State.REQUEST_FROM_QUERY_DIVERSION:
                    {
                        xmlDoc = new XmlDocument();
                        // The answer XML is parsed into diversions plus the user's name and long
                        // name, which go to the GUI with the caller's context.
                        xmlDoc.LoadXml(str);
                        // Unused parameters for callback
                        string name = null;
                        string longName = null;

                        Diversion[] list_div = AdminUtil.Read_Diversions_Et_Al(xmlDoc, ref name, ref longName);
                        gui.GuiAsyncQueryDiversionResult(upperCtx.userContext, list_div, name, longName);
                    }
                    break;

                case UpperContext.State.REQUEST_FROM_SET_NIGHTSWITCH:
                case UpperContext.State.REQUEST_FROM_QUERY_NIGHTSWITCH:                  
                    {                      
                        // The night-switch and group contexts derive from UpperContext, so the
                        // same object that sent the request goes on with its answer.
                        WqSetNightSwitchContext set_nightswitch_context = upperCtx as WqSetNightSwitchContext;
                        if (null != set_nightswitch_context)
                        {
                            set_nightswitch_context.AdminResult(str);
                        }
                    }
                    break;

                case UpperContext.State.REQUEST_FROM_JOINLEAVE_GROUP:
                    {
                        JoinLeaveGroupContext joinLeaveContext = upperCtx as JoinLeaveGroupContext;
                        if (null != joinLeaveContext)
                        {
                            joinLeaveContext.AdminResult(str);
                        }
                    }
                    break;
            }
        }

        // Build XML
        //<show-groups>            <!--Operation-->
        //   <user cn="18011">     <!--User-->
        //      <groups>           <!--(Pay-Load)-->
        //      </groups>
        //   </user>
        //</show>

        internal string PrepAdmin1Xml(string outerEl, string cn, string payloadEl, params object[] arg)
        {
            // Builds outer/user[@cn]/payload. The payload element and its attributes are added
            // only when payloadEl is non-empty, so arg may then be null, as in
            // JoinLeaveGroupAsync.
            var doc = new XmlDocument();
            var outer = doc.CreateNode(XmlNodeType.Element, outerEl, null);
            var user = doc.CreateNode(XmlNodeType.Element, "user", null);
            var payload = (!string.IsNullOrEmpty(payloadEl)) ? doc.CreateNode(XmlNodeType.Element, payloadEl, null) : null;
            var attr = doc.CreateAttribute("cn");
            attr.Value = cn;
            user.Attributes.Append(attr);
            outer.AppendChild(user);
            if (null != payload)
            {
                user.AppendChild(payload);

                // arg is read as key/value pairs, since the index moves once inside the body and
                // once in the for header: ('a', 1, 'b', null, 'c') sets a="1", skips b for its
                // null value and ignores the unpaired 'c'.
                for (int i = 0; i < arg.Length; i++)
                {
                    var key = arg[i++];
                    object val = null;
                    if (i < arg.Length) val = arg[i];
                    if (null != key && null != val)
                    {
                        attr = doc.CreateAttribute(key.ToString());
                        attr.Value = val.ToString();
                        payload.Attributes.Append(attr);
                    }
                }
            }
            // OuterXml writes empty elements in the short form, e.g. '<show><user cn="18011"
            // /></show>'.
            return outer.OuterXml;
        }

        //<add-attrib>
        //    <user cn="18011">
        //            <cd>
        //                <type type="cfu">
        //                    <ep e164="..."/>
        //                </type>
        //            </cd>
        //    </user>
        //</add-attrib>

        private string PrepAdmin2Xml(string outerEl, string cn, string payload1El, string attr1_1, object val1_1, string attr1_2, object val1_2, string payload2El, params object[] arg2)
        {
            // Builds outer/user[@cn]/payload1/payload2, with one or two attributes on payload1 and
            // the key/value pairs from arg2 on payload2.
            var doc = new XmlDocument();
            var outer = doc.CreateNode(XmlNodeType.Element, outerEl, null);
            var user = doc.CreateNode(XmlNodeType.Element, "user", null);
            var payload1 = doc.CreateNode(XmlNodeType.Element, payload1El, null);
            var payload2 = doc.CreateNode(XmlNodeType.Element, payload2El, null);
            var attr = doc.CreateAttribute("cn");
            attr.Value = cn;
            user.Attributes.Append(attr);
            outer.AppendChild(user);
            user.AppendChild(payload1);
            payload1.AppendChild(payload2);

            attr = doc.CreateAttribute(attr1_1);
            // val1_1 must not be null; attr1_2 is optional, and its value is read only when the
            // name is non-empty.
            attr.Value = val1_1.ToString();
            payload1.Attributes.Append(attr);
            if (!string.IsNullOrEmpty(attr1_2))
            {
                attr = doc.CreateAttribute(attr1_2);
                attr.Value = val1_2.ToString();
                payload1.Attributes.Append(attr);
            }
            // Same pairwise reading as in PrepAdmin1Xml: null keys or values are skipped, and an
            // unpaired last key is ignored.
            for (int i = 0; i < arg2.Length; i++)
            {
                var key = arg2[i++];
                object val = null;
                if (i < arg2.Length) val = arg2[i];
                if (null != key && null != val)
                {
                    attr = doc.CreateAttribute(key.ToString());
                    attr.Value = val.ToString();
                    payload2.Attributes.Append(attr);
                }
            }
            return outer.OuterXml;
        }

        private void EchoCompleted(object e)
        {
            try
            {
                // A positive echo answer rearms the watchdog by clearing the timeout flag and
                // restarting the 10 s timer; any other answer leaves the flag set, so the next
                // tick reports the session lost.
                int result = ((EchoCompletedEventArgs)e).Result;
                if (0 < result)
                {
                    EchoTimerStart();
                }
            }
            catch
            {
            }
        }

        private void FindUserResult(LowerResult lowerResult)
        {
            LowerFindUserResult findRes = lowerResult as LowerFindUserResult;
            UserInfo[] arr = (UserInfo[])findRes.result;
            if (null != arr)
            {
                // A single hit is passed on with the server's total and position; several hits are
                // reported one by one, numbered 0 to n-1, with the array length as total.
                if (1 == arr.Length)
                {
                    gui.GuiAsyncFindUserResult(findRes.userState, new User(arr[0], null), null, findRes.total, findRes.curZIndex);
                }
                else
                {
                    int cnt = 0;
                    foreach (UserInfo info in arr)
                    {
                        gui.GuiAsyncFindUserResult(findRes.userState, new User(info, null), null, arr.Length, cnt++);
                    }
                }
            }
        }


        private void SetMuteStatus(bool newStatus)
        {
            // Only transitions notify: false to true sends MuteStatuseToOn and true to false sends
            // MuteStatusToOff, while setting the same value again does nothing.
            bool isMute = (false == muteStatus) && newStatus;
            bool isUnmute = muteStatus && !newStatus;
            if (isMute)
            {
                muteStatus = true;
                if (null != gui)
                {
                    gui.GuiNotify(IPbxNotify.MuteStatuseToOn, null);
                }
            }
            else if (isUnmute)
            {
                muteStatus = false;
                if (null != gui)
                {
                    gui.GuiNotify(IPbxNotify.MuteStatusToOff, null);
                }
            }
        }

        internal void GuiRemoveCall(ICall call)
        {
            // Removing a muted call ends the mute state.
            if (call.IsMicOff) SetMuteStatus(false);
            if (null != gui)
            {
                gui.GuiRemoveCall(call);
            }
        }

        private void LocationUrlCompleted(object e)
        {
        }

        private void UserHoldCompleted(object e)
        {
        }

        private void VersionCompleted(object e)
        {
            VersionCompletedEventArgs ev = e as VersionCompletedEventArgs;
            if (null != ev)
            {
                gui.GuiVersionCompleted(ev.FirmwareVersion, ev.GatekeeperID, ev.Location, ev.SerialNumber, ev.Result);
            }
        }

        private void UserLocalNumCompleted(object e)
        {
            UserLocalNumCompletedEventArgs ev = e as UserLocalNumCompletedEventArgs;
            if (null != ev)
            {
                UpperContext ctx = ev.UserState as UpperContext;
                gui.GuiPbxUserLocalNumCompleted(ev.Result, (null != ctx) ? ctx.userContext : null);
            }
        }

        private void GetCallsResult(LowerResult result)
        {
            CallInfo[] infos = (CallInfo[])result.result;
            if (null != infos)
            {
                Call[] pbxCalls = new Call[infos.Length];
                int cnt = 0;
                foreach (CallInfo info in infos)
                {
                    // Bit 0x80 of the state marks the call as not outbound: state 0x85 is inbound,
                    // 0x05 outbound.
                    pbxCalls[cnt] = new Call(info, true);
                    pbxCalls[cnt].outbound = (0 >= (0x80 & info.state));
                    ++cnt;
                }
                UpperContext ctx = result.userState as UpperContext;
                gui.GuiAsyncGetCallsResult((null != ctx) ? ctx.userContext : null, pbxCalls);
            }
        }

        private void UpdateLocationProxy(string url, string location, bool isNewProxy, string error, bool removed, bool noSoap, bool isRoot)
        {
            string changeInfo = (isNewProxy) ? "New" : "Update";
            if (removed) changeInfo = "Removed";
            string info = string.Format("{0} Location: loc='{1}', url={2}", changeInfo, location, url);
            if (null != error) info += " error=" + error;
            if (Tracer.traceToBuf) Tracer.WriteLine(info);
            Regex r = new Regex(@"((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>[^/]*)");
            Match m = r.Match(url);
            if (null != m && m.Success)
            {
                url = m.Result("${IP}");
            }
            gui.GuiUpdateLocationProxy(url, location, isNewProxy, noSoap, error, removed, isRoot);
        }

        internal bool SearchPbxNoSoapList(string node, string attr, string value)
        {
            // Each of these searches gives false when no configuration object exists.
            return (null != swConfig && swConfig.SearchPbxNoSoapList(node, attr, value));
        }

        internal bool SearchPbxPrivacyList(string node, string attr, string value)
        {
           return (null != swConfig && swConfig.SearchPbxPrivacyList(node, attr, value));
        }

        internal bool SearchLowerCacheList(string node, string attr, string value)
        {
            return (null != swConfig && swConfig.SearchLowerCacheList(node, attr, value));
        }

    }
}
