/*
 * Declares the contracts of the LDAP lookup layer. ILdap runs searches with explicit connection
 * data and an opaque user context, then exposes the response through methods that take that
 * response object as ctx. ILdapConfig holds the server settings, attribute lists and
 * number-handling rules, and its attrPool maps attribute names to ILdapAttribute values and those
 * to an ILdapAttributeSemantic. ILdapGui is the callback side: it receives search responses,
 * warnings and ILdapResponseCode errors. ILdapStatistics exposes resettable query and answer
 * counters.
 */
using System;

namespace pelvovo.ldap
{
    #region ILdapStatistics
    /// <summary>
    /// Read-only 64-bit counters for issued queries and their answers, where successes are split
    /// into answers with and without entries, plus a reset and a text summary for support output.
    /// </summary>
    public interface ILdapStatistics
    {
        ulong queries { get; }
        ulong answers_success { get; }
        ulong answers_success_entries { get; }
        ulong answers_success_no_entries { get; }
        ulong answers_error { get; }
        ulong answers_error_limit { get; }

        void Reset();

        string GetSupportStatistics();
    }
    #endregion //ILdapStatistics

    #region ILdap
    public interface ILdap
    {
        void Clear();
        /// <summary>
        /// Connection data travels with every query instead of being fixed at creation, so one
        /// instance can serve different servers; userContext is an opaque object that the caller
        /// gets back with the response.
        /// </summary>
        void Query(string server, ulong port, bool ldapTLS, string user, string pw, string baseDN, string filter, string[] attrs, ulong sizeLimit, object userContext);
        /// <summary>
        /// Both readers return bool, so a caller can drive a while loop on them, with
        /// GetNextAttribute handing each name and value pair out through out parameters.
        /// </summary>
        bool GetNextObject(object ctx);
        bool GetNextAttribute(object ctx, out string name, out string value);

        void RewindAttributes(object ctx);
        void RewindResponse(object ctx);

        string CalcDisplayFromReverseLookupResponse(ILdapConfig config, object ctx, int matchedIndex);
        /// <summary>
        /// The out matchedIndex has the same type and role as the matchedIndex argument of
        /// CalcDisplayFromReverseLookupResponse, so a successful match can be passed straight on to
        /// build the display text.
        /// </summary>
        bool IsReverseLookupMatching(ILdapConfig config, string lookupNumber, object ctx, out int matchedIndex);
        string CalcDisplayFromForwardResponse(ILdapConfig config, object ctx);

        string GetSupportStatistics();
    }
    #endregion //ILdap interface

    #region ILdapAttribute
    /// <summary>
    /// Member names are spelled exactly like LDAP attribute names because ILdapUtil.MakeFilterTerm
    /// formats the enum value by its name into the filter, so (cn, "x", false) becomes "(cn=x)";
    /// renaming a member changes the generated filter.
    /// </summary>
    public enum ILdapAttribute { UNKNOWN, telephoneNumber, mobile, homePhone, facsimileTelephoneNumber,
        otherTelephoneNumber, otherTelephone, otherMobile, otherHomePhone, cn, sn, givenName, company, displayName, distinguishedName,
        info, l, city, mail, email, objectClass, st, streetAddress, street, postalCode, c, country, title, url, department,
        description, roomNumber, e164, h323,
        privateAddressPostalCode, privateAddressStreet, privateAddressCity, privateAddressCountry, privatePostalCode, privateStreet, privateCity, privateCountry,
        searchContact, searchNumber, searchIndividual,
        metaSearchText, metaSearchNumber };
    #endregion //ILdapAttribute

    #region ILdapAttributeSemantic
    /// <summary>
    /// Category of an attribute, looked up per ILdapAttribute through
    /// ILdapAttributePool.GetAttributeSemanticByType.
    /// </summary>
    public enum ILdapAttributeSemantic { UNKNOWN, Number, Address, PrivateAddress, Info, Web, Meta, MetaAsOneEqualityTerm }
    #endregion //ILdapAttributeSemantic

    #region ILdapAttributePool
    /// <summary>
    /// Two-step lookup: an attribute name string resolves to an ILdapAttribute, and that type
    /// resolves to its ILdapAttributeSemantic.
    /// </summary>
    public interface ILdapAttributePool
    {
        ILdapAttribute GetAttributeTypeByName(string attr);

        ILdapAttributeSemantic GetAttributeSemanticByType(ILdapAttribute attrType);
    }
    #endregion //ILdapAttributePool

    #region ILdapConfig
    /// <summary>
    /// Its connection properties line up with the first parameters of ILdap.Query (port is UInt64,
    /// the same as ulong), so a config's values can be passed directly into a query.
    /// </summary>
    public interface ILdapConfig
    {
        ILdapAttributePool attrPool { get; }
        string server { get; }
        UInt64 port { get; }
        bool ldapTLS { get; }
        string user { get; }
        string password { get; }
        string baseDN { get; }
        string[] nameAttrs { get; }
        string[] numberAttrs { get; }
        ILdapAttribute[] numberAttrsType { get; }
        string[] displayAttrs { get; }
        string[] detailAttrs { get; }
        string cfgFilter { get; }

        string dlCC { get; }
        string dlAC { get; }
        string dlCol { get; }
        string[] dlCols { get; }
        string dlNTP { get; }
        string dlITP { get; }
        string dlSubscribers { get; }

        string[] queryAttributeList { get; }

        bool StartsWithDlCol(string number);
        /// <summary>
        /// Overload that also hands back, through out match, the text that matched.
        /// </summary>
        bool StartsWithDlCol(string number, out string match);

        bool isConfigOk { get; }
        string XmlFromConfig();

        string TryCanonicalNumberFromPrefixedNumber(string e164);
        string TryDialableNumberFromInternationalNumber(string e164);

        string FilterFromIncomingNumber(string e164);
        /// <summary>
        /// preview and separator are ref parameters, so the caller supplies starting values and
        /// reads back whatever the implementation leaves in them.
        /// </summary>
        string FilterFromUserInput(string input, ref string preview, ref char separator);
        string UserInputFromFilter(ILdapAttribute attr, string value, char separator);

        string FriendlyNameForNumberAttr(string numberAttr);

        string MergeFilters(string filter);

        string Fulltext_FilterFromUserInput(string input, ref char separator);

        bool IsSubstringAttribute(string attr);
    }
    #endregion //ILdapConfig

    #region ILdapGui
    /// <summary>
    /// Receiver for the results of a search: the response object with the caller's state, logged
    /// warnings with their exception, and protocol errors as ILdapResponseCode.
    /// </summary>
    public interface ILdapGui
    {
        void LdapGuiOnSearchResponse(object ctx, object userState);
        void LdapGuiLogWarning(string info, Exception exc);
        void LdapGuiResponseError(string info, ILdapResponseCode resultCode);
    }
    #endregion //ILdapGui

    #region ILdapResponseCode
    /// <summary>
    /// Numeric values follow the LDAP protocol result codes, so a raw code from a server can be
    /// cast to this enum; the RESERVED entries fill the unassigned gaps so that every value in the
    /// sequence has a name.
    /// </summary>
    public enum ILdapResponseCode{    LDAP_RES_SUCCESS = 0x00,
    LDAP_RES_OPERATIONSERROR = 0x01,
    LDAP_RES_PROTOCOLERROR = 0x02,
    LDAP_RES_TIMELIMITEXCEEDED = 0x03,
    LDAP_RES_SIZELIMITEXCEEDED = 0x04,
    LDAP_RES_COMPAREFALSE = 0x05,
    LDAP_RES_COMPARETRUE = 0x06,
    LDAP_RES_AUTHMETHODNOTSUPPORTED = 0x07,
    LDAP_RES_STRONGAUTHREQUIRED = 0x08,
    LDAP_RES_RESERVED_9 = 0x09,
    LDAP_RES_REFERRAL = 0x0a,
    LDAP_RES_ADMINLIMITEXCEEDED = 0x0b,
    LDAP_RES_UNAVAILABLECRITICALEXTENSION = 0x0c,
    LDAP_RES_CONFIDENTIALITYREQUIRED = 0x0d,
    LDAP_RES_SASLBINDINPROGRESS = 0x0e,
    LDAP_RES_RESERVED_15 = 0x0f,
    LDAP_RES_NOSUCHATTRIBUTE = 0x10,
    LDAP_RES_UNDEFINEDATTRIBUTETYPE = 0x11,
    LDAP_RES_INAPPROPRIATEMATCHING = 0x12,
    LDAP_RES_CONSTRAINTVIOLATION = 0x13,
    LDAP_RES_ATTRIBUTEORVALUEEXISTS = 0x14,
    LDAP_RES_INVALIDATTRIBUTESYNTAX = 0x15,
    LDAP_RES_RESERVED_22 = 0x16,
    LDAP_RES_RESERVED_23 = 0x17,
    LDAP_RES_RESERVED_24 = 0x18,
    LDAP_RES_RESERVED_25 = 0x19,
    LDAP_RES_RESERVED_26 = 0x1a,
    LDAP_RES_RESERVED_27 = 0x1b,
    LDAP_RES_RESERVED_28 = 0x1c,
    LDAP_RES_RESERVED_29 = 0x1d,
    LDAP_RES_RESERVED_30 = 0x1e,
    LDAP_RES_RESERVED_31 = 0x1f,
    LDAP_RES_NOSUCHOBJECT = 0x20,
    LDAP_RES_ALIASPROBLEM = 0x21,
    LDAP_RES_INVALIDDNSYNTAX = 0x22,
    LDAP_RES_RESERVED_35 = 0x23,
    LDAP_RES_ALIASDEREFERENCINGPROBLEM = 0x24,
    LDAP_RES_RESERVED_37 = 0x25,
    LDAP_RES_RESERVED_38 = 0x26,
    LDAP_RES_RESERVED_39 = 0x27,
    LDAP_RES_RESERVED_40 = 0x28,
    LDAP_RES_RESERVED_41 = 0x29,
    LDAP_RES_RESERVED_42 = 0x2a,
    LDAP_RES_RESERVED_43 = 0x2b,
    LDAP_RES_RESERVED_44 = 0x2c,
    LDAP_RES_RESERVED_45 = 0x2d,
    LDAP_RES_RESERVED_46 = 0x2e,
    LDAP_RES_RESERVED_47 = 0x2f,
    LDAP_RES_INAPPROPRIATEAUTHENTICATION = 0x30,
    LDAP_RES_INVALIDCREDENTIALS = 0x31,
    LDAP_RES_INSUFFICIENTACCESSRIGHTS = 0x32,
    LDAP_RES_BUSY = 0x33,
    LDAP_RES_UNAVAILABLE = 0x34,
    LDAP_RES_UNWILLINGTOPERFORM = 0x35,
    LDAP_RES_LOOPDETECT = 0x36,
    LDAP_RES_RESERVED_55 = 0x37,
    LDAP_RES_RESERVED_56 = 0x38,
    LDAP_RES_RESERVED_57 = 0x39,
    LDAP_RES_RESERVED_58 = 0x3a,
    LDAP_RES_RESERVED_59 = 0x3b,
    LDAP_RES_RESERVED_60 = 0x3c,
    LDAP_RES_RESERVED_61 = 0x3d,
    LDAP_RES_RESERVED_62 = 0x3e,
    LDAP_RES_RESERVED_63 = 0x3f,
    LDAP_RES_NAMINGVIOLATION = 0x40,
    LDAP_RES_OBJECTCLASSVIOLATION = 0x41,
    LDAP_RES_NOTALLOWEDONNONLEAF = 0x42,
    LDAP_RES_NOTALLOWEDONRDN = 0x43,
    LDAP_RES_ENTRYALREADYEXISTS = 0x44,
    LDAP_RES_OBJECTCLASSMODSPROHIBITED = 0x45,
    LDAP_RES_RESERVED_70 = 0x47,
    LDAP_RES_AFFECTSMULTIPLEDSAS = 0x47,
    };
    #endregion //ILdapResponseCode

}
