using System;
using System.Windows.Data;

namespace pelvovo.util
{
  /// <summary>
  /// Convert a enum to a localized string.
  /// The converter replaces '.' and '+' by '_' and get the localized string of the value.
  /// </summary>
  public class EnumToLocalizedStringConverter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter Member

    /// <summary>
    /// The resource key is the enum's full type name plus the value, with '.' and '+' turned into
    /// '_'. Example: nested enum A.B.Outer+Color with value Red gives "A_B_Outer_Color_Red". If no
    /// resource is found, the plain value name is used.
    /// </summary>
    public object Convert(object value, Type trgetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null or non-enum value fails the cast and ends in the catch, which returns null.
      try
      {
        System.Enum enm = value as System.Enum;
        string s = enm.GetType().ToString() + "." + enm.ToString();
        s = s.Replace(".", "_");
        s = s.Replace("+", "_");
        string sloc = pelvovo.util.ResMan.GetString(s);

        return sloc ?? enm.ToString();
      }
      catch { return null; }
    }

    public object ConvertBack(object value, Type targetType,
      object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("not implemented!");
    }

    #endregion
  }

  /// <summary>
  /// Returns True if the string is null or empty.
  /// </summary>
  public class StringToIsNullOrEmptyConverter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter Member

    public object Convert(object value, Type trgetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // A value that is not a string becomes null, so it counts as empty and yields true.
        string s = value as string;

        return string.IsNullOrEmpty(s);
      }
      catch { return null; }
    }

    public object ConvertBack(object value, Type targetType,
      object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("not implemented!");
    }

    #endregion
  }
}
