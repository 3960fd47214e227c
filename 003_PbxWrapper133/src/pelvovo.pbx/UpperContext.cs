/*
 * Defines context objects that travel with asynchronous requests and carry the caller's
 * userContext, plus a State naming the request kind. Subclasses add the data that a given request
 * needs, such as a name, an operator flag, or a user, call and number for a reverse lookup.
 * SetPresenceContext drives a two-step HTTP exchange. Query asks the admin interface for the
 * user's current presences, PBXHttpAdminCompleted parses that response into currPresences, and
 * Apply then submits the new presence together with the kept ones before Clear drops them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using pelvovo.util;

namespace pelvovo.pbx
{
    internal class UpperContext
    {
        /// <summary>
        /// Names the kind of request a context belongs to; in this code only SetPresenceContext
        /// sets a value other than UNKNOWN.
        /// </summary>
        internal enum State
        {
            UNKNOWN,

            REQUEST_FROM_USER,

            REQUEST_FROM_QUERY_DIVERSION,

            REQUEST_FROM_SET_NIGHTSWITCH,

            REQUEST_FROM_QUERY_NIGHTSWITCH,

            REQUEST_FROM_JOINLEAVE_GROUP,

            REQUEST_FROM_SET_PRESENCE

        }

        /// <summary>
        /// Leaves the state at UNKNOWN; the initialize and lookup subclasses below all come through
        /// here.
        /// </summary>
        public UpperContext(object userContext)
        {
            this.state = UpperContext.State.UNKNOWN;
            this.userContext = userContext;
        }

        public UpperContext(object userContext, UpperContext.State state)
        {
            this.state = state;
            this.userContext = userContext;
        }

        /// <summary>
        /// The caller's own object, stored as given and never read or changed in this code.
        /// </summary>
        internal object userContext;

        internal State state;

    };

    /// <summary>
    /// Carries the name and operator flag of a user initialization, with state UNKNOWN.
    /// </summary>
    internal class UpperUserInitializeContext : UpperContext
    {
        public UpperUserInitializeContext(bool isOperator, string name, object userContext) : base(userContext) {
            this.isOperator = isOperator;
            this.name = name;
        }

        internal string name;

        internal bool isOperator;

    }

    internal class UpperInitializeContext : UpperContext
    {
        public UpperInitializeContext(string name, object userContext) : base(userContext) {
            this.name = name;
        }

        internal string name;

    }

    /// <summary>
    /// Keeps the user and call numbers next to the number being looked up, so they are at hand when
    /// the lookup finishes.
    /// </summary>
    class UpperReverseLookupContext : UpperContext {

        internal int user;
        internal int call;
        public string lookupNumber;

        public UpperReverseLookupContext(int user, int call, string lookupNumber, object userContext) : base(userContext){
            this.user = user;
            this.call = call;
            this.lookupNumber = lookupNumber;
        }
    }

    class AppReverseLookupContext : UpperContext
    {
        public string lookupNumber;

        public AppReverseLookupContext(string lookupNumber, object userContext) : base(userContext){
            this.lookupNumber = lookupNumber;
        }

    }


    /// <summary>
    /// Holds everything needed to save one presence entry across the query and apply steps, and
    /// always uses state REQUEST_FROM_SET_PRESENCE.
    /// </summary>
    class SetPresenceContext : UpperContext
    {
        // --- backlink to main class
        private Upper upper;
        /// <summary>
        /// Used both as the target location for PbxHTTPAdmin and as the loc parameter of the submit
        /// request.
        /// </summary>
        private string location;
        private string guid;
        private IPresenceActivity activity;
        private string note;
        /// <summary>
        /// Presence entries from the query response; filled by PBXHttpAdminCompleted, read by Apply
        /// and emptied by Clear.
        /// </summary>
        private PresenceConfig[] currPresences;

        public SetPresenceContext(object userContext, Upper upper, string location, string guid, IPresenceActivity activity, string note) : base(userContext, UpperContext.State.REQUEST_FROM_SET_PRESENCE)
        {
            this.upper = upper;
            this.location = location;
            this.guid = guid;
            this.activity = activity;
            this.note = note;
        }

        /// <summary>
        /// Executes the first step to save the presence via http
        /// </summary>
        internal void Query()
        {
            // we need the query to get the currently defined presences of the user
            string queryString = "/ADMIN/mod_cmd_login.xml?cmd=show&user-guid=" + this.guid; ;
            // Passes this object as the context of the request, so the show response can be
            // handled by PBXHttpAdminCompleted.
            this.upper.lower.PbxHTTPAdmin(this.location, queryString, this);
        }

        /// <summary>
        /// Executes the second step to save the presence via http
        /// </summary>
        internal void Apply()
        {

            string apply = "/ADMIN/mod_cmd_login.xml?cmd=submit-presence&guid=" + this.guid + "&loc=" + this.location;

            // 1. add the presence that should be saved
            string presence = this.GetPresenceAsQueryString();
            // The application's own presence goes first, followed by the entries that already
            // exist.
            apply += presence; 
            if (!string.IsNullOrEmpty(presence) && Tracer.traceToBuf)
                Tracer.WriteLine("  Presence-Apply: {0}", presence);
            
            // 2. add presence that are currently defined and where not set by the application
            if (this.currPresences != null)
                foreach (PresenceConfig config in this.currPresences) {
                    // Null entries are skipped, and entries without a usable contact return an
                    // empty string and so add nothing.
                    if(config != null) {
                        presence = config.GetPresenceAsQueryString();
                        apply += presence;
                        if (!string.IsNullOrEmpty(presence) && Tracer.traceToBuf)
                            Tracer.WriteLine("  Presence-Apply: {0}", presence);
                    }
                }

            // 3. save
            apply += "&presence=&save=OK";

            // The submit is sent with a null context, unlike Query, so no follow-up step is tied
            // to it.
            this.upper.lower.PbxHTTPAdmin(this.location, apply, null);
        }

        internal void PBXHttpAdminCompleted(System.Net.HttpStatusCode httpStatus, string response, string proxyIP, string proxyLoc, bool isMaster)
        {
            // Any exception, for example from a response that is not valid XML, is swallowed, and
            // in that case Apply is never sent.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);

                // Each presence element under show/user becomes one PresenceConfig; the user's cn
                // attribute is read only for the trace line.
                XmlNodeList presencesNodeList = doc.SelectNodes("//show/user/presence");
                XmlNode user = doc.SelectSingleNode("//show/user");
                XmlAttribute cn = user != null ? user.Attributes["cn"] : null;
                string username = cn != null ? cn.Value : null;

                if (Tracer.traceToBuf) 
                    Tracer.WriteLine("Presence-Queried: cn='{0}' Status={1}/{2}, ip={3}, loc={4}, isMaster={5}", 
                        username != null ? username : "?",
                        (int)httpStatus, httpStatus.ToString(), proxyIP, proxyLoc, isMaster.ToString());

                // The array is sized to the node count, so i fills every slot in document order.
                if (presencesNodeList != null)
                {
                    int i = 0;
                    this.currPresences = new PresenceConfig[presencesNodeList.Count];

                    foreach (XmlNode presenceNode in presencesNodeList)
                    {
                        string c = null;
                        string s = null;
                        string a = null;
                        string n = null;
                        foreach (XmlAttribute attr in presenceNode.Attributes)
                        {
                            if (string.Equals(attr.Name, "c", StringComparison.InvariantCultureIgnoreCase))
                                c = attr.Value;
                            else if (string.Equals(attr.Name, "s", StringComparison.InvariantCultureIgnoreCase))
                                s = attr.Value;
                            else if (string.Equals(attr.Name, "a", StringComparison.InvariantCultureIgnoreCase))
                                a = attr.Value;
                            else if (string.Equals(attr.Name, "n", StringComparison.InvariantCultureIgnoreCase))
                                n = attr.Value;
                        }
                        this.currPresences[i++] = new PresenceConfig(c, s, a, n);
                        if (Tracer.traceToBuf) 
                            Tracer.WriteLine("  Presence: c={0} s={1} a={2} n='{3}'", 
                                c != null ? c : "", s != null ? s : "", a != null ? a : "", n != null ? n : "");
                    }
                }

                // Clear must come after Apply, because Apply reads currPresences to build the
                // submit string.
                this.Apply();
                this.Clear();
            }
            catch { };

            return;
        }

        internal string GetPresenceAsQueryString()
        {
            // 1. generate the contact string that identifies our presence
            string presenceString = "&contact=" + System.Web.HttpUtility.UrlEncode("tel:");

            // Unknown gives null, which concatenates as an empty activity; the switch then swaps
            // four values for hyphenated forms, for example intransit becomes "in-transit".
            string activityStr = this.activity != IPresenceActivity.unknown ? User.ToPresenceActivity(this.activity).ToString() : null;
            switch (this.activity)
            {
                case IPresenceActivity.intransit:
                    activityStr = "in-transit";
                    break;
                case IPresenceActivity.lookingforwork:
                    activityStr = "looking-for-work";
                    break;
                case IPresenceActivity.onthephone:
                    activityStr = "on-the-phone";
                    break;
                case IPresenceActivity.permanentabsence:
                    activityStr = "permanent-absence";
                    break;
            }
            
            // This presence is always submitted with status "open".
            string status = "open";

            presenceString += "&status=" + status;
            presenceString += "&activity=" + activityStr;

            presenceString += "&note=";
            if (this.note != null && this.note.Length > 0)
            {
                // Remove(maxLength - 1) keeps the first 511 characters, so a 600-character note is
                // cut to 511; the note field is then replaced by its URL-encoded form.
                int maxLength = 512;
                if (this.note.Length > maxLength)
                    this.note = this.note.Remove(maxLength-1);
                this.note = System.Web.HttpUtility.UrlEncode(this.note);
                presenceString += this.note;

            }

            presenceString += "&presence=";

            return presenceString;
        }

        /// <summary>
        /// Blanks each stored entry, then drops the array, so the data of one query does not
        /// outlive the apply step.
        /// </summary>
        private void Clear()
        { 
            if (this.currPresences != null) { 
                for(uint i = 0; i < this.currPresences.Length; i++)
                {
                    if(this.currPresences[i] != null)
                        this.currPresences[i].Clear();
                    this.currPresences[i] = null;
                }
                this.currPresences = null;
            }
        }

        /// <summary>
        /// Holds one presence entry from the query response: c is sent as contact, s as status, a
        /// as activity and n as note.
        /// </summary>
        private class PresenceConfig
        {
            private string c, s, a, n;

            public PresenceConfig(string c, string s, string a, string n)
            {
                this.c = c;
                this.s = s;
                this.a = a;
                this.n = n;
            }

            internal string GetPresenceAsQueryString()
            {
                string queryOption = "";

                // do not return presences that has no 'c' set.
                // presences with an empty 'c' indexes get built by the msn plugin if there is no msn status of a contact for a mapping.
                if (string.IsNullOrEmpty(this.c))
                    return queryOption;

                // An entry whose contact is "tel:" (ignoring case) is skipped, so the
                // application's own entry, which uses that contact, is not sent twice.
                if (string.Compare("tel:", this.c, true) == 0)
                    return queryOption;

                queryOption += "&contact=" + System.Web.HttpUtility.UrlEncode(this.c);

                queryOption += "&status=" + this.s;
                queryOption += "&activity=" + this.a; 
                
                queryOption += "&note=";
                if (!string.IsNullOrEmpty(this.n))
                {
                    int maxLength = 512;
                    // Same cut as for the application's note: a note longer than 512 characters
                    // keeps its first 511.
                    if (this.n.Length > maxLength)
                        this.n = this.n.Remove(maxLength - 1);
                    string tmp = System.Web.HttpUtility.UrlEncode(this.n);
                    queryOption += tmp;

                }
                queryOption += "&presence=";

                return queryOption;
            }

            internal void Clear()
            { 
                this.c = null; 
                this.s = null; 
                this.a = null;
                this.n = null;
            }
        }

    }

}
