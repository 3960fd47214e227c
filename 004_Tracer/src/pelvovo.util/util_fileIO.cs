using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace pelvovo.util
{
  public static class UtilFileIO
  {
    #region Public methods

    public static void WriteToIsolatedStorage(string file, XmlDocument doc)
    {
      // Every failure is swallowed, so the caller cannot tell whether the file was written.
      try
      {
        IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
        // FileMode.Create truncates an existing file.
        IsolatedStorageFileStream isofs = new IsolatedStorageFileStream(file, FileMode.Create, FileAccess.Write, isoFile);

        XmlTextWriter xmltw = new XmlTextWriter(isofs, System.Text.Encoding.UTF8);
        xmltw.Indentation = 4;
        xmltw.IndentChar = ' ';
        xmltw.Formatting = Formatting.Indented;

        doc.WriteTo(xmltw);
        xmltw.Flush();
        // Closing the writer also closes the isolated storage stream.
        xmltw.Close();
      }
      catch { }
    }

    public static XmlDocument ReadFromIsolatedStorage(string file)
    {
      // A missing or unreadable file gives null, unlike ReadFromApplicationData, which gives an
      // empty document.
      try
      {
        IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
        IsolatedStorageFileStream isofs = new IsolatedStorageFileStream(file, FileMode.Open, FileAccess.Read, isoFile);
        XmlTextReader xmltr = new XmlTextReader(isofs);
        XmlDocument doc = new XmlDocument();
        doc.Load(xmltr);
        xmltr.Close();
        return doc;
      }
      catch { }

      return null;
    }

    public static string GetIsolatedStoragePath(string file)
    {
      // There is no interface that returns the path, so use reflection...
      try
      {
        IsolatedStorageFile con = IsolatedStorageFile.GetUserStoreForApplication();
        // If the non-public field is not there, GetField gives null and the exception is caught,
        // so null is returned.
        string path = con.GetType()
          .GetField("m_RootDir", BindingFlags.NonPublic | BindingFlags.Instance)
          .GetValue(con).ToString();
        return path;
      }
      catch { }
      return null;
    }

    private static string _pathApplicationData = null;
    private static FileVersionInfo _fileInfo = null;
    private static string _assemblyConfiguration = null;
    private static string _pathProgramFolder = null;

    public static string GetApplicationDataPath()
    {
      // Take the roaming folder instead of ApplicationData-Folder since this
      // folder is the correct place to store user information that should be
      // present on every login computer of this user.

      if (_pathApplicationData == null)
      {
        string specialPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        
        string assemblyConfiguration = null;

        if (_fileInfo == null)
        {
          _fileInfo = UtilFileIO.GetApplicationVersion(out assemblyConfiguration);
        }

        // Builds <ApplicationData>\<CompanyName>\<ProductName> from the entry assembly's version
        // info.
        specialPath = specialPath + "\\" + _fileInfo.CompanyName;
        if (!Directory.Exists(specialPath))
        {
          Directory.CreateDirectory(specialPath);
        }

        specialPath = specialPath + "\\" + _fileInfo.ProductName;
        if (!Directory.Exists(specialPath))
        {
          Directory.CreateDirectory(specialPath);
        }

        // maybe for compatibility, there is a swconfig.xml file in the ApplicationData (Local) for this app:
        string localPath = specialPath.Replace("Roaming", "Local");
        // The Local folder is used only when it already holds swconfig.xml; it is never created
        // here.
        if (File.Exists(localPath + "\\swconfig.xml"))
        {
          specialPath = localPath;
        }

        // Cached for the process, so a swconfig.xml that appears later has no effect.
        _pathApplicationData = specialPath;
      }

      return _pathApplicationData;
    }

    internal static string GetProgramFolderPath()
    {
      if (_pathProgramFolder == null)
      {
        // This is the current directory at the first call. Later changes of the current directory
        // do not move it.
        string currentDir = Environment.CurrentDirectory;
        _pathProgramFolder = currentDir;
      }

      return _pathProgramFolder;
    }

    public static FileVersionInfo GetApplicationVersion(out string assemblyConfiguration)
    {
      assemblyConfiguration = null;

      // File info and configuration are read once. Later calls return the cached values.
      if (_fileInfo == null)
      {
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        _fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(entryAssembly.Location);

        object[] attributes = entryAssembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
        // Only the first AssemblyConfigurationAttribute counts. Without one the configuration
        // stays null.
        if (attributes.Length > 0)
        {
          AssemblyConfigurationAttribute attribute = attributes[0] as System.Reflection.AssemblyConfigurationAttribute;
          _assemblyConfiguration = attribute != null ? attribute.Configuration : null;
        }
      }

      assemblyConfiguration = _assemblyConfiguration;
      return _fileInfo;
    }

    public static void WriteToApplicationData(string file, XmlDocument doc)
    {
      try
      {
        string specialPath = GetApplicationDataPath();
        specialPath = specialPath + @"\" + file;

        // Creates the file or overwrites it.
        XmlTextWriter xmltw = new XmlTextWriter(specialPath, System.Text.Encoding.UTF8);
        xmltw.Indentation = 4;
        xmltw.IndentChar = ' ';
        xmltw.Formatting = Formatting.Indented;

        doc.WriteTo(xmltw);
        xmltw.Flush();
        xmltw.Close();
      }
      catch { }
    }

    /// <summary>
    /// A missing file gives an empty document without a DocumentElement. A file that is not
    /// well-formed still throws from Load.
    /// </summary>
    public static XmlDocument ReadFromApplicationData(string file)
    {
      string specialPath = GetApplicationDataPath();
      specialPath = specialPath + @"\" + file;

      XmlDocument doc = new XmlDocument();

      // Do not throw exceptions, when the config file does not exist:
      if (File.Exists(specialPath))
      {
        doc.Load(specialPath);
      }

      return doc;
    }

    #region Inline Help Support
    private static string GetInlineHelpPath()
    {
      // InlineHelp is attended to be relative to the Program Path, Use here a relative path. Exe Folder in Production and Debug/Release Folder is a difference for development:
      string path = GetProgramFolderPath();  // this is the Debug/Release or normaly, the directory of the executable file
      if (path.Contains(@"\bin\Debug") || path.Contains(@"\bin\Release"))
        path += @"..\..\..";  // two steps back to become the project folder

      path += @"\Inline-Help\";

      // Lookup order: full culture folder such as "de-de\", then the two-letter folder "de\", then
      // Inline-Help itself.
      string locString = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
      if (locString != null)
      {
        locString = locString.ToLower() + "\\";
        if (Directory.Exists(path + locString))
        {
          return path + locString;
        }
      }

      locString = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
      if (locString != null)
      {
        locString = locString.ToLower() + "\\";
        if (Directory.Exists(path + locString))
        {
          return path + locString;
        }
      }

      return path;
    }

    public static XmlDocument ReadInlineHelpXml(string file)
    {
      string path = GetInlineHelpPath();
      path = path + file;

      XmlDocument doc = new XmlDocument();

      // A missing file gives an empty document rather than an exception.
      if (File.Exists(path))
      {
        doc.Load(path);
      }

      return doc;
    }

    /// <summary>
    /// The key is the full path including the culture folder, so each language has its own entry.
    /// Entries are never removed.
    /// </summary>
    private static System.Collections.Hashtable s_flowCache = new System.Collections.Hashtable(30);
    public static FlowDocument ReadInlineHelpFlowDocument(string file, bool tryCache)
    {
      // Catch exception and return a paragraph with the error text on exception. If there is no ContextHelp, an exception
      // should not stop the program. User gets a error message in this case and can contact support if necessary. But 
      // exceptions in ContextHelp treat should be avoided in all cases.
      try
      {
        string extPath = GetInlineHelpPath();
        string fullFile = extPath + file;

        // Callers of the cache all get the same FlowDocument instance.
        if (tryCache && s_flowCache.ContainsKey(fullFile))
        {
          // Give chance for caching:
          return s_flowCache[fullFile] as FlowDocument;
        }

        ParserContext pc = new ParserContext();
        // Relative references in the XAML, such as images, resolve against the help folder.
        pc.BaseUri = new Uri(extPath, UriKind.Absolute);

        System.IO.FileStream fs = new System.IO.FileStream(fullFile, System.IO.FileMode.Open, FileAccess.Read);
        FlowDocument fd = System.Windows.Markup.XamlReader.Load(fs, pc) as FlowDocument;
        fs.Close();

        // A failed load throws before this point, so the error documents below are never cached.
        if (tryCache) s_flowCache.Add(fullFile, fd);  // decide if to cache:

        return fd;
      }
      catch (Exception e) 
      {
        // Callers get a document with the exception message instead of an exception. null comes
        // only if even that fails.
        try
        {
          FlowDocument errorFD = new FlowDocument();
          Paragraph p = new Paragraph(new Run(e.Message));
          errorFD.Blocks.Add(p);
          return errorFD;
        }
        catch { }
      }
      return null;
    }

    public static void PrintInlineHelpFlowDocument(string file)
    {
      if (string.IsNullOrEmpty(file)) return;

      // Configure printer object:
      PrintDialog pd = new PrintDialog();
      // A cancelled dialog prints nothing.
      if (pd.ShowDialog() == false) return;

      // Read all to print:
      FlowDocument allToPrint = ReadInlineHelpFlowDocument(file, false);
      // The document is read without the cache, so the page settings below change a fresh copy,
      // not the one shown on screen.
      allToPrint.PageHeight = pd.PrintableAreaHeight;
      allToPrint.PageWidth = pd.PrintableAreaWidth;
      // 50 device-independent units are 50/96 inch, about 0.52 inch on each side.
      allToPrint.PagePadding = new Thickness(50);
      allToPrint.ColumnGap = 0;
      // A column as wide as the printable area gives one column per page instead of the document's
      // default columns.
      allToPrint.ColumnWidth = pd.PrintableAreaWidth;

      // Get the IDocumentPaginatorSource from the Flow Document
      IDocumentPaginatorSource paginator = allToPrint;

      // Then call PrintDocument method to send the document to the printer
      pd.PrintDocument(paginator.DocumentPaginator, file);

      allToPrint = null;
      pd = null;
      paginator = null;
    }
    #endregion
    #endregion
  }
}
