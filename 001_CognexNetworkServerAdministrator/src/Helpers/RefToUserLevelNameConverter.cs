/*
 * Binding converter that turns a user level id string into its name. It searches
 * DataStore.UserLevels.Collection for a matching CognexUID and returns an empty string when none
 * matches. A null value throws once the collection holds any entry, and ConvertBack throws.
 */
using System;
using System.Windows.Data;


namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
	public class RefToUserLevelNameConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string userLevelId = (string)value;
			foreach (Cognex.NetworkServer.ServiceBase.Internal.UserLevel userLevel in Cognex.NetworkServer.Administrator.Client.Service.DataStore.UserLevels.Collection)
			{
				if (userLevelId.Equals(userLevel.CognexUID))
				{
					return userLevel.Name;
				}
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Not used for now
			throw new NotImplementedException();
		}

		#endregion
	}
}
