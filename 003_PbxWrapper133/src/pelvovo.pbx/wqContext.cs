/*
 * Talks to the PBX admin interface through chains of asynchronous requests. Each reply arrives in
 * AdminResult or PBXHttpAdminCompleted and is routed by a field that the preceding Request_ method
 * set. WqSetNightSwitchContext reads the wq user object and its cfu diversion, then the bool
 * pseudo object and its live state, and reports the collected WqConfig to the gui. In set mode it
 * also moves the diversion and submits the bool object when it differs from the wanted
 * configuration, retrying a failed submit at the configuration master or the master PBX.
 * JoinLeaveGroupContext reads a user's groups and submits the whole group list with one group
 * added or removed.
 */
using pelvovo.util;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace pelvovo.pbx
{
    /// <summary>
    /// If an associated WQ name has been defined for a class deriving from UpperContext, 
    /// this context queries and sets the night switch of the WQ.
    /// </summary>
    internal class WqSetNightSwitchContext : UpperContext
    {
        /// <summary>
        /// Which request is outstanding. Each Request_ method sets it before sending, so the reply
        /// handlers know how to parse the answer.
        /// </summary>
        internal enum SetBoolState 
        {
            QUERY_WQ_OBJECT,
            QUERY_BOOL_OBJECT_CFG,
            QUERY_BOOL_OBJECT_STATE,
            SUBMIT_BOOL_OBJECT
        }

        /// <summary>
        /// Bool object as read from the PBX, or built fresh when none exists. CalcSubmitUrl reads
        /// it, so it must be set before any submit.
        /// </summary>
        private ConfigUser pbxObject = null;
        private WqConfig wqConfig;
        private WqSetNightSwitchContext.SetBoolState setBoolState;

        private Upper upper;
        /// <summary>
        /// The loc and node of the wq user, taken from Response_QueryWqObjectCfg. The loc addresses
        /// later requests, and both values are copied into the submitted bool object.
        /// </summary>
        private string locIn;
        private string nodeIn;
        /// <summary>
        /// Limits the LDAP retry at the configuration master to one per context.
        /// </summary>
        private bool retriedAtConfigMaster = false;
        /// <summary>
        /// Per-context limit passed to Tracer.ThrottleContextAccess to cap trace output.
        /// </summary>
        private int maxTrace = 20;

        /// <summary>
        /// Set mode. Clears the query results and live-state flags on the caller's WqConfig so
        /// values from an earlier run don't survive, and starts at the state the caller chooses.
        /// </summary>
        public WqSetNightSwitchContext(Upper upper, WqConfig wqConfig, WqSetNightSwitchContext.SetBoolState setBoolState, object context)
            : base(context, State.REQUEST_FROM_SET_NIGHTSWITCH)
        {
            this.upper = upper;

            wqConfig.queryResult.clear();
            wqConfig.volatileBoolState = wqConfig.volatileBoolStateSpecified = false;
            this.wqConfig = wqConfig;
            this.setBoolState = setBoolState;
        }

        /// <summary>
        /// Query mode. A fresh WqConfig carries only the wq name and IBoolState.Auto, and the chain
        /// starts with the wq object query.
        /// </summary>
        public WqSetNightSwitchContext(Upper upper, string wqName, bool stateOnly, object context)
            : base(context, State.REQUEST_FROM_QUERY_NIGHTSWITCH)
        {
            this.upper = upper;
            wqConfig = new WqConfig(null, wqName, null, IBoolState.Auto, null, true);
            wqConfig.queryResult.stateOnly = stateOnly;
            this.setBoolState = WqSetNightSwitchContext.SetBoolState.QUERY_WQ_OBJECT;
        }

        /// <summary>
        /// SUBMIT_BOOL_OBJECT has no case here; submit replies are handled in
        /// PBXHttpAdminCompleted.
        /// </summary>
        internal void AdminResult(String xml)
        {
            switch (this.setBoolState)
            {
                case WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_CFG:
                    this.Response_QueryBoolObjectCfg(xml);
                    break;
                case WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_STATE:
                    this.Response_QueryBoolObjectState(xml);
                    break;
                case WqSetNightSwitchContext.SetBoolState.QUERY_WQ_OBJECT:
                    this.Response_QueryWqObjectCfg(xml);
                    break;
            }
        }

        /// <summary>
        /// Sets the state before sending so that the reply is routed to
        /// Response_QueryBoolObjectCfg. locIn is null unless Response_QueryWqObjectCfg found a loc.
        /// </summary>
        internal void Request_QueryBoolObjectCfg()
        {
            this.setBoolState = WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_CFG;
            string url = this.upper.PrepAdmin1Xml("show", this.wqConfig.ComposeNameForBoolObject(), null, null);
            this.upper.lower.AdminAsync(url, this.locIn, this);
        }

        /// <summary>
        /// Parses the first show/user element into pbxObject and compares its bool pseudo with
        /// wqConfig, setting hasBoolDifference. In set mode a difference triggers a submit and the
        /// method returns. Otherwise it records isBoolFound, copies the PBX values into wqConfig in
        /// query mode, and then either reports or moves on to the live-state query.
        /// </summary>
        private void Response_QueryBoolObjectCfg(String xml)
        {
            ConfigBool queryBool = null;
            this.wqConfig.queryResult.hasBoolDifference = false;

            if (!String.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                XmlNodeList lshow = doc.SelectNodes("//show/user");
                XmlNode user = (null != lshow) ? lshow[0] : null;
                if (null != user)
                {
                    this.pbxObject = new ConfigUser();
                    this.pbxObject.FromXmlNode(user);
                    queryBool = this.pbxObject.configPseudo as ConfigBool;
                }
            }

            {
                // A map list counts as valid when it is non-null and non-empty. oneMapIsInvalid is
                // true when exactly one side is valid. Example: two maps on the PBX and none in
                // wqConfig gives true, while both empty gives false.
                bool queryMapsHasValidValues = (null != queryBool) && queryBool.maps != null && queryBool.maps.Length > 0;
                bool wqMapsHasValidValues = this.wqConfig.maps != null && this.wqConfig.maps.Length > 0;
                bool bothMapsHaveValidValues = queryMapsHasValidValues && wqMapsHasValidValues;
                bool oneMapIsInvalid = !bothMapsHaveValidValues && (queryMapsHasValidValues || wqMapsHasValidValues);

                if (null != queryBool)
                {
                    // Normalizes BoolMan: empty, non-numeric or greater than 2 becomes "0".
                    // Example: "5" becomes "0" and "1" stays. This keeps the later int.Parse in
                    // query mode from failing.
                    bool badBoolMan = false;
                    int boolMan = 0;
                    if (String.IsNullOrEmpty(queryBool.BoolMan))
                    {
                        badBoolMan = true;
                    } 
                    else
                    {
                        try 
                        { 
                            boolMan = int.Parse(queryBool.BoolMan); 
                        }
                        catch 
                        { 
                            badBoolMan=true; 
                        }
                        if (boolMan > 2) 
                        {
                            badBoolMan = true;
                        }
                    }
                    if (badBoolMan) 
                    {
                        queryBool.BoolMan = 0.ToString();
                    }
                }
                // The checks run in order and stop at the first that applies: no bool object, maps
                // on one side only, different map counts, then BoolMan against the numeric value
                // of boolState, then the maps field by field.
                if (null == queryBool)
                {
                    this.wqConfig.queryResult.hasBoolDifference = true;
                }
                else if (oneMapIsInvalid)
                {
                    this.wqConfig.queryResult.hasBoolDifference = true;
                }
                else if (bothMapsHaveValidValues && (queryBool.maps.Length != this.wqConfig.maps.Length))
                {
                    this.wqConfig.queryResult.hasBoolDifference = true;
                }
                else 
                {
                    if (queryBool.BoolMan != null)
                    {
                        // boolState is compared as the text of its integer value; a state whose
                        // value is 1 is compared with "1".
                        if (0 != String.Compare(queryBool.BoolMan, ((int)this.wqConfig.boolState).ToString()))
                        {
                            this.wqConfig.queryResult.hasBoolDifference = true;
                        }
                    }
                    if (bothMapsHaveValidValues && queryBool.maps.Length > 0 && this.wqConfig.maps.Length > 0)
                    {
                        // Maps are compared by position, so the same entries in a different order
                        // count as a difference. Indexing wqConfig.maps stays in range because
                        // this branch is only reached when both lengths are equal. The loop stops
                        // at the first difference.
                        for (int i = 0; !this.wqConfig.queryResult.hasBoolDifference && (i < queryBool.maps.Length); i++)
                        {
                            if (0 != String.Compare(queryBool.maps[i].tmDays, this.wqConfig.maps[i].tmDays))
                            {
                                this.wqConfig.queryResult.hasBoolDifference = true;
                            }
                            else
                            if (0 != String.Compare(queryBool.maps[i].tmStart_h, this.wqConfig.maps[i].tmStart_h))
                            {
                                this.wqConfig.queryResult.hasBoolDifference = true;
                            }
                            else
                            if (0 != String.Compare(queryBool.maps[i].tmStart_m, this.wqConfig.maps[i].tmStart_m))
                            {
                                this.wqConfig.queryResult.hasBoolDifference = true;
                            }
                            else
                            if (0 != String.Compare(queryBool.maps[i].tmEnd_h, this.wqConfig.maps[i].tmEnd_h))
                            {
                                this.wqConfig.queryResult.hasBoolDifference = true;
                            }
                            else
                            if (0 != String.Compare(queryBool.maps[i].tmEnd_m, this.wqConfig.maps[i].tmEnd_m))
                            {
                                this.wqConfig.queryResult.hasBoolDifference = true;
                            }
                        }
                    }
                }
            }

            // Only set mode submits. Without an existing user or bool pseudo, a new object named
            // by ComposeNameForBoolObject is built. The wanted maps and state, plus the wq user's
            // loc and node, are then copied into it.
            if (this.wqConfig.queryResult.hasBoolDifference && State.REQUEST_FROM_SET_NIGHTSWITCH == this.state)
            {
                ConfigUser user = (null != this.pbxObject) ? this.pbxObject : null;
                if (null == this.pbxObject || null == queryBool)
                {
                    user = this.pbxObject = new ConfigUser();
                    this.pbxObject.configPseudo = queryBool = new ConfigBool();
                    user.userCn = this.wqConfig.ComposeNameForBoolObject();
                }
                if (null != user && null != this.upper.lower)
                {
                    user.userNode = this.nodeIn;
                    user.userLoc = this.locIn;
                    queryBool.maps = this.wqConfig.maps;
                    queryBool.BoolMan = ((int)this.wqConfig.boolState).ToString();
                    string submitUrl = this.CalcSubmitUrl();
                    if (null != submitUrl)
                    {
                        this.TraceWqConfig("Set Bool", this.wqConfig);
                        // The submit reply arrives in PBXHttpAdminCompleted, which on success
                        // continues with the live-state query; returning here skips the reporting
                        // below.
                        this.setBoolState = WqSetNightSwitchContext.SetBoolState.SUBMIT_BOOL_OBJECT;
                        submitUrl = "/ADMIN/mod_cmd_login.xml?cmd=submit-object" + submitUrl;
                        this.upper.lower.PbxHTTPAdmin(this.locIn, submitUrl, this);
                        return;
                    }
                }
            }


            this.wqConfig.queryResult.isBoolFound = !(null == queryBool);

            // Query mode copies the PBX's maps and state into wqConfig so the gui receives them.
            switch (this.state)
            {
                case UpperContext.State.REQUEST_FROM_QUERY_NIGHTSWITCH:
                    {
                        if (null != queryBool)
                        {
                            this.wqConfig.maps = queryBool.maps;
                            if (!String.IsNullOrEmpty(queryBool.BoolMan))
                            {
                                this.wqConfig.boolState = (IBoolState)int.Parse(queryBool.BoolMan);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // Without a bool object there is no live state to read, so the result is reported at
            // once; otherwise Response_QueryBoolObjectState reports it.
            if (!this.wqConfig.queryResult.isBoolFound)
            {
                this.TraceWqConfig("QueryBoolObjectStateResult:", this.wqConfig);
                this.upper.gui.GuiWqQueryNightSwitchResult(this.wqConfig, this.userContext);
            }
            else
            {
                this.Request_QueryBoolObjectState();
            }
        }

        /// <summary>
        /// The encoded bool object name is passed both as user-cn and as bool. The request goes
        /// through PbxHTTPAdmin, so its reply arrives in PBXHttpAdminCompleted under
        /// QUERY_BOOL_OBJECT_STATE.
        /// </summary>
        internal void Request_QueryBoolObjectState()
        {
            string encBoolCn = this.wqConfig.ComposeNameForBoolObject();
            encBoolCn = System.Web.HttpUtility.UrlEncode(encBoolCn);
            string url = String.Format("/ADMIN/mod_cmd_login.xml?cmd=show&user-cn={0}&bool={1}", encBoolCn, encBoolCn);
            this.setBoolState = WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_STATE;
            this.upper.lower.PbxHTTPAdmin(this.locIn, url, this);
        }

        /// <summary>
        /// Reads the live state from the bool-state attribute of the bool object's pseudo element,
        /// falling back to the value attribute of a bool element with that name.
        /// volatileBoolStateSpecified tells whether either was present. The gui is notified in
        /// every case, including an empty reply.
        /// </summary>
        private void Response_QueryBoolObjectState(String xml)
        {
            string boolCn = null;
            if (!String.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                boolCn = this.wqConfig.ComposeNameForBoolObject();
                if (null != boolCn)
                {
                    string xpath = String.Format("//show/user[@cn='{0}']/pseudo", boolCn);
                    XmlNodeList lshow = doc.SelectNodes(xpath);
                    XmlNode pseudo = (null != lshow) ? lshow[0] : null;
                    XmlAttribute attr = (null != pseudo) ? pseudo.Attributes["bool-state"] : null;

                    if (null == attr)
                    {
                        xpath = String.Format("//show/bool[@name='{0}']", boolCn);
                        lshow = doc.SelectNodes(xpath);
                        pseudo = (null != lshow) ? lshow[0] : null;
                        attr = (null != pseudo) ? pseudo.Attributes["value"] : null;
                    }

                    this.wqConfig.volatileBoolStateSpecified = !(null == attr);
                    // bool.Parse accepts true or false in any letter case; other text throws.
                    this.wqConfig.volatileBoolState = (null != attr) ? bool.Parse(attr.Value) : false;
                }
            }
            this.TraceWqConfig("QueryBoolObjectStateResult:", this.wqConfig);
            this.upper.gui.GuiWqQueryNightSwitchResult(this.wqConfig, this.userContext);
        }

        /// <summary>
        /// Writes nothing unless tracing to the buffer is on and the throttle for this context
        /// still permits it. Null strings are printed as empty.
        /// </summary>
        private void TraceWqConfig(string label, WqConfig wq)
        {
            bool traceAccess = Tracer.traceToBuf;
            if (traceAccess) traceAccess = Tracer.ThrottleContextAccess(this.ToString(), this.maxTrace);
            if (!traceAccess) return;

            Tracer.WriteLine("{0} wq={1}-{2}", label, null != wq.wqIndex ? wq.wqIndex : "", wq.wqName);
            Tracer.WriteLine("    div={0} boolState={1}", null != wq.divNightSwitch ? wq.divNightSwitch : "", (wq.boolState).ToString());
            Tracer.WriteLine("    volatileState={0} volatileStateSpecified={1}", wq.volatileBoolState, wq.volatileBoolStateSpecified);
            if (null != wq.maps && wq.maps.Length > 0)
            {
                foreach (TimeMap map in wq.maps)
                {
                    Tracer.WriteLine("    days={0} start={1}:{2} end={3}:{4}", 
                        null != map.tmDays ? map.tmDays : "", 
                        null != map.tmStart_h ? map.tmStart_h : "", 
                        null != map.tmStart_m ? map.tmStart_m : "", 
                        null != map.tmEnd_h ? map.tmEnd_h : "", 
                        null != map.tmEnd_m ? map.tmEnd_m : "");
                }
            }
        }

        /// <summary>
        /// No location is known yet, so the request carries null for it.
        /// </summary>
        internal void Request_QueryWqObjectCfg()
        {
            string url = this.upper.PrepAdmin1Xml("show", this.wqConfig.wqName, null, null);
            this.upper.lower.AdminAsync(url, null, this);
        }

        /// <summary>
        /// From the wq user object, takes the e164 of the first ep of each cfu conditional
        /// diversion tied to the bool object; when there are several, the last one wins. It also
        /// takes the user's loc and node for later requests. found means a user element came back.
        /// </summary>
        private void Response_QueryWqObjectCfg(String xml)
        {
            bool found = false;
            string divNightSwitch = null;
            string boolCn = null;
            if (!String.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                boolCn = this.wqConfig.ComposeNameForBoolObject();
                if (null != boolCn)
                {
                    XmlAttribute attr = null;
                    string xpath = String.Format("//show/user/cd[@bool='{0}']", boolCn);
                    XmlNodeList lshow = doc.SelectNodes(xpath);
                    foreach (XmlNode conditionalDiv in lshow)
                    {
                        attr = conditionalDiv.Attributes["type"];
                        if ("cfu".Equals(attr.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            lshow = conditionalDiv.SelectNodes("./ep");
                            XmlNode ep = (null != lshow) ? lshow[0] : null;
                            attr = (null != ep) ? ep.Attributes["e164"] : null;
                            divNightSwitch = (null != attr) ? attr.Value : null;
                        }
                    }
                    lshow = doc.SelectNodes("//show/user");
                    XmlNode user = (null != lshow) ? lshow[0] : null;
                    found = (null != user);
                    attr = (null != user) ? user.Attributes["loc"] : null;
                    this.locIn = (null != attr) ? attr.Value : null;
                    attr = (null != user) ? user.Attributes["node"] : null;
                    this.nodeIn = (null != attr) ? attr.Value : null;
                }
            }

            // In set mode a changed diversion is moved: the one on the PBX is deleted and the
            // wanted one is added. Example: the PBX has 100 and the config wants 200, so cfu 100
            // is deleted and cfu 200 added; if the config is empty, only the delete runs.
            // Afterwards wqConfig.divNightSwitch holds the value read from the PBX.
            if (divNightSwitch != this.wqConfig.divNightSwitch)
            {
                if (UpperContext.State.REQUEST_FROM_SET_NIGHTSWITCH == this.state)
                {
                    if (!String.IsNullOrEmpty(divNightSwitch))
                    {
                        IDiversion div = this.upper.diversion_make("cfu", divNightSwitch, boolCn);
                        this.upper.UserDiversionDelete(div, this.wqConfig.wqName, this.locIn);
                    }
                    if (!String.IsNullOrEmpty(this.wqConfig.divNightSwitch))
                    {
                        IDiversion div = this.upper.diversion_make("cfu", this.wqConfig.divNightSwitch, boolCn);
                        this.upper.UserDiversionAdd(div, this.wqConfig.wqName, this.locIn);
                    }
                }
                this.wqConfig.divNightSwitch = divNightSwitch;
            }
            // Without a wq user there is nothing more to read, so the result goes to the gui with
            // isWqFound left unset.
            if (found)
            {
                this.wqConfig.queryResult.isWqFound = true;
                this.Request_QueryBoolObjectCfg();
            }
            else
            { 
                this.upper.gui.GuiWqQueryNightSwitchResult(this.wqConfig, this.userContext);
            }
        }

        /// <summary>
        /// The set path starts with the same read as the query path; the constructor's state
        /// decides whether later steps write.
        /// </summary>
        internal void Request_SetWqObjectCfg()
        {
            this.Request_QueryWqObjectCfg();
        }

        /// <summary>
        /// Receives replies to PbxHTTPAdmin requests. For the live-state query it parses the state;
        /// anything else is treated as a submit reply. There, an error attribute leads to
        /// HandleSubmitError, and no error leads to reading the live state. httpStatus is only
        /// traced, a null response is ignored, and any exception is swallowed, so a failure ends
        /// the chain without a gui report.
        /// </summary>
        internal void PBXHttpAdminCompleted(HttpStatusCode httpStatus, string response, String proxyIP, String proxyLoc, bool isMaster)
        {
            try
            {
                bool traceAccess = Tracer.traceToBuf;
                if (traceAccess) traceAccess = Tracer.ThrottleContextAccess(this.ToString(), this.maxTrace);
                if (traceAccess)
                {
                    Tracer.WriteLine("WqContext.PBXHttpAdminCompleted: setBoolState={0} state={1}", this.setBoolState, this.state);
                    Tracer.WriteLine("\t\tStatus={0}/{1}, ip={2}, loc={3}, isMaster={4}", (int)httpStatus, httpStatus.ToString(), proxyIP, proxyLoc, isMaster.ToString());
                    Tracer.WriteLine("\t\tcontent={0}", null != response ? response : "");
                }

                if (response != null)
                {
                    switch (this.setBoolState)
                    {
                        case WqSetNightSwitchContext.SetBoolState.QUERY_BOOL_OBJECT_STATE:
                            this.Response_QueryBoolObjectState(response);
                            break;
                        default:
                            {
                                bool abort = false;

                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml(response);
                                // abort is true only when the error sits on the user element; an
                                // error on show itself leaves it false.
                                XmlNodeList nodeList = doc.SelectNodes("/show/user[@error]");
                                abort = (null != nodeList && nodeList.Count > 0);
                                if (null == nodeList || nodeList.Count <= 0)
                                {
                                    // Falls back to an error on the show element itself.
                                    nodeList = doc.SelectNodes("/show[@error]");
                                }

                                XmlNode node = (null != nodeList) ? nodeList[0] : null;
                                XmlAttribute attr = (null != node) ? node.Attributes["error"] : null;
                                string error = (null != attr) ? attr.Value : null;

                                if (null != error)
                                {
                                    this.HandleSubmitError(traceAccess, error, abort, isMaster);
                                }
                                else
                                {
                                    // With no error attribute, the chain goes on to read the live
                                    // state, whose handler reports to the gui.
                                    this.Request_QueryBoolObjectState();
                                }
                            }
                            break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Tries three things in order. First, an LDAP error resubmits once at the configuration
        /// master, when one exists and hasn't been tried yet. Second, an error on the user element
        /// is logged as a warning. Third, a reply from a non-master PBX resubmits at the master. A
        /// show-level error from the master ends silently. Example: a second LDAP error falls
        /// through to the later branches.
        /// </summary>
        private void HandleSubmitError(bool traceAccess, string error, bool abort, bool isMaster)
        {
            if (traceAccess)
            {
                Tracer.WriteLine("Submit Bool: error='{0}'", error);
            }

            bool ldapError = error.Contains("LDAP");
            if (ldapError && !this.retriedAtConfigMaster && this.upper.lower.HasConfigurationMaster())
            {
                string submitUrl = this.CalcSubmitUrl();
                if (null != submitUrl)
                {
                    if (traceAccess)
                    {
                        Tracer.WriteLine("Submit Bool: Retrying at configuration master");
                    }
                    this.retriedAtConfigMaster = true;
                    this.TraceWqConfig("Set Bool", this.wqConfig);
                    submitUrl = "/ADMIN/mod_cmd_login.xml?cmd=submit-object" + submitUrl;
                    // The retry reply comes back to PBXHttpAdminCompleted in the same state, so a
                    // further error is handled again with the retry flag now set.
                    this.upper.lower.PbxHTTPAdminConfigurationMaster(submitUrl, this);
                }
            }
            else if (abort)
            {
                string msg = String.Format(ResMan.GetString("strFormatNightSwitchSubmitFailed"), error);
                this.upper.gui.GuiLogWarning(msg, null);
            }
            else
            if (!isMaster)
            {
                string submitUrl = this.CalcSubmitUrl();
                if (null != submitUrl)
                {
                    if (traceAccess)
                    {
                        Tracer.WriteLine("Submit Bool: Retrying at master PBX.");
                    }
                    this.TraceWqConfig("Set Bool", this.wqConfig);
                    submitUrl = "/ADMIN/mod_cmd_login.xml?cmd=submit-object" + submitUrl;
                    // When this returns false, only a trace line is written, and no further
                    // request or gui report follows.
                    bool masterFound = this.upper.lower.PbxHTTPAdminMaster(submitUrl, this);
                    if (!masterFound)
                    {
                        if (traceAccess)
                        {
                            Tracer.WriteLine("Submit Bool: Sorry, no master PBX.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The result is "&amp;pseudo=bool", then the pbxObject fields, then "&amp;save=OK"; it is
        /// null when no wq name is set. The bool object name is passed as the cn fallback, used
        /// only when pbxObject has no userCn.
        /// </summary>
        String CalcSubmitUrl()
        {
            if (null != this.wqConfig && !String.IsNullOrEmpty(this.wqConfig.wqName))
            {
                String urlOptions = "&pseudo=bool";
                urlOptions += this.pbxObject.CalcSubmitURL(this.wqConfig.ComposeNameForBoolObject());
                urlOptions += "&save=OK";
                return urlOptions;
            }
            return null;
        }
    }

    /// <summary>
    /// Reads a user's groups, then submits the whole list with the requested group added or
    /// removed. inGuid and inLoc come from the query and address the submit.
    /// </summary>
    internal class JoinLeaveGroupContext : UpperContext
    {
        Upper upper;
        JoinLeaveGroupOperation operation;
        Request request;
        string cn;
        string group;
        bool active;
        string inGuid;
        string inLoc;

        private enum Request
        {
            Unknown,
            Query,
            Write
        };

        /// <summary>
        /// Starts in Query; request becomes Write once the submit is sent.
        /// </summary>
        public JoinLeaveGroupContext(Upper upper, JoinLeaveGroupOperation operation, string cn, string group, bool active, object context) : base(context, State.REQUEST_FROM_JOINLEAVE_GROUP)
        {
            this.upper = upper;
            this.operation = operation;
            this.cn = cn;
            this.group = group;
            this.active = active;
            request = Request.Query;
        }

        /// <summary>
        /// Only query replies are handled; replies that arrive while request is Write have no case
        /// and are ignored.
        /// </summary>
        internal void AdminResult(string xml)
        {
            switch (request)
            {
                case Request.Query:
                    Response_QueryGroups(xml);
                    break;
            }
        }

        private void Response_QueryGroups(String xml)
        {
            Group[] groups = null;
            Group skipGroup = null;
            if (!String.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                XmlNodeList lshow = null;
                // A reply without a user of this cn ends the operation without a submit.
                lshow = doc.SelectNodes(string.Format("//show/user[@cn='{0}']", cn));
                if (lshow == null || lshow.Count < 1)
                {
                    return; // result invalid
                }
                XmlAttribute attr = lshow[0].Attributes != null ? lshow[0].Attributes["guid"] : null;
                inGuid = attr != null ? attr.Value : null;
                attr = lshow[0].Attributes != null ? lshow[0].Attributes["loc"] : null;
                inLoc = attr != null ? attr.Value : null;

                switch (this.operation)
                {
                    case JoinLeaveGroupOperation.Join:
                    case JoinLeaveGroupOperation.Leave:
                            {
                                if (!string.IsNullOrEmpty(this.group))
                                {
                                    // Each grp element becomes a Group with a name, a dyn and an
                                    // active flag; active means mode equals "active", ignoring
                                    // case.
                                    lshow = doc.SelectNodes("//show/user/grp");
                                    if (null != lshow && lshow.Count > 0)
                                    {
                                        attr = null;
                                        groups = new Group[lshow.Count];
                                        int groupCnt = 0;

                                        foreach (XmlNode xmlGroup in lshow)
                                        {
                                            groups[groupCnt] = new Group();
                                            attr = xmlGroup.Attributes != null ? xmlGroup.Attributes["name"] : null;
                                            groups[groupCnt].name = attr != null ? attr.Value : null;
                                            attr = xmlGroup.Attributes["mode"];
                                            groups[groupCnt].active = attr != null ? 0 == String.Compare("active", attr.Value, true) : false;
                                            attr = xmlGroup.Attributes != null ? xmlGroup.Attributes["dyn"] : null;
                                            groups[groupCnt].dyn = attr != null ? attr.Value : null;
                                            groupCnt++;
                                        }
                                    }
                                }

                                // skipGroup is the first group whose name matches the requested
                                // one, ignoring case.
                                if (groups != null)
                                {
                                    foreach (Group g in groups)
                                    {
                                        if (String.Compare(g.name, group, true) == 0)
                                        {
                                            skipGroup = g;
                                            break;
                                        }
                                    }
                                }
                            }
                        break;
                }

                {
                    String urlOptions = null;
                    // Join submits only when the group isn't there yet, and Leave only when it is.
                    // Otherwise urlOptions stays null and nothing is sent.
                    switch (operation)
                    {
                        case JoinLeaveGroupOperation.Join:
                            if (skipGroup == null)
                            {
                                urlOptions = CalcSubmitUrl(groups, skipGroup, group, active);
                            }
                            break;
                        case JoinLeaveGroupOperation.Leave:
                            if (skipGroup != null)
                            {
                                urlOptions = CalcSubmitUrl(groups, skipGroup, null, false);
                            }
                            break;
                    }

                    // A submit also needs the user's guid. Example result:
                    // /ADMIN/mod_cmd_login.xml?cmd=submit-groups&guid=G followed by the group
                    // list.
                    if (urlOptions != null && !string.IsNullOrEmpty(inGuid))
                    {
                        request = Request.Write;
                        urlOptions = "&guid=" + inGuid + urlOptions;
                        urlOptions = "/ADMIN/mod_cmd_login.xml?cmd=submit-groups" + urlOptions;
                        upper.lower.PbxHTTPAdmin(inLoc, urlOptions, this);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every group except skipGroup as a block of grp-name, an optional grp-active=on,
        /// grp-dyn and grp=. Then comes the added group with an empty dyn, then a fixed trailer.
        /// Leave works by leaving the matched group out. Example: groups A (active, no dyn) and B,
        /// with Leave B, give
        /// &amp;grp-name=A&amp;grp-active=on&amp;grp-dyn=&amp;grp=&amp;grp-name=&amp;grp-name=&amp;grp-dyn=&amp;grp-add=&amp;save=OK.
        /// </summary>
        private string CalcSubmitUrl(Group[] inGroups, Group skipGroup, string addGroupName, bool addGroupActive)
        {
            string urlOptions = null;
            if (inGroups != null)
            {
                foreach (Group xmlGroup in inGroups)
                {
                    if (skipGroup == null || 0 != String.Compare(xmlGroup.name, skipGroup.name, true))
                    {
                        if (!String.IsNullOrEmpty(xmlGroup.name))
                        {
                            urlOptions += "&grp-name=" + System.Web.HttpUtility.UrlEncode(xmlGroup.name);
                        }
                        if (xmlGroup.active) urlOptions += "&grp-active=on";
                        // A null dyn gives an empty value.
                        urlOptions += "&grp-dyn=" + xmlGroup.dyn;
                        urlOptions += "&grp=";
                    }
                }
            }
            if (!String.IsNullOrEmpty(addGroupName))
            {
                urlOptions += "&grp-name=" + System.Web.HttpUtility.UrlEncode(addGroupName);
                if (addGroupActive) urlOptions += "&grp-active=on";
                urlOptions += "&grp-dyn=";
                urlOptions += "&grp=";
            }
            urlOptions += "&grp-name=&grp-name=&grp-dyn=&grp-add=&save=OK";
            return urlOptions;
        }
    } // internal class JoinLeaveGroupContext : UpperContext

}
