using System.Collections.Generic;
using System.Xml;

namespace pelvovo.pbx
{
    /// <summary>
    /// This class allows a low level access to the configuration that was 
    /// retrieved by a call to GET_USERCFG.
    /// The configration data can be read and deleted.
    /// The configuration data can also be built in this class and be send via PUT_USERCFG.
    /// Defining and adding via this class allows to retrieve LDAP data.
    /// -------
    /// For each node that is found in the configuration data (e.g. /usercfg/ldap)
    /// a XMLList will be generated. 
    /// It allows to search, add and delete nodes. If a node is to be added that is already in the configuration
    /// the node will no be added again.
    /// </summary>
    internal class ConfigXmlList : IConfigXmlList
    {

        /// <summary>
        /// For all branches the complete XML document will be stored in this variable.
        /// </summary>
        XmlDocument doc;

        /// <summary>
        /// The root node of the entire XMLList
        /// </summary>
        string rootNode;

        /// <summary>
        /// Add the xml to the doc. 
        /// If sonfig data (that was retrieved via LDAP) should be used the tag is built as follows:
        /// "usercfg/ldap" the xml-string then has to be in the form "&lt;usercfg>&lt;ldap>.....&lt;/ldap>&lt;/usercfg>"
        /// </summary>
        /// <param name="xml"></param>
        public void FromXml(string rootNode, string xml)
        {
            // FromXml must run before AddNode, because AddNode uses doc without a null check.
            this.rootNode = rootNode;

            // The fragment is wrapped in the root element so the document has a single root even
            // if xml holds several siblings. Example: root "usercfg" and "<ldap/>" give
            // "<usercfg><ldap/></usercfg>".
            if (rootNode != null && xml != null)
                xml = string.Format("<{0}>{1}</{2}>", rootNode, xml, rootNode);

            doc = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while parsing.
            doc.XmlResolver = null;
            // Malformed xml makes the InnerXml assignment throw. A null xml leaves an empty
            // document.
            if (xml != null)
                doc.InnerXml = xml;
        }

        /// <summary>
        /// This function converts the current table and parameter list to an XML string.
        /// </summary>
        /// <returns>XML string</returns>
        public string ToXmlString()
        {
            // Returns only the content inside the root, which removes the wrapper added in
            // FromXml. An empty document gives null because the indexer returns null out of range.
            if (doc == null || doc.ChildNodes[0] == null)
                return null;

            return doc.ChildNodes[0].InnerXml;
        }

        /// <summary>
        /// Check if a node exist and returns true or false.
        /// </summary>
        /// <returns></returns>
        internal bool SearchNode(string node, string attr, string value)
        {
            if (doc != null && doc.ChildNodes != null)
            {
                XmlNode root = doc.ChildNodes[0];
                XmlNode topNode = root;
                if (topNode != null && topNode.ChildNodes != null && topNode.ChildNodes.Count > 0)
                {
                    // Matches children of the root that have the given name and attribute value.
                    // Example: "ldap", "cn", "x" gives "//usercfg/ldap[@cn='x']".
                    string xPathString = string.Format("//{0}/{1}[@{2}='{3}']", topNode.Name, node, attr, value);
                    XmlNodeList list = doc.SelectNodes(xPathString);
                    return list != null && list.Count > 0;
                }
            }
            return false;
        }


        /// <summary>
        /// Searches the Node and returns it if it exist.
        /// </summary>
        /// <returns>Xmlnode</returns>
        private XmlNode GetNode(string node, string attr, string value)
        {
            if (doc != null && doc.ChildNodes != null)
            {
                XmlNode root = doc.ChildNodes[0];
                XmlNode topNode = root;
                if (topNode != null && topNode.ChildNodes != null && topNode.ChildNodes.Count > 0)
                {
                    string xPathString = string.Format("//{0}/{1}[@{2}='{3}']", topNode.Name, node, attr, value);
                    XmlNodeList list = doc.SelectNodes(xPathString);
                    if (list == null)
                    {
                        return null;
                    }
                    // The first match, or null when the list is empty.
                    return list[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the XMLDocument generated from Input XML string.
        /// </summary>
        /// <returns>XMLDocument</returns>
        internal XmlDocument GetDoc()
        {
            return doc;
        }

        /// <summary>
        /// Removes the Node 
        /// </summary>
        /// <returns>True if node was deleted, false if node is not found</returns>
        internal bool RemoveNode(string node, string attr, string value)
        {
            // Only the first matching node is removed, so duplicates would need repeated calls.
            XmlNode delNode = GetNode(node, attr, value);
            if (delNode != null && delNode.ParentNode != null)
            {
                delNode.ParentNode.RemoveChild(delNode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add the Node and return true. If Node is allready in List, return false.
        /// If root node is not found, generate empty root node.
        /// </summary>
        /// <returns>True if node is added, false if node not added</returns>
        internal bool AddNode(string node, string attr, string value)
        {
            XmlNode tmp = GetNode(node, attr, value);
            // The same name, attribute and value test that SearchNode uses keeps duplicates out.
            if (tmp != null) return false;

            // An empty document first gets a root named after rootNode, so AddNode also works
            // without loaded data.
            if (doc.FirstChild == null)
            {
                tmp = doc.CreateNode(XmlNodeType.Element, rootNode, null);
                doc.AppendChild(tmp);
            }

            tmp = doc.CreateNode(XmlNodeType.Element, node, null);
            XmlAttribute attribute = doc.CreateAttribute(attr);
            attribute.Value = value;
            tmp.Attributes.Append(attribute);
            doc.FirstChild.AppendChild(tmp);

            return true;
        }
    }
}
