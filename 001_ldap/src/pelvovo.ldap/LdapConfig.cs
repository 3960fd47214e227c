/*
 * Holds the LDAP directory settings, reads them from and writes them back to one <ldap> element,
 * and turns phone numbers and typed search text into LDAP filter strings. SetConfigFromXml sets
 * each property from an XML attribute. Several setters derive state: numberAttrs refreshes
 * numberAttrsType, dlCol is split into dlCols, and dlSubscribers is parsed into
 * querySubscriberList. It then builds queryAttributeList and sets isConfigOk. The number methods
 * use dlCC, dlAC, dlNTP, dlITP and dlCols to convert between dialled and "+" forms. The filter
 * methods read nameAttrs, numberAttrs, the substring set and attrPool, so configuration must be
 * loaded before they are called.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using System.Xml;

using pelvovo.util;

namespace pelvovo.ldap
{
    class LdapConfig : ILdapConfig
    {

        #region ILdapConfig Members

        public ILdapAttributePool attrPool
        {
            get { return _attrPool; }
            set { _attrPool = value; }
        }

        public string server
        {
            get { return _server; }
            set { _server = value; }
        }

        public ulong port
        {
            get { return _port; }
            set { _port = value; }
        }

        public bool ldapTLS
        {
            get { return _ldapTLS; }
            set { _ldapTLS = value; }
        }

        public string user
        {
            get { return _user; }
            set { _user = value; }
        }

        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string baseDN
        {
            get { return _baseDN; }
            set { _baseDN = value; }
        }

        public string[] nameAttrs
        {
            get { return _nameAttrs; }
            set { _nameAttrs = value; }
        }

        public string[] numberAttrs
        {
            get { return _numberAttrs; }
            set 
            { 
                _numberAttrs = value;
                // Keeps numberAttrsType index-aligned with the new names, one type per name.
                SetNumberAttrTypeList();
            }
        }

        public ILdapAttribute[] numberAttrsType
        {
            get { return _numberAttrsType; }
            set { _numberAttrsType = value; }
        }

        public string[] displayAttrs
        {
            get 
            {
                // When no displayattrs were configured, the name attributes double as display
                // attributes.
                if (_displayAttrs == null) return _nameAttrs;
                return _displayAttrs;
            }
            set { _displayAttrs = value; }
        }

        public string[] detailAttrs
        {
            get { return _detailAttrs; }
            set { _detailAttrs = value; }
        }

        public string dlCC
        {
            get { return _dlCC; }
            set { _dlCC = value; }
        }

        public string dlAC
        {
            get { return _dlAC; }
            set { _dlAC = value; }
        }

        public string dlCol
        {
            get { return _dlCol; }
            set 
            { 
                _dlCol = value;
                // Clearing first means a null or empty value leaves dlCols null. Otherwise "0,9"
                // splits into "0" and "9".
                _dlCols = null;
                if (!String.IsNullOrEmpty(_dlCol))
                {
                    _dlCols = _dlCol.Split(new char[] { ',' });
                }
            }
        }

        public string[] dlCols
        {
            get { return _dlCols; }
            set
            {
                _dlCols = value;
                if (_dlCols != null)
                {
                    for(int i = 0; i < _dlCols.Length; i++)
                    {
                        // Trims each entry in place, so the array passed in is changed as well,
                        // since arrays are held by reference.
                        _dlCols[i] = _dlCols[i].Trim();
                    }
                }
            }
        }

        public string dlNTP
        {
            get { return _dlNTP; }
            set { _dlNTP = value; }
        }

        public string dlITP
        {
            get { return _dlITP; }
            set { _dlITP = value; }
        }

        public string dlSubscribers
        {
            get { return _dlSubscribers; }
            set 
            { 
                _dlSubscribers = value;
                // Re-parses on every set. ParseCanonicalSubscriber reads dlCC, dlAC, dlNTP and
                // dlITP, so during SetConfigFromXml any dial-plan attribute that appears after
                // dl-subscribers in the element is not yet applied to the parsed roots.
                ParseSubscribers();
            }
        }

        public string[] querySubscriberList
        {
            get { return _subscribers; }
            set { _subscribers = value; }
        }

        public string[] queryAttributeList
        {
            get { return _attrs; }
            set { _attrs = value; }
        }

        public string cfgFilter
        {
            get { return _cfgFilter; }
            set { _cfgFilter = value; }
        }

        public bool StartsWithDlCol(string number, out string match)
        {
            match = null;
            if (String.IsNullOrEmpty(number))
                return false;

            if (_dlCols == null || _dlCols.Length <= 0)
                return false;

            // Returns the first entry in list order that prefixes number. With dl-col "0,00", the
            // number "0049..." matches "0", not "00".
            for (int i = 0; i < _dlCols.Length; i++)
            {
                string col = _dlCols[i];
                if (number.Length >= col.Length && number.StartsWith(col))
                {
                    match = col;
                    return true;
                }
            }

            return false;
        }

        public bool StartsWithDlCol(string number)
        {
            string match;
            return StartsWithDlCol(number, out match);
        }

        public bool isConfigOk
        {
            get { return _isConfigOk; }
            set { _isConfigOk = value; }
        }

        #endregion

        #region Config Management

        public LdapConfig()
        {
            // The pool must exist before SetConfigFromXml runs, because the nameattrs and
            // numberattrs branches and the query-list builder look names up in it.
            attrPool = new LdapAttributePool();
        }

        internal void SetConfigFromXml(string xml)
        {
            XmlDocument xmlConfigDoc = new XmlDocument();
            // Setting InnerXml parses the text and throws XmlException on malformed input; nothing
            // here catches it.
            xmlConfigDoc.InnerXml = xml;
            foreach (XmlNode pn in xmlConfigDoc.ChildNodes)
            {
                // The first child node of the document must be the ldap element, matched in any
                // case. Anything else, such as an XML declaration or a comment placed first, ends
                // the loop before any setting is read.
                if (!pn.Name.Equals("ldap", StringComparison.CurrentCultureIgnoreCase))
                    break;
                foreach (XmlAttribute n in pn.Attributes)
                {
                    if (n.Value == null)
                        continue;

                    // Attribute names match without regard to case, except tls, user and filter,
                    // which must be written exactly so.
                    if (n.Name.Equals("server", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // "host:389" sets server to host and port to 389. Without a colon, port
                        // keeps its earlier value. ulong.Parse throws on a port that is not a
                        // number.
                        string[] sport = n.Value.Split(new char[] { ':' });
                        server = sport[0];
                        if (sport.Length > 1)
                            port = ulong.Parse(sport[1]);
                    }
                    else if (n.Name.Equals("tls"))
                    {
                        ldapTLS = bool.Parse(n.Value);
                    }
                    else if (n.Name.Equals("user"))
                    {
                        user = n.Value;
                    }
                    else if (n.Name.Equals("password", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        // Decrypt returns the value unchanged when it is not Base64 or cannot be
                        // unprotected, so such a value is used as the password as written.
                        password = LdapConfig.Decrypt(n.Value);
                    }
                    else if (n.Name.Equals("baseDN", StringComparison.CurrentCultureIgnoreCase))
                    {
                        baseDN = n.Value;
                    }
                    else if (n.Name.Equals("nameattrs", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        // Spaces are removed before splitting, so "cn, *sn" gives cn and *sn. A
                        // leading "*" is stripped from the stored name and the attribute's type is
                        // recorded as a substring attribute. Full-text search then matches inside
                        // its values, and XmlFromConfig writes the "*" back.
                        nameAttrs = n.Value.Replace(" ", "").Split(new char[] { ',' });
                        for (int i = 0; i < nameAttrs.Length; i++)
                        {
                            string attr = nameAttrs[i];
                            if (!(string.IsNullOrEmpty(attr)) && attr.StartsWith("*"))
                            {
                                attr = attr.Remove(0, 1);
                                nameAttrs[i] = attr;
                                ILdapAttribute attrType = attrPool.GetAttributeTypeByName(attr);
                                substringNameAttributes.Add(attrType);
                            }
                        }
                    }
                    else if (n.Name.Equals("numberattrs", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        // Each entry may carry a label after a colon: "mobile:Cell" stores mobile,
                        // with Cell in friendlyNumberAttrs, and only the first label seen for a
                        // name is kept. The setter call here computes types from the entries
                        // before their labels are removed.
                        numberAttrs = n.Value.Replace(" ", "").Split(new char[] { ',' });
                        for (int i = 0; i < numberAttrs.Length;i++ )
                        {
                            string attr = numberAttrs[i];
                            string[] attrFullName = attr.Split(new char[] { ':' });
                            // Entries with no colon, or with more than one, stay exactly as
                            // written.
                            if (attrFullName.Length == 2)
                            {
                                numberAttrs[i] = attrFullName[0];
                                if (!(friendlyNumberAttrs.ContainsKey(numberAttrs[i])))
                                {
                                    friendlyNumberAttrs.Add(numberAttrs[i], attrFullName[1]);
                                }
                            }
                        }
                        SetNumberAttrTypeList(); // the types of the names without their ":label"
                    }
                    else if (n.Name.Equals("displayattrs", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        displayAttrs = n.Value.Replace(" ", "").Split(new char[] { ',' });
                    }
                    else if (n.Name.Equals("detailattrs", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        detailAttrs = n.Value.Replace(" ", "").Split(new char[] { ',' });
                    }
                    else if (n.Name.Equals("filter"))
                    {
                        cfgFilter = n.Value;
                    }
                    else if (n.Name.Equals("dl-cc", StringComparison.CurrentCultureIgnoreCase) && string.Empty != n.Value)
                    {
                        dlCC = n.Value;
                    }
                    else if (n.Name.Equals("dl-ac", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dlAC = n.Value;
                    }
                    else if (n.Name.Equals("dl-col", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dlCol = n.Value;
                    }
                    else if (n.Name.Equals("dl-ntp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dlNTP = n.Value;
                    }
                    else if (n.Name.Equals("dl-itp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dlITP = n.Value;
                    }
                    else if (n.Name.Equals("dl-subscribers", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dlSubscribers = n.Value;
                    }
                }
                break;
            }

            // The query attribute list is the union of the name, number, display and detail
            // attributes, in that order. Duplicates are dropped without regard to case, and Meta
            // or MetaAsOneEqualityTerm attributes are left out. The existing list is not cleared,
            // so a second call merges into it.
            if (nameAttrs != null)
                queryAttributeList = AddAttributeNamesToArray(queryAttributeList, nameAttrs);
            if (numberAttrs != null)
                queryAttributeList = AddAttributeNamesToArray(queryAttributeList, numberAttrs);
            if (displayAttrs != null)
                queryAttributeList = AddAttributeNamesToArray(queryAttributeList, displayAttrs);
            if (detailAttrs != null)
                queryAttributeList = AddAttributeNamesToArray(queryAttributeList, detailAttrs);

            // Port, user, password and TLS are optional; everything tested here is required. If
            // every configured attribute is a meta attribute, queryAttributeList stays null and
            // the config is marked not usable.
            isConfigOk = server != null && server.Length > 0 &&
                            baseDN != null && baseDN.Length > 0 &&
                            dlCol != null && dlCol.Length > 0 &&
                            nameAttrs != null && nameAttrs.Length > 0 &&
                            numberAttrs != null && numberAttrs.Length > 0 &&
                            queryAttributeList != null && queryAttributeList.Length > 0;
        }

        /// <summary>
        /// Writes the settings back as one &lt;ldap&gt; element in the syntax SetConfigFromXml
        /// reads. server gets ":port" when port is nonzero, and tls appears only when true. The
        /// password goes through Encrypt, name attributes regain their "*" marker, and number
        /// attributes regain their ":label".
        /// </summary>
        public string XmlFromConfig()
        {
            XmlDocument doc = new XmlDocument();

            XmlNode ldap = doc.CreateNode(XmlNodeType.Element, "ldap", null);
            XmlAttribute a;

            if (server != null)
            {
                a = doc.CreateAttribute("server");
                a.Value = server;
                if (port > 0)
                    a.Value += ":" + port.ToString();
                ldap.Attributes.Append(a);
            }
            if (ldapTLS)
            {
                a = doc.CreateAttribute("tls");
                a.Value = ldapTLS.ToString();
                ldap.Attributes.Append(a);
            }
            if (user != null && user.Length > 0)
            {
                a = doc.CreateAttribute("user");
                a.Value = user;
                ldap.Attributes.Append(a);
            }
            if (password != null)
            {
                a = doc.CreateAttribute("password");
                a.Value = LdapConfig.Encrypt(password);
                ldap.Attributes.Append(a);
            }
            if (baseDN != null)
            {
                a = doc.CreateAttribute("baseDN");
                a.Value = baseDN;
                ldap.Attributes.Append(a);
            }
            if (nameAttrs != null)
            {
                a = doc.CreateAttribute("nameattrs");
                foreach (string attr in nameAttrs)
                {
                    string atrName = attr;
                    if (!(string.IsNullOrEmpty(atrName)))
                    {
                        ILdapAttribute attrType = attrPool.GetAttributeTypeByName(atrName);
                        if (substringNameAttributes.Contains(attrType))
                            atrName = "*" + atrName;

                        // A comma is added only once Value already holds a name, so the list reads
                        // "cn,*sn" with no leading comma.
                        if (string.Empty != a.Value)
                            a.Value += ",";
                        a.Value += atrName;
                    }
                }
                ldap.Attributes.Append(a);
            }
            // Reads the field rather than the property, so a display list that is only the
            // nameAttrs fallback is not written out.
            if (_displayAttrs != null)
            {
                a = doc.CreateAttribute("displayattrs");
                foreach (string attr in _displayAttrs)
                {
                    if (string.Empty != a.Value)
                        a.Value += ",";
                    a.Value += attr;
                }
                ldap.Attributes.Append(a);
            }
            if (detailAttrs != null)
            {
                a = doc.CreateAttribute("detailattrs");
                a.Value = String.Join(",", detailAttrs);
                ldap.Attributes.Append(a);
            }
            if (numberAttrs != null)
            {
                a = doc.CreateAttribute("numberattrs");
                foreach (string attr in numberAttrs)
                {
                    // The Hashtable indexer yields null for a name without a label, so that name
                    // is written bare.
                    string attrName = friendlyNumberAttrs[attr] as string;
                    if (string.Empty != a.Value)
                        a.Value += ",";
                    a.Value += attr;
                    if (attrName != null)
                        a.Value += ":" + attrName;
                }
                ldap.Attributes.Append(a);
            }
            if (cfgFilter != null && cfgFilter.Length > 0)
            {
                a = doc.CreateAttribute("filter");
                a.Value = cfgFilter;
                ldap.Attributes.Append(a);
            }
            if (dlCC != null)
            {
                a = doc.CreateAttribute("dl-cc");
                a.Value = dlCC;
                ldap.Attributes.Append(a);
            }
            if (dlAC != null)
            {
                a = doc.CreateAttribute("dl-ac");
                a.Value = dlAC;
                ldap.Attributes.Append(a);
            }
            if (dlCol != null)
            {
                a = doc.CreateAttribute("dl-col");
                a.Value = dlCol;
                ldap.Attributes.Append(a);
            }
            if (dlNTP != null)
            {
                a = doc.CreateAttribute("dl-ntp");
                a.Value = dlNTP;
                ldap.Attributes.Append(a);
            }
            if (dlITP != null)
            {
                a = doc.CreateAttribute("dl-itp");
                a.Value = dlITP;
                ldap.Attributes.Append(a);
            }
            if (dlSubscribers != null)
            {
                a = doc.CreateAttribute("dl-subscribers");
                a.Value = dlSubscribers;
                ldap.Attributes.Append(a);
            }

            return ldap.OuterXml;
        }

        #endregion

        #region Canonical Numbers

        /// <summary>
        /// Turns a dialled number that starts with a dl-col prefix into "+" form; a number without
        /// such a prefix comes back unchanged. Example with dl-col 0, dl-cc 49, dl-ac 89, dl-ntp 0
        /// and dl-itp 00: "0004412345" gives "+4412345", "003012345" gives "+493012345", and
        /// "01234" gives "+49891234".
        /// </summary>
        public string TryCanonicalNumberFromPrefixedNumber(string e164)
        {
            if (e164 == null || e164.Length == 0)
                return e164;
            string candidateNumber = string.Copy(e164);
            string prefixCol;
            if (StartsWithDlCol(candidateNumber, out prefixCol))
                candidateNumber = candidateNumber.Remove(0, prefixCol.Length);
            else
                return e164;

            // dlITP is tested before dlNTP because "00" also starts with "0". In the reverse
            // order, "004412345" would become "+49" followed by "04412345". A dl-cc of "39" is
            // handled next and keeps the whole remaining number after "+39".
            if (dlITP != null && dlITP.Length <= candidateNumber.Length && candidateNumber.StartsWith(dlITP))
            {// is ITSP
                candidateNumber = candidateNumber.Remove(0, dlITP.Length);
                candidateNumber = "+" + candidateNumber;
            }
            else if (dlCC != null && "39".Equals(dlCC, StringComparison.CurrentCultureIgnoreCase))
            {// is Italy
                candidateNumber = "+" + dlCC + candidateNumber;
            }
            else if (dlNTP != null && dlNTP.Length <= candidateNumber.Length && candidateNumber.StartsWith(dlNTP))
            {// is NTP
                candidateNumber = candidateNumber.Remove(0, dlNTP.Length);
                candidateNumber = "+" + dlCC + candidateNumber;
            }
            else
            {// default is local
                candidateNumber = "+" + dlCC + dlAC + candidateNumber;
            }
            return candidateNumber;
        }

        /// <summary>
        /// Turns a stored number into one that can be dialled. A number without "+" is returned
        /// after TrimCanonicalNumber, with no prefix added. A "+" number that starts with a
        /// subscriber root is returned as the part after that root. Otherwise the "+" is dropped,
        /// and the number gets no prefix for the home area, dlNTP for another area, or dlITP for
        /// another country, then dlCols[0] in front. With the settings in the example above,
        /// "+49891234" gives "01234", "+4930123" gives "0030123", and "+4412345" gives
        /// "0004412345".
        /// </summary>
        public string TryDialableNumberFromInternationalNumber(string e164)
        {
            string candidateNumber = null;
            string candidatePrefix = null;
            bool prependPrefixCol = false;

            candidateNumber = TrimCanonicalNumber(e164);
            if (candidateNumber == null || candidateNumber.Length <= 0)
                return null;

            if (candidateNumber.StartsWith("+"))
            {
                // is international number

                if (TryExternalToInternalNumber(ref candidateNumber))
                    return candidateNumber;

                prependPrefixCol = true;
                candidateNumber = candidateNumber.Remove(0, 1);

                // Strip dl-cc if prefix
                if (dlCC != null && candidateNumber.StartsWith(dlCC))
                {
                    candidateNumber = candidateNumber.Remove(0, dlCC.Length);
                    // For a dl-cc starting with 39, everything after the country code is kept as
                    // is: no 0 is stripped and no area or trunk prefix is added.
                    if (!(dlCC.StartsWith("39")))
                    {// Except in case of Italy
                        // A 0 right after the country code is dropped, so "+490891234" is treated
                        // like "+49891234".
                        if (candidateNumber.StartsWith("0"))
                            candidateNumber = candidateNumber.Remove(0, 1);

                        // When what remains is shorter than dlAC, neither branch runs and no dlNTP
                        // is added.
                        if (dlAC == null || candidateNumber.Length >= dlAC.Length)
                        {
                            if (dlAC != null && candidateNumber.StartsWith(dlAC))
                            {// local
                                candidateNumber = candidateNumber.Remove(0, dlAC.Length);
                            }
                            else
                            {// prepend dl-ntp
                                // candidatePrefix starts as null, and concatenating null with a
                                // string yields the string, so an unset dlNTP adds nothing.
                                candidatePrefix += dlNTP;
                            }
                        }
                    }
                }
                else
                {// prepend dl-itp
                    candidatePrefix += dlITP;
                    if (candidateNumber.StartsWith("0"))
                        candidateNumber = candidateNumber.Remove(0, 1);
                }
            }
            candidatePrefix += candidateNumber;
            // dlCols Prefix (Route Guess)
            if (dlCols != null)
            {
                // Only numbers that arrived in "+" form and matched no subscriber get the first
                // dl-col entry.
                if (prependPrefixCol)
                    candidatePrefix = dlCols[0] + candidatePrefix;
            }
            return candidatePrefix;
        }

        /// <summary>
        /// Returns the number with the first matching subscriber root removed: root "+49891234" and
        /// "+4989123456" leave "56". Roots are stored in "+" form by ParseSubscribers, so they
        /// compare directly with the "+" number.
        /// </summary>
        private bool TryExternalToInternalNumber(ref string e164)
        {
            if (querySubscriberList == null || querySubscriberList.Length <= 0)
                return false;

            // Subscribers from config
            for (int i = 0; i < querySubscriberList.Length; i++)
            {
                string sub = querySubscriberList[i];
                if (!String.IsNullOrEmpty(sub) && e164.StartsWith(sub))
                {
                    e164 = e164.Remove(0, sub.Length);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits dl-subscribers on commas and puts each entry into "+" form, logging the non-empty
        /// results. Empty entries stay in the array and TryExternalToInternalNumber skips them. If
        /// no entry is left non-empty, the list becomes null and subscriber matching is skipped.
        /// </summary>
        private void ParseSubscribers()
        {
            int remaining = 0;
            querySubscriberList = null;

            querySubscriberList = String.IsNullOrEmpty(_dlSubscribers) ? null :_dlSubscribers.Split(new char[] { ',' });
            if (querySubscriberList != null && querySubscriberList.Length > 0)
            {
                for (int i = 0; i < querySubscriberList.Length; i++)
                {
                    querySubscriberList[i] = ParseCanonicalSubscriber(querySubscriberList[i]);
                    if (!String.IsNullOrEmpty(querySubscriberList[i]))
                    {
                        remaining++;
                        Tracer.WriteLine("Local root number{0}='{1}'", i, querySubscriberList[i]);
                    }
                }
            }
            if (remaining <= 0)
            {
                querySubscriberList = null;
            }
        }

        /// <summary>
        /// Puts a subscriber root into "+" form by the same prefix rules as
        /// TryCanonicalNumberFromPrefixedNumber, without the dl-col step or the dl-cc 39 case. An
        /// existing "+" is kept, a leading dlITP becomes "+", a leading dlNTP becomes "+" plus
        /// dlCC, and anything else gets "+" plus dlCC plus dlAC. With the example settings, a
        /// trimmed "0891234" gives "+49891234".
        /// </summary>
        public string ParseCanonicalSubscriber(string e164)
        {
            if (String.IsNullOrEmpty(e164))
                return e164;

            e164 = TrimCanonicalNumber(e164);
            if (String.IsNullOrEmpty(e164))
                return e164;

            if (e164.StartsWith("+"))
                return e164;

            string canonical = string.Copy(e164);
            // dlITP is checked before dlNTP for the same overlap reason as in
            // TryCanonicalNumberFromPrefixedNumber.
            if (StartsWith(canonical, dlITP))
            {
                canonical = canonical.Remove(0, dlITP.Length);
                canonical = "+" + canonical;
                return canonical;
            }
            if (StartsWith(canonical, dlNTP))
            {
                canonical = canonical.Remove(0, dlNTP.Length);
                canonical = "+" + dlCC + canonical;
                return canonical;
            }

            canonical = "+" + dlCC + dlAC + canonical;
            return canonical;
        }

        private string TrimCanonicalNumber(string e164)
        {
            return Util.TrimCanonicalNumber(e164);
        }

        /// <summary>
        /// Unlike string.StartsWith, an empty or null prefix counts as no match, so an unset dl-itp
        /// or dl-ntp never applies.
        /// </summary>
        public bool StartsWith(string number, string match)
        {
            if (String.IsNullOrEmpty(number) || String.IsNullOrEmpty(match))
                return false;

            if (number.StartsWith(match))
                return true;

            return false;
        }

        #endregion

        #region Search Filter Management

        /// <summary>
        /// Finds the first number attribute of type metaSearchNumber and returns its configured
        /// name through the ref parameter. This relies on numberAttrsType being built in
        /// numberAttrs order.
        /// </summary>
        private bool IsSearchClass_MetaSearchNumber(ref string metaSearchAttr)
        {
            if (numberAttrsType != null && numberAttrsType.Length > 0)
            {
                for (int i = 0; i < numberAttrsType.Length; i++)
                {
                    if (numberAttrsType[i] == ILdapAttribute.metaSearchNumber)
                    {
                        metaSearchAttr = numberAttrs[i];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the filter that looks up a caller. If a metaSearchNumber attribute is configured,
        /// the whole lookup is one equality term on it, using the canonical form when there is one.
        /// Otherwise each number attribute gets OR terms for the raw number, its "+" form, and a
        /// pattern with "*" between the digits after the first three characters. For example,
        /// "+49891234" becomes "+49*8*9*1*2*3*4", which also matches values stored with spaces or
        /// dashes.
        /// </summary>
        public string FilterFromIncomingNumber(string e164)
        {
            string canonical = TryCanonicalNumberFromPrefixedNumber(e164);
            string canonicalWithAsterisks = null;
            string metaSearchAttr = null;
            if (IsSearchClass_MetaSearchNumber(ref metaSearchAttr) && !(String.IsNullOrEmpty(metaSearchAttr)))
            {
                string metaFilter = String.Format("({0}={1})", metaSearchAttr, EscapeFilterValue(!(String.IsNullOrEmpty(canonical)) ? canonical : e164, false));
                return metaFilter;
            }

            // Only a "+" form feeds the extra terms. When TryCanonicalNumberFromPrefixedNumber
            // returned the input without "+", only the raw number is searched.
            if (String.IsNullOrEmpty(canonical) || !canonical.StartsWith("+"))
                canonical = null;
            if (canonical != null && !(IsSearchClass_MetaSearchNumber(ref metaSearchAttr)))
            {
                const int canonicalCCPrefixLen = 3;
                canonicalWithAsterisks = EscapeFilterValue(canonical.Substring(0, Math.Min(canonicalCCPrefixLen, canonical.Length)), false);
                for (int i = canonicalCCPrefixLen; i < canonical.Length; i++)
                    canonicalWithAsterisks += "*" + EscapeFilterValue(canonical[i].ToString(), false); // Not perfect (Italy specific)
            }
            if (canonicalWithAsterisks != null && canonicalWithAsterisks.Length > 3)
            {
                canonicalWithAsterisks.Insert(3, "*");
            }

            string filterTerms = "";
            string filter = null;
            foreach (string attr in numberAttrs)
            {
                // Escaping with keepWildcards false turns a "*" inside the number into \2a, so it
                // cannot act as a wildcard in these equality terms.
                filterTerms += String.Format("({0}={1})", attr, EscapeFilterValue(e164, false));
                if (canonical != null && canonical.StartsWith("+"))
                    filterTerms += String.Format("({0}={1})", attr, EscapeFilterValue(canonical, false));
                if (canonicalWithAsterisks != null)
                    filterTerms += String.Format("({0}={1})", attr, canonicalWithAsterisks);
            }
            // The result looks like
            // (&(|(mobile=01234)(mobile=+49891234)(mobile=+49*8*9*1*2*3*4))). With no number
            // attributes it stays null.
            if (filterTerms != null && filterTerms.Length > 0)
                filter = String.Format("(&(|{0}))", filterTerms);

            return filter;
        }

        /// <summary>
        /// Maps the parts of typed input, in order, onto nameAttrs: the first part searches
        /// nameAttrs[0], the second nameAttrs[1], and parts beyond the attribute count are dropped.
        /// Each term is a prefix match, and several terms are ANDed. preview collects "attr=value"
        /// pairs joined by the detected separator. With nameAttrs sn,givenName and escaped parts
        /// Smi and Jo from "Smi,Jo", the result is (&amp;(sn=Smi*)(givenName=Jo*)).
        /// </summary>
        public string FilterFromUserInput(string input, ref string preview, ref char separator)
        {
            string filterTerms = null;
            if (input == null || input.Length <= 0)
                return null;

            string[] subs = null;
            SplitInputBy(input, ref subs, ref separator);
            if (subs != null)
            {
                int sub_i = 0;
                int attr_i = 0;
                foreach (string _sub in subs)
                {
                    bool prependWildcard = _sub.StartsWith("*");
                    string sub = ILdapUtil.EscapeAttributValue(_sub, prependWildcard);
                    string trimmed_sub = sub.Trim();
                    bool isEmptyOrWildcard = String.IsNullOrEmpty(trimmed_sub) || 0 == String.Compare(trimmed_sub, "*");
                    if (!(isEmptyOrWildcard))
                    {
                        // When "*" is the separator, the trailing wildcard stays as \2a in preview
                        // so it cannot be confused with the separator. The final Replace turns it
                        // into a real "*" in the filter.
                        if ('*'.Equals(separator))
                            trimmed_sub += "\\2a";
                        else
                            trimmed_sub += "*";
                    }
                    if (sub_i + 1 > nameAttrs.Length)
                        break;
                    // An empty or lone "*" part adds no term but still uses up its attribute slot.
                    // So ",Jo" searches only givenName, and preview shows sn=\2a.
                    if (!isEmptyOrWildcard)
                    {
                        filterTerms += String.Format("({0}={1})", nameAttrs[sub_i], trimmed_sub);
                        attr_i++;
                    }
                    if (preview != null && preview.Length > 0)
                        preview += separator;
                    preview += String.Format("{0}={1}", nameAttrs[sub_i], isEmptyOrWildcard ? "\\2a" : trimmed_sub);
                    sub_i++;
                }
                // A single term is returned alone, without an (& ) wrapper.
                if (attr_i > 1)
                    filterTerms = "(&" + filterTerms + ")";
            }

            // If every part is empty or "*", there are no terms and the result is null.
            if (filterTerms == null)
                return null;

            return filterTerms.Replace("\\2a", "*");
        }

        /// <summary>
        /// Builds input text that FilterFromUserInput would map back to the given attribute: one
        /// separator for each name attribute before it, then the value. With sn,givenName,
        /// givenName and "Jo" give ",Jo". The name comparison ignores case, and the result is null
        /// when attr is not among nameAttrs.
        /// </summary>
        public string UserInputFromFilter(ILdapAttribute attr, string value, char separator)
        {
            string userInput = null;
            string attrList = null;
            foreach (string las in nameAttrs)
            {
                if (string.Compare(las, attr.ToString(), true) == 0)
                {
                    attrList += value;
                    userInput = attrList;
                    break;
                }
                else
                    attrList += separator;
            }
            return userInput;
        }

        /// <summary>
        /// Returns the label given after ":" in numberattrs, or null when the attribute had none.
        /// </summary>
        public string FriendlyNameForNumberAttr(string numberAttr)
        {
            if (numberAttr == null)
                return null;

            Object f = friendlyNumberAttrs[numberAttr];

            if (f != null)
                return f as string;

            return null;
        }

        /// <summary>
        /// ANDs the configured filter with the given one only when cfgFilter is wrapped in
        /// parentheses; otherwise the given filter is returned unchanged. cfgFilter
        /// (objectClass=person) and (sn=Smi*) give (&amp;(objectClass=person)(sn=Smi*)).
        /// </summary>
        public string MergeFilters(string filter)
        {
            if (!String.IsNullOrEmpty(cfgFilter) && cfgFilter.StartsWith("(") && cfgFilter.EndsWith(")"))
            {
                filter = String.Format("(&{0}{1})", cfgFilter, filter);
            }
            return filter;
        }

        /// <summary>
        /// Searches every name attribute for each typed part. If the first name attribute has
        /// MetaAsOneEqualityTerm semantics, the whole input becomes one equality term on it, with
        /// the user's "*" kept as wildcards. Otherwise each part yields an OR over all name
        /// attributes, and several parts are ANDed, so every part must match some attribute. With
        /// sn,*givenName and parts Smi and Jo, the result is
        /// (&amp;(|(sn=Smi*)(givenName=*Smi*))(|(sn=Jo*)(givenName=*Jo*))).
        /// </summary>
        public string Fulltext_FilterFromUserInput(string input, ref char separator)
        {
            string filterTerms = null;
            string lasTerms = null;
            string resultFilter = null;

            bool isMultipleSearchTerm = false;

            if (input == null || input.Length <= 0)
                return null;

            // Only the first name attribute decides which search mode is used.
            ILdapAttributeSemantic sem = attrPool.GetAttributeSemanticByType(attrPool.GetAttributeTypeByName(nameAttrs[0]));

            if(ILdapAttributeSemantic.MetaAsOneEqualityTerm == sem)
            {// standard way of searching: using one attribute with equalityMatch
                // Note: the input string is used as one value, only filter syntax characters are escaped
                return String.Format("({0}={1})", nameAttrs[0], EscapeFilterValue(input, true));
            }

            string[] subs = null;
            SplitInputBy(input, ref subs, ref separator);

            // A single part is handled on the first loop pass and wrapped in one (| ). Several
            // parts each get their own (| ) inside an (& ).
            isMultipleSearchTerm = subs != null && subs.Length > 1;

            if (subs != null)
            {
                foreach (string _sub in subs)
                {
                    bool prependWildcard = _sub.StartsWith("*");
                    string sub = ILdapUtil.EscapeAttributValue(_sub, prependWildcard);
                    string termsPerUserInput = FilterTerms_AllSearchAttributes(sub);
                    if (isMultipleSearchTerm)
                        lasTerms = lasTerms + "(|" + termsPerUserInput + ")";
                    else
                    {
                        lasTerms = termsPerUserInput;
                        break;
                    }
                }
            }
            if ( isMultipleSearchTerm)
                resultFilter = "(&" + lasTerms + ")";
            else
                resultFilter = "(|" + lasTerms + ")";

            if (resultFilter == null)
                return null;

            // Any \2a left in the terms becomes a real "*" wildcard here, as in
            // FilterFromUserInput.
            return resultFilter.Replace("\\2a", "*");
        }

        #endregion

        #region Private

        /* Subscriber Management */

        private readonly Hashtable friendlyNumberAttrs = new Hashtable(10);
        /// <summary>
        /// Types of the name attributes that were written with a leading "*" in nameattrs.
        /// FilterTerms_AllSearchAttributes gives them a leading wildcard, and XmlFromConfig writes
        /// the "*" back.
        /// </summary>
        private readonly List<ILdapAttribute> substringNameAttributes = new List<ILdapAttribute>();

        public bool IsSubstringAttribute(string attr)
        {
            ILdapAttribute attrType = attrPool.GetAttributeTypeByName(attr);
            return substringNameAttributes.Contains(attrType);
        }

        /// <summary>
        /// Recomputes numberAttrsType from numberAttrs, reusing the array when its length already
        /// matches. A name the pool does not know maps to UNKNOWN, and null names give null types.
        /// </summary>
        public void SetNumberAttrTypeList()
        {
            if(numberAttrs != null)
            {
                if(numberAttrsType == null || numberAttrsType.Length != numberAttrs.Length)
                {
                    numberAttrsType = new ILdapAttribute[numberAttrs.Length];
                }

                int i_types = 0;
                foreach (string s in numberAttrs)
                {
                    numberAttrsType[i_types] = attrPool.GetAttributeTypeByName(numberAttrs[i_types]);
                    i_types++;
                }
            }
            else
            {
                numberAttrsType = null;
            }
        }

        /* Search Filter Management */

        private void SplitInputBy(string input, ref string[] subs, ref char separator)
        {
            // Picks one separator for the whole input, in this order: comma; then "*", but only if
            // the input neither starts with "*" nor contains a space; then space. "Smi*Jo" splits
            // on "*" into Smi and Jo, while "*mi Jo" falls through to space. The chosen character
            // is returned through separator for the preview and the wildcard choice in
            // FilterFromUserInput.
            if (subs == null && input.Contains(","))
            {
                subs = input.Split(new char[] { ',' });
                separator = ',';
            }

            if (subs == null && input.Contains("*"))
            {
                bool startWithAsterisk = input.StartsWith("*") || input.Contains(" ");
                if (!startWithAsterisk)
                {
                    subs = input.Split(new char[] { '*' });
                    separator = '*';
                }
            }

            if (subs == null)
            {
                subs = input.Split(new char[] { ' ' });
                separator = ' ';
            }

            // Drop the empty last entry Split leaves after a trailing separator
            if (subs != null && subs.Length > 1 && String.IsNullOrEmpty(subs[subs.Length - 1]))
            {
                // Only one trailing empty part is dropped, so "a,," still leaves "a" and one empty
                // entry.
                string[] fixedSubs = new string[subs.Length - 1];
                for (int i_sub = 0; i_sub < fixedSubs.Length; i_sub++)
                {
                    fixedSubs[i_sub] = subs[i_sub];
                }
                subs = fixedSubs;
            }
        }

        /// <summary>
        /// Escapes the LDAP filter special characters backslash, parentheses and NUL as a backslash
        /// plus two hex digits. "*" becomes \2a unless keepWildcards is true. "a(b)*" gives
        /// "a\28b\29\2a", or "a\28b\29*" with keepWildcards.
        /// </summary>
        private static string EscapeFilterValue(string value, bool keepWildcards)
        {
            if (value == null)
                return null;

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    case '*': sb.Append(keepWildcards ? "*" : "\\2a"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds one prefix term per name attribute for the same part, adding a leading "*" for
        /// substring attributes. sn and *givenName with "Jo" give (sn=Jo*)(givenName=*Jo*).
        /// </summary>
        private string FilterTerms_AllSearchAttributes(string input)
        {
            int searchIterations = nameAttrs.Length;
            string searchString = input.Trim();
            string result = null;

            for (int i_subs = 0; i_subs < searchIterations; i_subs++)
            {
                bool allowMatchMiddleStringPortion = false;
                ILdapAttribute attrType = attrPool.GetAttributeTypeByName(nameAttrs[i_subs]);

                allowMatchMiddleStringPortion = substringNameAttributes.Contains(attrType);
                result += String.Format("({0}={1}{2}*)", nameAttrs[i_subs], allowMatchMiddleStringPortion ? "*" : "", searchString);
                // Collapsing "**" stops a part that already starts or ends with "*" from producing
                // a double wildcard: "*Jo" on a substring attribute gives *Jo* rather than **Jo*.
                result = result.Replace("**", "*");
            }
            return result;
        }

        #endregion

        #region Static

        /// <summary>
        /// Protects the text with the Windows data protection API for the current user, mixes in
        /// entropy bytes from a fixed string, and returns Base64. Only the same user account can
        /// unprotect it; under any other account Decrypt hands back the Base64 text itself.
        /// </summary>
        internal static string Encrypt(string plaintext)
        {
            string entropyString = "ENTROPY_PLACEHOLDER";

            if (plaintext == null)
                return null;

            byte[] plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
            byte[] entropyBytes = Encoding.UTF8.GetBytes(entropyString);
            byte[] ciphertextBytes = ProtectedData.Protect(plaintextBytes, entropyBytes, DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(ciphertextBytes);
        }

        internal static string Decrypt(string base64Ciphertext)
        {
            // The entropy must match the one used in Encrypt, or Unprotect fails.
            try
            {
                string entropyString = "ENTROPY_PLACEHOLDER";
                byte[] ciphertextBytes = Convert.FromBase64String(base64Ciphertext);
                byte[] entropyBytes = Encoding.UTF8.GetBytes(entropyString);
                byte[] plaintextBytes = ProtectedData.Unprotect(ciphertextBytes, entropyBytes, DataProtectionScope.CurrentUser);

                return Encoding.UTF8.GetString(plaintextBytes);
            }
            catch
            {
                // Any failure, such as invalid Base64 or data protected under another user,
                // returns the input unchanged instead of throwing.
                return base64Ciphertext;
            }
        }

        #endregion
        
        #region UTIL

        /// <summary>
        /// Appends attr unless an entry already equals it, ignoring case. The growth copies into a
        /// new array one slot longer, so the array passed in is not modified.
        /// </summary>
        private string[] AddAttributeNameToArray(string[] dest, string attr)
        {
            string[] _dest = dest;

            if (_dest == null)
            {
                _dest = new string[1];
                _dest[0] = attr;
                return _dest;
            }

            bool alreadyContains = false;

            foreach (string s in _dest)
            {
                if (s.Equals(attr, StringComparison.CurrentCultureIgnoreCase))
                {
                    alreadyContains = true;
                    break;
                }
            }

            if (!alreadyContains)
            {
                string[] add = new string[_dest.Length + 1];
                add[add.Length - 1] = attr;
                _dest.CopyTo(add, 0);
                _dest = add;
            }

            return _dest;
        }

        /// <summary>
        /// Adds each name in order, skipping attributes whose semantic is Meta or
        /// MetaAsOneEqualityTerm, so those never appear in queryAttributeList.
        /// </summary>
        private string[] AddAttributeNamesToArray(string[] dest, string[] attrs)
        {
            string[] _dest = dest;
            foreach (string attr in attrs)
            {
                if (attrPool != null)
                {
                    ILdapAttribute attrType = attrPool.GetAttributeTypeByName(attr);
                    ILdapAttributeSemantic attrSemantic = attrPool.GetAttributeSemanticByType(attrType);
                    switch (attrSemantic)
                    {
                        case ILdapAttributeSemantic.Meta: continue;
                        case ILdapAttributeSemantic.MetaAsOneEqualityTerm: continue;
                        default: break;
                    }
                }
                _dest = AddAttributeNameToArray(_dest, attr);
            }
            return _dest;
        }
        #endregion

        #region Members

        private ILdapAttributePool _attrPool = null;
        private string _server = null;
        /// <summary>
        /// A port of 0 means none was given, and XmlFromConfig then writes server without ":port".
        /// </summary>
        private ulong _port = 0;
        private bool _ldapTLS = false;
        private string _user = null;
        private string _password = null;
        private string _baseDN = null;
        private string[] _nameAttrs = null;
        private string[] _numberAttrs = null;
        private ILdapAttribute[] _numberAttrsType = null;
        private string[] _displayAttrs = null;
        private string[] _detailAttrs = null;
        private string _dlCC = null;
        private string _dlAC = null;
        private string _dlCol = null;
        /// <summary>
        /// Split form of _dlCol; entry 0 is the prefix TryDialableNumberFromInternationalNumber
        /// puts in front of numbers it converts from "+" form.
        /// </summary>
        private string[] _dlCols = null;
        private string _dlNTP = null;
        private string _dlITP = null;
        private string _dlSubscribers = null;
        /// <summary>
        /// Backs querySubscriberList: the "+" forms of the dl-subscribers entries, or null when
        /// none is left non-empty.
        /// </summary>
        private string[] _subscribers = null;
        private string[] _attrs = null;
        private string _cfgFilter = null;

        /// <summary>
        /// Set by SetConfigFromXml from its required-field check, or directly through the
        /// isConfigOk setter.
        /// </summary>
        bool _isConfigOk = false;

        #endregion
    }
}
