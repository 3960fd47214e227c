/*
 * Defines configuration objects that fill themselves from an XML element, turn their values into
 * "&name=value" fragments for a submit request, and write themselves back as XML. ConfigPseudo
 * fixes these three steps and gives subclasses a helper for adding attributes. ConfigBool reads
 * the attributes of its element, each time-map child into the maps array and the first
 * ext-announce child. CalcSubmitURL and WriteToXmlDoc only read those fields, so FromXmlNode has
 * to run first for them to have anything to emit.
 */
using System;
using System.Xml;

namespace pelvovo.pbx
{
    internal abstract class ConfigPseudo
    {

        /// <summary>
        /// Fills the object's fields from the given element; the other two methods only read what
        /// this leaves behind.
        /// </summary>
        internal abstract void FromXmlNode(XmlNode node);

        /// <summary>
        /// Returns the query-string fragment for this object's values, to be appended to a submit
        /// request.
        /// </summary>
        internal abstract string CalcSubmitURL();

        internal abstract void WriteToXmlDoc(XmlDocument doc, XmlNode parent);

        /// <summary>
        /// The attribute is created through doc, so it belongs to the same document as node before
        /// it is appended.
        /// </summary>
        protected void AppendAttr(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute xn = doc.CreateAttribute(name);
            xn.Value = value;
            node.Attributes.Append(xn);
        }
    }

    internal class ConfigBool : ConfigPseudo
    {

        internal string NoRegs;
        internal string Text;
        internal string Type;
        internal string BoolMan;
        internal string TrueTime;
        internal string TrueMan;
        internal string FalseTime;
        internal string FalseMan;
        internal string extAnnounceH323;
        internal string extAnnounceE164;        

        /// <summary>
        /// One entry per time-map child, in document order; null until FromXmlNode has run.
        /// </summary>
        internal TimeMap[] maps;

        public ConfigBool()
        {
            // Default that stays in place unless the element carries a type attribute.
            Type = "bool";
        }


        internal override void FromXmlNode(XmlNode Bool)
        {
            // Attribute names are matched ignoring case and unknown names are ignored; a field
            // whose attribute is absent keeps its current value (null on a new object, "bool" for
            // Type).
            foreach (XmlAttribute attr in Bool.Attributes)
            {
                if (string.Equals(attr.Name, "no-regs", StringComparison.InvariantCultureIgnoreCase))
                    NoRegs = attr.Value;
                else if (string.Equals(attr.Name, "text", StringComparison.InvariantCultureIgnoreCase))
                    Text = attr.Value;
                else if (string.Equals(attr.Name, "type", StringComparison.InvariantCultureIgnoreCase))
                    Type = attr.Value;
                else if (string.Equals(attr.Name, "bool-man", StringComparison.InvariantCultureIgnoreCase))
                    BoolMan = attr.Value;
                else if (string.Equals(attr.Name, "true-time", StringComparison.InvariantCultureIgnoreCase))
                    TrueTime = attr.Value;
                else if (string.Equals(attr.Name, "true-man", StringComparison.InvariantCultureIgnoreCase))
                    TrueMan = attr.Value;
                else if (string.Equals(attr.Name, "false-time", StringComparison.InvariantCultureIgnoreCase))
                    FalseTime = attr.Value;
                else if (string.Equals(attr.Name, "false-man", StringComparison.InvariantCultureIgnoreCase))
                    FalseMan = attr.Value;
            }

            /*********** localtimemap xml */
            XmlNodeList xmls = Bool.SelectNodes("./time-map");
            if (xmls != null)
            {
                int i = 0;
                // The array is sized to the node count, so i indexes it exactly once per child.
                this.maps = new TimeMap[xmls.Count];

                foreach (XmlNode ltm in xmls)
                {
                    // Reset for every time-map, so an attribute missing on one element is passed
                    // as null instead of being carried over from the previous element.
                    string days = null;
                    string start_h = null;
                    string start_m = null;
                    string end_h = null;
                    string end_m = null;
                    foreach (XmlAttribute attr in ltm.Attributes)
                    {
                        if (string.Equals(attr.Name, "days", StringComparison.InvariantCultureIgnoreCase))
                            days = attr.Value;
                        else if (string.Equals(attr.Name, "start-h", StringComparison.InvariantCultureIgnoreCase))
                            start_h = attr.Value;
                        else if (string.Equals(attr.Name, "start-m", StringComparison.InvariantCultureIgnoreCase))
                            start_m = attr.Value;
                        else if (string.Equals(attr.Name, "end-h", StringComparison.InvariantCultureIgnoreCase))
                            end_h = attr.Value;
                        else if (string.Equals(attr.Name, "end-m", StringComparison.InvariantCultureIgnoreCase))
                            end_m = attr.Value;
                    }

                    // The TimeMap gets the five strings as read, with any missing attribute passed
                    // as null.
                    this.maps[i++] = new TimeMap(days, start_h, start_m, end_h, end_m);
                }
            }

            // update external announce
            XmlNodeList ann = Bool.SelectNodes("./ext-announce");
            // Only the first ext-announce child is used; on an empty list the indexer yields null
            // and both announce fields keep their current values.
            XmlNode announce = ann != null ? ann[0] : null;
            if (announce != null)
            {
                foreach (XmlAttribute attr in announce.Attributes)
                {
                    // The h323 attribute goes to extAnnounceH323 and e164 to extAnnounceE164.
                    if (string.Equals(attr.Name, "h323", StringComparison.InvariantCultureIgnoreCase))
                        this.extAnnounceH323 = attr.Value;
                    else if (string.Equals(attr.Name, "e164", StringComparison.InvariantCultureIgnoreCase))
                        this.extAnnounceE164 = attr.Value;
                }
            }
        }


        internal override string CalcSubmitURL()
        {
            // Starts as null; C# concatenation treats null as empty, so the first append gives
            // just its own text, and if nothing applies the method returns null.
            string url = null;

            if (!string.IsNullOrEmpty(this.TrueTime))
                url += "&true-time=" + System.Web.HttpUtility.UrlEncode(this.TrueTime);

            if (!string.IsNullOrEmpty(this.FalseTime))
                url += "&false-time=" + System.Web.HttpUtility.UrlEncode(this.FalseTime);

            if (!string.IsNullOrEmpty(this.TrueMan))
                url += "&true-man=" + System.Web.HttpUtility.UrlEncode(this.TrueMan);

            if (!string.IsNullOrEmpty(this.FalseMan))
                url += "&false-man=" + System.Web.HttpUtility.UrlEncode(this.FalseMan);

            // The H.323 announce value is submitted as ext-name and the E.164 value as ext-no.
            if (!string.IsNullOrEmpty(this.extAnnounceH323))
                url += "&ext-name=" + System.Web.HttpUtility.UrlEncode(this.extAnnounceH323);

            if (!string.IsNullOrEmpty(this.extAnnounceE164))
                url += "&ext-no=" + System.Web.HttpUtility.UrlEncode(this.extAnnounceE164);

            /***********Bool Element */
            if (!string.IsNullOrEmpty(this.BoolMan))
                url += "&bool-man=" + this.BoolMan;

            if (this.maps != null)
            {
                char c;
                // Each map adds its day flags, then the four time fields, then "&time-map=", which
                // closes that entry.
                foreach (TimeMap zeitMap in this.maps)
                {
                    if (zeitMap.tmDays != null)
                    {
                        string day = zeitMap.tmDays;
                        for (int i = 0; i < day.Length; i++)
                        {
                            c = day[i];

                            // Digits 0 to 6 stand for Monday to Sunday, and any other character
                            // adds nothing; for example, days "024" gives &mon=on&wed=on&fri=on.
                            if ('0' == c)
                                url += "&mon=on";
                            else if ('1' == c)
                                url += "&tue=on";
                            else if ('2' == c)
                                url += "&wed=on";
                            else if ('3' == c)
                                url += "&thu=on";
                            else if ('4' == c)
                                url += "&fri=on";
                            else if ('5' == c)
                                url += "&sat=on";
                            else if ('6' == c)
                                url += "&sun=on";
                        }
                    }

                    // The time values are appended as stored, so a null field gives an empty value
                    // such as "&start-h=".
                    url += "&start-h=" + zeitMap.tmStart_h;
                    url += "&start-m=" + zeitMap.tmStart_m;
                    url += "&end-h=" + zeitMap.tmEnd_h;
                    url += "&end-m=" + zeitMap.tmEnd_m;
                    url += "&time-map=";
                }
                // After all maps, one more entry with every field empty is appended; this also
                // happens when the element had no time-map children and maps is an empty array.
                url += "&start-h=&start-m=&end-h=&end-m=&time-map=";
            }


            return url;
        }

        internal override void WriteToXmlDoc(XmlDocument doc, XmlNode parent)
        {
            // With a null parent the pseudo element is appended to the document itself.
            XmlNode pseudoNode = doc.CreateNode(XmlNodeType.Element, "pseudo", null);
            if (parent != null)
                parent.AppendChild(pseudoNode);
            else doc.AppendChild(pseudoNode);

            //noreg nicht gefunden
            AppendAttr(doc, pseudoNode, "type", this.Type);

            // Optional values become attributes only when non-empty, and the announce values use
            // the same ext-name and ext-no names as CalcSubmitURL.
            if (!string.IsNullOrEmpty(this.TrueTime))
                AppendAttr(doc, pseudoNode, "true-time", this.TrueTime);

            if (!string.IsNullOrEmpty(this.FalseTime))
                AppendAttr(doc, pseudoNode, "false-time", this.FalseTime);

            if (!string.IsNullOrEmpty(this.TrueMan))
                AppendAttr(doc, pseudoNode, "true-man", this.TrueMan);

            if (!string.IsNullOrEmpty(this.FalseMan))
                AppendAttr(doc, pseudoNode, "false-man", this.FalseMan);

            if (!string.IsNullOrEmpty(this.extAnnounceH323))
                AppendAttr(doc, pseudoNode, "ext-name", this.extAnnounceH323);

            if (!string.IsNullOrEmpty(this.extAnnounceE164))
                AppendAttr(doc, pseudoNode, "ext-no", this.extAnnounceE164);

            /***********Bool Element */
            if (!string.IsNullOrEmpty(this.BoolMan))
                AppendAttr(doc, pseudoNode, "bool-man", this.BoolMan);

            if (this.maps != null)
            {

                foreach (TimeMap zeitMap in maps)
                {
                    // One time-map element per array entry, in array order; empty fields are left
                    // out instead of being written as empty attributes.
                    XmlNode zeitMapNode = doc.CreateNode(XmlNodeType.Element, "time-map", null);

                    if (!string.IsNullOrEmpty(zeitMap.tmDays))
                        AppendAttr(doc, zeitMapNode, "days", zeitMap.tmDays);

                    if (!string.IsNullOrEmpty(zeitMap.tmStart_h))
                        AppendAttr(doc, zeitMapNode, "start-h", zeitMap.tmStart_h);

                    if (!string.IsNullOrEmpty(zeitMap.tmStart_m))
                        AppendAttr(doc, zeitMapNode, "start-m", zeitMap.tmStart_m);

                    if (!string.IsNullOrEmpty(zeitMap.tmEnd_h))
                        AppendAttr(doc, zeitMapNode, "end-h", zeitMap.tmEnd_h);

                    if (!string.IsNullOrEmpty(zeitMap.tmEnd_m))
                        AppendAttr(doc, zeitMapNode, "end-m", zeitMap.tmEnd_m);

                    pseudoNode.AppendChild(zeitMapNode);
                }
            }
        }
    }

}
