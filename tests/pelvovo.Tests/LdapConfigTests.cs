/*
 * Builds LDAP configurations through the XML helpers of ILdapUtil and checks the parsed
 * ILdapConfig. The checks cover how its fields read back, how incomplete input is refused, how
 * typed names and incoming numbers become LDAP filters, and how numbers convert between dialled
 * and international forms. Most tests share the configuration from Xml and Config, so the expected
 * filters and numbers follow from the attribute lists and number prefixes given there.
 */
using pelvovo.ldap;
using Xunit;

namespace pelvovo.Tests
{
  public class LdapConfigTests
  {
    /// <summary>
    /// Only the base DN and the number attribute list vary, and a null for either makes the config
    /// incomplete. In "telephoneNumber:Office" the text after the colon is the friendly name, and
    /// "*company" marks a substring attribute.
    /// </summary>
    private static string Xml(string baseDN, string numberAttrs)
    {
      return ILdapUtil.XmlFromAttrs("ldap.example.org:3268", true, "cn=reader", "s3cret", baseDN,
        numberAttrs, "sn,givenName,*company", "displayName", "department,mail",
        "49", "7031", "0", "0", "00", "(objectClass=person)", null);
    }

    private static ILdapConfig Config()
    {
      return ILdapUtil.ConfigFromXml(Xml("dc=example,dc=org", "telephoneNumber:Office,mobile"));
    }

    [Fact]
    public void ConfigXmlIsReadBackWithThePasswordEncrypted()
    {
      string xml = Xml("dc=example,dc=org", "telephoneNumber:Office,mobile");
      // The password is absent from the XML text yet comes back from ConfigFromXml, so it is
      // stored in a reversible form.
      Assert.DoesNotContain("s3cret", xml);

      ILdapConfig cfg = ILdapUtil.ConfigFromXml(xml);
      Assert.True(cfg.isConfigOk);
      Assert.Equal("ldap.example.org", cfg.server);
      Assert.Equal(3268UL, cfg.port);
      Assert.True(cfg.ldapTLS);
      Assert.Equal("cn=reader", cfg.user);
      Assert.Equal("s3cret", cfg.password);
      Assert.Equal("(objectClass=person)", cfg.cfgFilter);
      Assert.Equal(new[] { "telephoneNumber", "mobile" }, cfg.numberAttrs);
      Assert.Equal(new[] { ILdapAttribute.telephoneNumber, ILdapAttribute.mobile }, cfg.numberAttrsType);
      Assert.Equal("Office", cfg.FriendlyNameForNumberAttr("telephoneNumber"));
      Assert.True(cfg.IsSubstringAttribute("company"));
      // The query list holds the name, number, display and detail attributes in that order, with
      // the "*" marker and the ":Office" suffix removed.
      Assert.Equal(new[] { "sn", "givenName", "company", "telephoneNumber", "mobile", "displayName", "department", "mail" },
        cfg.queryAttributeList);
    }

    [Fact]
    public void OlderCreatorWritesEachValueToItsOwnAttribute()
    {
      ILdapConfig cfg = ILdapUtil.ConfigFromXml(ILdapCreator.XmlFromAttrs("ldap.example.org", "cn=reader", "pw", "dc=org",
        "mobile", "sn", null, null, "49", "7031", "0", "0", "00", "(objectClass=person)"));
      Assert.Equal("cn=reader", cfg.user);
      Assert.False(cfg.ldapTLS);
      Assert.Equal("(objectClass=person)", cfg.cfgFilter);
    }

    [Fact]
    public void IncompleteConfigIsRefused()
    {
      Assert.False(ILdapUtil.ConfigFromXml(Xml(null, "mobile")).isConfigOk);
      Assert.False(ILdapUtil.ConfigFromXml(Xml("dc=org", null)).isConfigOk);
    }

    [Fact]
    public void UserInputGivesAFilterOverTheNameAttributes()
    {
      ILdapConfig cfg = Config();
      string preview = null;
      char separator = ' ';
      // Each space-separated word goes to the next name attribute with a trailing wildcard: the
      // first word to sn, the second to givenName.
      Assert.Equal("(&(sn=Mei*)(givenName=Ha*))", cfg.FilterFromUserInput("Mei Ha", ref preview, ref separator));
      Assert.Equal("sn=Mei* givenName=Ha*", preview);

      // The full-text form instead tries every word against every name attribute, putting a
      // leading wildcard only on the substring attribute company. It ANDs the per-word ORs.
      Assert.Equal("(&(|(sn=Mei*)(givenName=Mei*)(company=*Mei*))(|(sn=Ha*)(givenName=Ha*)(company=*Ha*)))",
        cfg.Fulltext_FilterFromUserInput("Mei Ha", ref separator));

      Assert.True(ILdapUtil.LooksLikeLDAPFilter("(&(sn=Mei*)(givenName=Ha*))"));
      Assert.False(ILdapUtil.LooksLikeLDAPFilter("Mei Ha"));
    }

    [Fact]
    public void IncomingNumberIsSearchedAsDialledCanonicalAndWithWildcards()
    {
      // The dialled "0123" is searched three ways in each number attribute: as given, as
      // "+497031123", and as "+49" followed by its digits with "*" between them, so stored numbers
      // with spacing also match.
      Assert.Equal("(&(|(telephoneNumber=0123)(telephoneNumber=+497031123)(telephoneNumber=+49*7*0*3*1*1*2*3)"
        + "(mobile=0123)(mobile=+497031123)(mobile=+49*7*0*3*1*1*2*3)))", Config().FilterFromIncomingNumber("0123"));

      ILdapConfig meta = ILdapUtil.ConfigFromXml(Xml("dc=meta", "metaSearchNumber:Phone"));
      // A metaSearchNumber attribute gets only the "+" form, with no dialled or wildcard variants.
      Assert.Equal("(metaSearchNumber=+497031123)", meta.FilterFromIncomingNumber("0123"));
    }

    [Fact]
    public void NumbersConvertBetweenPrefixedAndCanonicalForms()
    {
      ILdapConfig cfg = Config();
      // Traced: "0123" gains "+49" and "7031" after its leading "0". "0089123" gains only "+49"
      // after "00". "00044201234" keeps its own digits after "000". "123" has no leading zero and
      // is left as it is.
      Assert.Equal("+497031123", cfg.TryCanonicalNumberFromPrefixedNumber("0123"));
      Assert.Equal("+4989123", cfg.TryCanonicalNumberFromPrefixedNumber("0089123"));
      Assert.Equal("+44201234", cfg.TryCanonicalNumberFromPrefixedNumber("00044201234"));
      Assert.Equal("123", cfg.TryCanonicalNumberFromPrefixedNumber("123"));

      Assert.Equal("0123", cfg.TryDialableNumberFromInternationalNumber("+49 7031 123"));
      // The reverse direction drops spaces and the "(0)" and yields the same dialled forms.
      Assert.Equal("0089123", cfg.TryDialableNumberFromInternationalNumber("+49 (0)89 123"));
      Assert.Equal("00044201234", cfg.TryDialableNumberFromInternationalNumber("+44 20 1234"));
    }
  }
}
