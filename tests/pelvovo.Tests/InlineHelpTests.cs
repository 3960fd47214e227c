/*
 * Loads the manual's table of contents from the Inline-Help folder beside the test assembly. It
 * then checks that each entry has a name and a page file whose root element is a WPF FlowDocument
 * in the XAML presentation namespace.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace pelvovo.Tests
{
  // The manual that the help screen shows: copied beside the executable (and this test), read by UtilFileIO.
  public class InlineHelpTests
  {
    [Fact]
    public void EveryPageOfTheTableOfContentsIsAFlowDocument()
    {
      string dir = Path.Combine(Path.GetDirectoryName(typeof(InlineHelpTests).Assembly.Location), "Inline-Help");
      XmlDocument toc = new XmlDocument();
      toc.Load(Path.Combine(dir, "manual-toc.xml"));

      XmlNodeList entries = toc.SelectNodes("//toc/tocentry");
      Assert.NotEmpty(entries);
      foreach (XmlNode entry in entries)
      {
        // A missing name or file attribute makes the indexer return null, so the test then fails
        // with an exception rather than an assertion.
        Assert.False(string.IsNullOrEmpty(entry.Attributes["name"].Value));
        XmlDocument page = new XmlDocument();
        page.Load(Path.Combine(dir, entry.Attributes["file"].Value));
        Assert.Equal("FlowDocument", page.DocumentElement.LocalName);
        Assert.Equal("http://schemas.microsoft.com/winfx/2006/xaml/presentation", page.DocumentElement.NamespaceURI);
      }
    }
  }
}
