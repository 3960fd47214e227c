using System.IO;
using System.DirectoryServices.Protocols;
using System.Security.Cryptography.X509Certificates;

namespace pelvovo.ldap
{
    /// <summary>
    /// Static entry point that only forwards each call to Ldap and adds no logic of its own.
    /// </summary>
    public static class ILdapCreator
    {
        /// <summary>
        /// ILdap:     instantiates LDAP-manager and starts working asynchronously
        /// </summary>
        /// <param name="gui">callbacks for error and data indication as well as ui-access</param>
        /// <returns>instance of the configured LDAP-manger</returns>


        public static ILdap Create(ILdapGui gui)
        {
            return Ldap.Create(gui);
        }

        public static ILdapConfig ConfigFromXml(string xml)
        {
            return Ldap.ConfigFromXml(xml);
        }

        public static string XmlFromAttrs(
            string server, string user, string password, string baseDN,
            string numberAttrs, string nameAttrs,
            string displayAttrs, string detailAttrs, string dlCC, string dlAC, string dlCol, string dlNTP, string dlITP,
            string filter)
        {
            // This overload always passes false as the second argument and null as the last, so
            // callers cannot set either of them.
            return Ldap.XmlFromAttrs(server, false, user, password, baseDN, numberAttrs, nameAttrs, displayAttrs, detailAttrs, dlCC, dlAC, dlCol, dlNTP, dlITP, filter, null);
        }
    }
}
