/*
 * Holds two helpers for admin traffic. One is a holder that pairs an HttpWebRequest with caller
 * state. The other is a parser that turns a "show" XML reply into call diversions plus the user's
 * gi and text attributes.
 */
using pelvovo.ldap;
using pelvovo.pbx.com.pelvovo.www;
using pelvovo.util;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;

namespace pelvovo.pbx
{
  /// <summary>
  /// Carries the request together with an opaque caller object, so both can travel as one state
  /// value.
  /// </summary>
  internal class LowerHttpAdminContext
  {
    internal HttpWebRequest http;
    internal object userContext;
    public LowerHttpAdminContext(HttpWebRequest http, object userContext)
    {
      this.http = http;
      this.userContext = userContext;
    }
  }
  
  internal class AdminUtil
  {
    #region common admin functions
    /// <summary>
    /// Each "user" child of a top-level "show" element (name matched ignoring case) sets gi and
    /// description, with null for a missing attribute, so the last user wins. Each "cd" child
    /// becomes a Diversion holding its raw XML. The array has 20 fixed slots: further cd entries
    /// are dropped and unused slots stay null.
    /// </summary>
    internal static Diversion[] Read_Diversions_Et_Al(XmlDocument doc, ref string gi, ref string description)
    {
      Diversion[] diversions = new Diversion[20];
      int idx = 0;
      foreach (XmlNode n in doc.ChildNodes) 
      {
        if (n.NodeType == XmlNodeType.Element && n.Name.Equals("show")) 
        {
          foreach (XmlNode r in n.ChildNodes) 
            if (String.Compare("user", r.Name, true) == 0) 
            {
              XmlAttribute giAttr = r.Attributes["gi"];
              gi = (giAttr != null) ? giAttr.Value : null;

              XmlAttribute textAttr = r.Attributes["text"];
              description = (textAttr != null) ? textAttr.Value : null;

              foreach (XmlNode cd in r.ChildNodes) 
              {
                if (cd.Name.Equals("cd") && (idx < diversions.Length)) 
                {

                  Diversion d = new Diversion();
                  diversions[idx++] = d;
                  d.xml = cd.OuterXml;

                  foreach (XmlAttribute a in cd.Attributes) 
                  {
                    // cfu, cfb and cfnr map to their own types only when "type" is the cd
                    // element's sole attribute. For example, <cd type="cfb"/> gives CFB, while
                    // adding any other attribute gives CCFU.
                    if (a.Name.Equals("type")) 
                    {
                      if (a.Value.Equals("cfu")) 
                      {
                        d.type = (cd.Attributes.Count > 1) ? IDiversionType.CCFU : IDiversionType.CFU; // because of activateNoAnswerCFButDeactivated we give another diversion which is deactivated
                      }
                      else if (a.Value.Equals("cfb")) 
                      {
                        d.type = (cd.Attributes.Count > 1) ? IDiversionType.CCFU : IDiversionType.CFB;
                      }
                      else if (a.Value.Equals("cfnr")) 
                      {
                        d.type = (cd.Attributes.Count > 1) ? IDiversionType.CCFU : IDiversionType.CFNR;
                      }
                    }
                    // A child with a following sibling means the cd has several targets, which
                    // turns any plain CFU, CFB or CFNR into CCFU.
                    foreach (XmlNode e in cd.ChildNodes) 
                    {
                      if (e.NextSibling != null) { // if there are more targets then settle it
                        switch (d.type) 
                        {
                          case IDiversionType.CFU:
                          case IDiversionType.CFNR:
                          case IDiversionType.CFB:
                            // all CC
                            d.type = IDiversionType.CCFU;
                            break;
                        }
                      }
                      if (e.Name.Equals("ep"))
                        foreach (XmlAttribute h in e.Attributes) 
                        {
                          if (h.Name.Equals("e164")) 
                          {
                            // dest takes the value of the e164 or h323 attribute that comes last.
                            // Across several ep children, the last one wins.
                            d.dest = h.Value;
                          }
                          else if (h.Name.Equals("h323")) 
                          {
                            d.dest = h.Value;
                          }
                        }
                    }
                  }
                }
              }
            }
          }
        }
        return diversions;
    }
    #endregion // common
  }
}
