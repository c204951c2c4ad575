using System;
using System.Windows;
using System.Windows.Data;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
	/// <summary>
	/// Converter that takes a boolean and converts it into a Visibility value:
	/// - true=Visible
	/// - false=Collapsed
	/// </summary>
	public class BooleanToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Converts the specified boolean to a Visibility value.
		/// </summary>
		/// <param name="value">The boolean to convert.</param>
		/// <param name="targetType">The target type.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">Indicates the culture.</param>
		/// <returns>
		/// Visible for true, Collapsed for false.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a bool. Null or any other type throws InvalidCastException when
			// unboxed.
			return (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Silverlight's Visibility has only Visible and Collapsed, so Collapsed is the only
			// value that maps back to false.
			return (Visibility)value == Visibility.Visible;
		}

		#endregion
	}
}
