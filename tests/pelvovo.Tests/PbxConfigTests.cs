/*
 * Tests the configuration round trip of the PBX wrapper through swconfig.xml, plus two parsers of
 * admin "show" replies: one for a night-switch user whose submit URL is rebuilt, and one for the
 * call diversions of a user. The static constructor points the private application-data path of
 * UtilFileIO at a fresh temporary folder. This gives each test run its own configuration file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using pelvovo.pbx;
using Xunit;

namespace pelvovo.Tests
{
  public class PbxConfigTests
  {
    static PbxConfigTests()
    {
      // swconfig.xml goes to the application data folder: a folder of this test run
      string dir = Path.Combine(Path.GetTempPath(), "pelvovo-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      // The static constructor runs before the first test of the class, so the path is replaced
      // before anything writes the file.
      typeof(pelvovo.util.UtilFileIO).GetField("_pathApplicationData", BindingFlags.NonPublic | BindingFlags.Static)
        .SetValue(null, Path.Combine(dir, "cfg"));
    }

    [Fact]
    public void SwconfigIsWrittenAndReadBack()
    {
      // One wrapper writes every section: plain values, LDAP settings, waiting-queue entries and
      // message templates. A second wrapper, created fresh, must then read all of them back.
      IPbxWrapper pbx = new PbxWrapperCreator().create(new RecordingPbxGui());
      pbx.ConfigSetValue("url", "https://pbx.example.org/PBX0/user.soap");
      pbx.ConfigSetValue("password", "op-secret");
      pbx.ConfigSetLdapConfig("ldap.example.org:389", false, "cn=reader", "ldap-secret", "dc=example", "telephoneNumber:Office,mobile",
        "sn,*company", "displayName", "mail", "49", "7031", "0", "0", "00", null, null);
      pbx.ConfigSetWqConfig(new[] {
        new WqConfig("wq1", "Sales", "Night", IBoolState.OverrideTrue, new[] { new TimeMap("01234", "8", "0", "17", "30") }, true),
        new WqConfig("wq2", "Support", null, IBoolState.Auto, null, false) });
      pbx.ConfigSetMessageTemplates(new[] { new MessageTemplateConfig { menuLabel = "Back", subject = "Call back", body = "Please call" } });
      pbx.ConfigWriteToFile();

      string file = pelvovo.util.UtilFileIO.GetApplicationDataPath() + @"\swconfig.xml";
      // The operator password must not be readable in the file, yet ConfigGetValue returns it
      // unchanged after the read.
      Assert.DoesNotContain("op-secret", File.ReadAllText(file));
      // the path is joined with '\' (Windows); Mono's XmlDocument.Load reads it as the path with '/'
      Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', '/')));
      File.Copy(file, file.Replace('\\', '/'), true);

      RecordingPbxGui gui = new RecordingPbxGui();
      IPbxWrapper read = new PbxWrapperCreator().create(gui);
      read.ConfigReadFromFile();
      // RecordingPbxGui puts exceptions, warnings and notifications in this list, so an empty list
      // means the read reported none of them.
      Assert.Empty(gui.notifications);
      Assert.Equal("https://pbx.example.org/PBX0/user.soap", read.ConfigGetValue("url"));
      Assert.Equal("op-secret", read.ConfigGetValue("password"));

      string server = null, user = null, password = null, baseDN = null, numberAttrs = null, nameAttrs = null, displayAttrs = null,
        detailAttrs = null, cc = null, ac = null, col = null, ntp = null, itp = null, filter = null, subscribers = null;
      // tls starts as true, so the false read back comes from the file and not from the initial
      // value.
      bool tls = true;
      read.ConfigGetLdapConfig(ref server, ref tls, ref user, ref password, ref baseDN, ref numberAttrs, ref nameAttrs, ref displayAttrs,
        ref detailAttrs, ref cc, ref ac, ref col, ref ntp, ref itp, ref filter, ref subscribers);
      Assert.Equal("ldap.example.org:389", server);
      Assert.False(tls);
      Assert.Equal("ldap-secret", password);
      Assert.Equal("telephoneNumber:Office,mobile", numberAttrs);
      Assert.Equal("sn,*company", nameAttrs);

      WqConfig[] wqs = read.ConfigGetWqConfig();
      Assert.Equal(2, wqs.Length);
      Assert.Equal("wq1", wqs[0].wqIndex);
      Assert.Equal("Sales", wqs[0].wqName);
      Assert.Equal("Night", wqs[0].divNightSwitch);
      Assert.Equal(IBoolState.OverrideTrue, wqs[0].boolState);
      Assert.True(wqs[0].showConnectedCalls);
      Assert.Equal("17", Assert.Single(wqs[0].maps).tmEnd_h);
      Assert.Equal("Support", wqs[1].wqName);
      Assert.False(wqs[1].showConnectedCalls);

      MessageTemplateConfig template = Assert.Single(read.ConfigGetMessageTemplates());
      Assert.Equal("Back", template.menuLabel);
      Assert.Equal("Call back", template.subject);
      Assert.Equal("Please call", template.body);
    }

    [Fact]
    public void AdminShowReplyOfANightSwitchGivesItsSubmitUrl()
    {
      XmlDocument doc = new XmlDocument();
      // The user element carries a pseudo bool object with one time map, so FromXmlNode gives the
      // user a ConfigBool.
      doc.LoadXml("<show><user cn='Sales-nightswitch' guid='g1' text='Night A' hide='true' loc='HQ'>"
        + "<pseudo type='bool' bool-man='1' true-time='x'><time-map days='06' start-h='8' start-m='0' end-h='17' end-m='30'/>"
        + "</pseudo></user></show>");
      ConfigUser user = new ConfigUser();
      user.FromXmlNode(doc.SelectSingleNode("/show/user"));

      ConfigBool pseudo = Assert.IsType<ConfigBool>(user.configPseudo);
      Assert.Equal("1", pseudo.BoolMan);
      Assert.Equal("06", Assert.Single(pseudo.maps).tmDays);
      // hide='true' becomes hide=on, the space in the text becomes "+", and the two digits of days
      // '06' become mon=on and sun=on. The one filled time map is followed by two empty time-map
      // blocks.
      Assert.Equal("&guid=g1&text=Night+A&cn=Sales-nightswitch&hide=on&loc=HQ&true-time=x&bool-man=1"
        + "&mon=on&sun=on&start-h=8&start-m=0&end-h=17&end-m=30&time-map=&start-h=&start-m=&end-h=&end-m=&time-map=",
        user.CalcSubmitURL("other"));
    }

    [Fact]
    public void DiversionsAreReadFromAShowReply()
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml("<show><user cn='A' gi='7' text='Alice'><cd type='cfu'><ep e164='200'/></cd>"
        + "<cd type='cfb' bool='B'><ep h323='bob'/></cd><cd type='cfnr'><ep e164='1'/><ep e164='2'/></cd></user></show>");
      string gi = null, description = null;
      // Each cd element gives one diversion, and gi and text come back through the ref arguments.
      IDiversion[] divs = AdminUtil.Read_Diversions_Et_Al(doc, ref gi, ref description);

      Assert.Equal("7", gi);
      Assert.Equal("Alice", description);
      Assert.Equal(IDiversionType.CFU, divs[0].type);
      Assert.Equal("200", divs[0].dest);
      // Both the cfb entry, which has a bool attribute, and the cfnr entry come back as CCFU. The
      // h323 name serves as the destination when no e164 is given.
      Assert.Equal(IDiversionType.CCFU, divs[1].type);
      Assert.Equal("bob", divs[1].dest);
      Assert.Equal(IDiversionType.CCFU, divs[2].type);
      // The array is longer than the three diversions read, so the end of the list is marked by a
      // null entry, not by the array length.
      Assert.Null(divs[3]);
    }
  }
}
