using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace pelvovo.util
{
  /// <summary>
  /// Receives the value of a named group reference such as "${NAME}" from Util.Regex.
  /// </summary>
  public class RegexBackrefWrapper
  {
    public string Backref;
    public string Value;

    public RegexBackrefWrapper(string backref)
    {
      Backref = backref;
    }
  }

  public static class Util
  {
    private const string dialChars = "0123456789*#";
    private const string numberSeparators = " -/().";

    /// <summary>
    /// Keeps the characters of a canonical number that count when numbers are compared: digits, '+', '*' and '#'.
    /// </summary>
    /// <returns>Returns null if none of them is in the number.</returns>
    public static string TrimCanonicalNumber(string number)
    {
      if (string.IsNullOrEmpty(number)) return null;

      StringBuilder trimmed = new StringBuilder(number.Length);
      foreach (char c in number)
      {
        // Unlike DiallableNumber, '+' is kept wherever it stands.
        if (c == '+' || dialChars.IndexOf(c) >= 0) trimmed.Append(c);
      }
      return trimmed.Length > 0 ? trimmed.ToString() : null;
    }

    /// <summary>
    /// The dialable form of a number typed by the user, e.g. "+49 (7031) 123-45" gives "+49703112345".
    /// </summary>
    /// <returns>Returns null if the input is anything else than a number.</returns>
    public static string DiallableNumber(string input)
    {
      if (input == null) return null;

      // Trim removes tabs and line breaks at the ends, which the separator list would reject.
      string s = input.Trim();
      StringBuilder number = new StringBuilder(s.Length);
      for (int i = 0; i < s.Length; i++)
      {
        char c = s[i];
        // '+' counts only before the first digit. A later '+' is not a separator, so "1+2" gives
        // null, while "(+49)" gives "+49".
        if (dialChars.IndexOf(c) >= 0 || (c == '+' && number.Length == 0)) number.Append(c);
        else if (numberSeparators.IndexOf(c) < 0) return null;
      }
      // Input made only of separators, or a lone "+", gives null.
      return number.Length > 0 && number.ToString() != "+" ? number.ToString() : null;
    }

    public static string Trim(string s)
    {
      return s != null ? s.Trim() : null;
    }

    /// <summary>
    /// Matches the input and fills each wrapper with its group reference, e.g. "${NAME}".
    /// </summary>
    public static bool Regex(string input, string pattern, bool ignoreCase, params RegexBackrefWrapper[] backrefs)
    {
      // On no match the wrappers keep their earlier Value.
      if (input == null || pattern == null) return false;

      System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(input, pattern,
        ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None);
      if (!match.Success) return false;

      foreach (RegexBackrefWrapper backref in backrefs)
        backref.Value = match.Result(backref.Backref);
      return true;
    }

    /// <summary>
    /// A GUI size as it is stored in the GUI state: a double in invariant notation, other values such as "Auto" as they are.
    /// </summary>
    public static string ReadAttribute_Double(string value)
    {
      double d;
      // "79.50" gives "79.5" and "Auto" stays as it is. "1,5" does not parse here and is also kept
      // as it is.
      if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return d.ToString(CultureInfo.InvariantCulture);
      return value;
    }

    public static void WriteAttribute_Double(XmlDocument doc, XmlNode node, string name, string value)
    {
      XmlAttribute attr = doc.CreateAttribute(name);
      attr.Value = ReadAttribute_Double(value);
      node.Attributes.Append(attr);
    }

    public static void WriteAttribute_Double(XmlDocument doc, XmlNode node, string name, double value)
    {
      WriteAttribute_Double(doc, node, name, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Escapes only the characters that would break a mailto or query parameter.
    /// </summary>
    public static string UrlEncodeSparse(string s)
    {
      if (s == null) return null;

      StringBuilder encoded = new StringBuilder(s.Length);
      foreach (char c in s)
      {
        // All listed characters are ASCII, so two hex digits suffice: space gives "%20", '&' gives
        // "%26". Other characters pass unchanged.
        if ("%&?#=;+\"<> \r\n\t".IndexOf(c) >= 0) encoded.AppendFormat("%{0:X2}", (int)c);
        else encoded.Append(c);
      }
      return encoded.ToString();
    }

    /// <returns>Returns "?subject=...&amp;body=..." for a mailto URI, leaving out empty parts; the parts come encoded
    /// (UrlEncodeSparse) as the menu's parameter that carries them was built.</returns>
    public static string QueryStringForMail(string subject, string body)
    {
      string query = null;
      if (!string.IsNullOrEmpty(subject)) query = "subject=" + subject;
      // Subject "Hi" with an empty body gives "?subject=Hi"; both empty gives "". Nothing is
      // encoded here.
      if (!string.IsNullOrEmpty(body)) query = (query != null ? query + "&" : "") + "body=" + body;
      return query != null ? "?" + query : "";
    }

    /// <summary>
    /// An image of the application's resources (folder Images) for a menu item's icon.
    /// </summary>
    public static Image ImageFromImageName(string imageName)
    {
      Image image = new Image();
      // The pack URI names a resource compiled into the application, not a file on disk.
      image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + imageName));
      return image;
    }

    public static void UIBringListBoxItemIntoView(ListBox listBox, object item)
    {
      // A missing list or item does nothing.
      if (listBox != null && item != null) listBox.ScrollIntoView(item);
    }
  }
}
