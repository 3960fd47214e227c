/*
 * Holds the attributes of a PBX user object as plain strings and converts them between three
 * forms. FromXmlNode fills the fields from a user element and its first device and pseudo
 * children. CalcSubmitURL turns the user fields into a query-string fragment for a submit request.
 * WriteToXmlDoc writes the fields back out as a user element. A bool pseudo child is handed to a
 * ConfigBool kept in configPseudo, which takes part in all three conversions.
 */
using pelvovo.util;
using System;
using System.Linq;
using System.Web;
using System.Xml;

namespace pelvovo.pbx
{
    /// <summary>
    /// If an user has been specified for a wq-context, this class represents the user 
    /// PBX configuration object.
    /// </summary>
    internal class ConfigUser
    {

        /// <summary>
        /// Raw attribute text as read from the XML; an absent attribute leaves the field null. The
        /// flag-like fields userCritical, userHide and userLocal are mapped to on/off only when a
        /// submit URL is built.
        /// </summary>
        internal string userGuid;
        internal string userCn;
        internal string userH323;
        internal string userLoc;
        internal string userNode;
        internal string userE164;
        internal string userDn;
        internal string userText;
        internal string userCritical;
        internal string userHide;
        internal string userLocal;
        internal string userCfnr;
        internal string userBusyOut;
        internal string devHw;
        internal string devText;

        /// <summary>
        /// Set only when the user element has a pseudo child of type bool. Otherwise it stays null,
        /// and the pseudo part is left out of both the submit URL and the written XML.
        /// </summary>
        internal ConfigPseudo configPseudo;

        public ConfigUser() { }

        /// <summary>
        /// Attribute names are matched case-insensitively and unknown ones are ignored. Only the
        /// first device child and the first pseudo child are read; later ones of the same name are
        /// skipped.
        /// </summary>
        internal void FromXmlNode(XmlNode user)
        {
            foreach (XmlAttribute attr in user.Attributes) 
            {
                if        ("guid".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userGuid = attr.Value;
                } else if ("cn".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userCn = attr.Value;
                } else if ("h323".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userH323 = attr.Value;
                } else if ("loc".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userLoc = attr.Value;
                } else if ("node".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userNode = attr.Value;
                } else if ("e164".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userE164 = attr.Value;
                } else if ("dn".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userDn = attr.Value;
                } else if ("text".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userText = attr.Value;
                } else if ("critical".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userCritical = attr.Value;
                } else if ("hide".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userHide = attr.Value;
                } else if ("local".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userLocal = attr.Value;
                } else if ("cfnr".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userCfnr = attr.Value;
                } else if ("busy-out".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    this.userBusyOut = attr.Value;
                } 
            }
            XmlNodeList lshow = user.SelectNodes("./device");
            XmlNode device = (null != lshow) ? lshow[0] : null;
            if (null != device)
            {
                foreach (XmlAttribute attr in device.Attributes)
                {
                    if        ("hw".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        this.devHw = attr.Value;
                    } else if ("text".Equals(attr.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        this.devText = attr.Value;
                    }
                }
            }
            XmlNodeList lPseudo = user.SelectNodes("./pseudo");
            XmlNode pseudo = (null != lPseudo) ? lPseudo[0] : null;
            if (null != pseudo) 
            {
                XmlAttribute attrPseudoType = pseudo.Attributes["type"];
                // Only a bool pseudo is modelled; any other type leaves configPseudo as it was.
                if ("bool".Equals(attrPseudoType.Value, StringComparison.InvariantCultureIgnoreCase)) 
                {
                    this.configPseudo = new ConfigBool();
                    this.configPseudo.FromXmlNode(pseudo);
                }
            }
        }

        /// <summary>
        /// Builds the fragment by appending &amp;name=value pairs to a string that starts as null.
        /// C# concatenation treats null as empty, so the result begins with '&amp;', and it is null
        /// when no field and no pseudo is set. The cn argument is a fallback used only when userCn
        /// is empty. Example: with userCn empty, cn "a b" and userHide "true", the result is
        /// "&amp;cn=a+b&amp;hide=on".
        /// </summary>
        internal string CalcSubmitURL(String cn)
        {
            string retval = null;
            if (!String.IsNullOrEmpty(this.userCn)) cn = this.userCn;
            if (!String.IsNullOrEmpty(this.userGuid)) retval += "&guid="+this.userGuid;
            if (!String.IsNullOrEmpty(this.userText)) retval += "&text="+HttpUtility.UrlEncode(this.userText);
            // The comparison is exact and case-sensitive: only the text "true" yields on, and
            // anything else, including "True", yields off.
            if (!String.IsNullOrEmpty(this.userCritical)) retval += "&critical=" + ("true" == this.userCritical ? "on" : "off");
            if (!String.IsNullOrEmpty(cn)) retval += "&cn=" + HttpUtility.UrlEncode(cn);
            if (!String.IsNullOrEmpty(this.userDn)) retval += "&dn="+HttpUtility.UrlEncode(this.userDn);
            if (!String.IsNullOrEmpty(this.userH323)) retval += "&h323="+HttpUtility.UrlEncode(this.userH323);
            if (!String.IsNullOrEmpty(this.userE164)) retval += "&e164="+HttpUtility.UrlEncode(this.userE164);
            if (!String.IsNullOrEmpty(this.userNode)) retval += "&node="+HttpUtility.UrlEncode(this.userNode);
            if (!String.IsNullOrEmpty(this.userHide)) retval += "&hide=" + ("true" == this.userHide ? "on" : "off");
            if (!String.IsNullOrEmpty(this.userLoc)) retval += "&loc=" + this.userLoc;
            if (!String.IsNullOrEmpty(this.userLocal)) retval += "&local=" + ("true" == this.userLocal ? "on" : "off");
            if (!String.IsNullOrEmpty(this.userBusyOut)) retval += "&busy-out=" + this.userBusyOut;
            if (!String.IsNullOrEmpty(this.userCfnr)) retval += "&cfnr=" + this.userCfnr;

            // The pseudo fragment is appended last, after all user fields.
            if (null != this.configPseudo) retval += this.configPseudo.CalcSubmitURL();

            return retval;
        }

        /// <summary>
        /// The attribute is created through doc so that it belongs to the same document as the node
        /// it is appended to; XmlDocument refuses nodes from another document.
        /// </summary>
        private void AppendAttr(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }
 
        /// <summary>
        /// Null and empty fields are skipped, so they produce no attribute.
        /// </summary>
        internal void WriteToXmlDoc(XmlDocument doc, XmlNode parent)
        {
            XmlNode user = doc.CreateNode(XmlNodeType.Element, "user", null);
            if (!String.IsNullOrEmpty(this.userGuid)) AppendAttr(doc, user, "guid", this.userGuid);
            if (!String.IsNullOrEmpty(this.userCn)) AppendAttr(doc, user, "cn", this.userCn);
            if (!String.IsNullOrEmpty(this.userLoc)) AppendAttr(doc, user, "loc", this.userLoc);
            if (!String.IsNullOrEmpty(this.userNode)) AppendAttr(doc, user, "node", this.userNode);
            if (!String.IsNullOrEmpty(this.userE164)) AppendAttr(doc, user, "e164", this.userE164);
            if (!String.IsNullOrEmpty(this.userDn))    AppendAttr(doc, user, "dn", this.userDn);
            if (!String.IsNullOrEmpty(this.userText)) AppendAttr(doc, user, "text", this.userText);
            if (!String.IsNullOrEmpty(this.userCritical)) AppendAttr(doc, user, "critical", this.userCritical);
            if (!String.IsNullOrEmpty(this.userHide)) AppendAttr(doc, user, "hide", this.userHide);
            if (!String.IsNullOrEmpty(this.userLocal)) AppendAttr(doc, user, "local", this.userLocal);
            if (!String.IsNullOrEmpty(this.userCfnr)) AppendAttr(doc, user, "cfnr", this.userCfnr);
            if (!String.IsNullOrEmpty(this.userBusyOut)) AppendAttr(doc, user, "busy-out", this.userBusyOut);
            // The device element is written when either device field is non-null, so empty strings
            // yield a device element without attributes.
            if (null != this.devHw || null != this.devText)
            {
                XmlNode device = doc.CreateNode(XmlNodeType.Element, "device", null);
                if (!String.IsNullOrEmpty(this.devHw)) AppendAttr(doc, device, "hw", this.devHw);
                if (!String.IsNullOrEmpty(this.devText)) AppendAttr(doc, device, "text", this.devText);
                user.AppendChild(device);
            }
            if (null != this.configPseudo) this.configPseudo.WriteToXmlDoc(doc, user);
            // Without a parent, the user element becomes the document element; XmlDocument allows
            // only one, so this form needs an empty document.
            if (null != parent)
            {
                parent.AppendChild(user);
            }
            else
            {
                doc.AppendChild(user);
            }
        }
    } // internal class ConfigUser
}
