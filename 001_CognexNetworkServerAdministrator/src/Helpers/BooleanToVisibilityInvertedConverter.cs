using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
    /// <summary>
    /// A two-way converter from a boolean to a visibility enum, where true => hidden.
    /// </summary>
    public class BooleanToVisibilityInvertedConverter : IValueConverter
    {
        /// <summary>
        /// Convert the value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The outout type.</param>
        /// <param name="parameter">An optional converter parameter.</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>The visibility for the boolean.</returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws when the value is null or not a boolean, so the bound source must
            // always be a boolean; false gives Visible and true gives Collapsed.
            return !(Boolean)value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert the value back.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The outout type.</param>
        /// <param name="parameter">An optional converter parameter.</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>The boolean for the visibility.</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to false; Collapsed, or any other visibility value, maps to
            // true, which mirrors Convert.
            return (Visibility)value != Visibility.Visible;
        }
    }

}
