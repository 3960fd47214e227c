namespace switchboard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// converter TimeSpan => string
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        #region interface IValueConverter
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="trgetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public System.Object Convert(System.Object value, System.Type trgetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed TimeSpan. Unboxing null or another type throws.
            TimeSpan ts = (TimeSpan)value;
            // Hours is only the hour component (0-23), so whole days are dropped. For example,
            // 1:02:03 gives "01:02:03", 0:05:07 gives "05:07", and 1 day 2 h gives "02:00:00".
            return (ts.Hours > 0) ? ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") : ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
        }
        /// <summary>
        /// Convert back
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way only. A two-way binding that writes back will always
            // throw.
            throw new System.Exception("not implemented!");
        }
        #endregion interface IValueConverter
    }

    /// <summary>
    /// converter DateTime => string
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        #region interface IValueConverter
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="trgetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public System.Object Convert(System.Object value, System.Type trgetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dt = (DateTime)value;
            // Formatted with the current thread culture. The culture argument is ignored.
            return dt.ToString();
        }
        /// <summary>
        /// Convert back
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.Exception("not implemented!");
        }
        #endregion interface IValueConverter
    }
}
