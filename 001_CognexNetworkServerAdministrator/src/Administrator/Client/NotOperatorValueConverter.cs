/*
 * Two binding converters: one negates a boolean both ways, the other turns empty text into null
 * for the target and null back into an empty string for the source.
 */
using System;
using System.Windows.Data;

namespace Administrator.Client
{
    public class NotOperatorValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes the cast throw.
            return !((Boolean)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((Boolean)value);
        }

        #endregion
    }

    public class TargetNullValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast gives null for non-string values, so numbers also become null, like "".
            if (!String.IsNullOrEmpty(value as string))
                return value;
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: "" converts to null, and ConvertBack returns "" again.
            if (value != null)
                return value;
            else
                return String.Empty;
        }

        #endregion
    }

}
