using System;
using System.Windows;
using System.Windows.Data;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
	/// <summary>
	/// Converter that shows an element only while the string value is empty
	/// </summary>
	public class StringLengthToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value throws here. Any non-string value is judged by its ToString() text.
			return value.ToString().Length == 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Not used for now
			throw new NotImplementedException();
		}

		#endregion
	}
}
