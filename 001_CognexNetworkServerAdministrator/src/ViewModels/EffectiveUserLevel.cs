/*
 * A row model for the effective-user-level report: it holds the user's display name, the name of
 * the level and the name of the directory node where the permission was found. Each setter stores
 * the value and raises a change notification without comparing it to the old one, so every
 * assignment notifies. The Display attributes take localized column headers from
 * ApplicationStrings.
 */
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using GalaSoft.MvvmLight;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class EffectiveUserLevel : ObservableObject
    {
        private string _userName;
        private string _userLevel;
        private string _grantLocation;

        #region properties
        [Display(Name = "User_Name_Column", ResourceType = typeof(ApplicationStrings))]
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        [Display(Name = "User_Level", ResourceType = typeof(ApplicationStrings))]
        public string UserLevel
        {
            get
            {
                return _userLevel;
            }

            set
            {
                _userLevel = value;
                RaisePropertyChanged("UserLevel");
            }
        }

        /// <summary>
        /// Holds the Name of the directory node whose permission granted the level, which may be an
        /// ancestor of the node that was selected.
        /// </summary>
        [Display(Name = "Granted_On_Column", ResourceType = typeof(ApplicationStrings))]
        public string GrantLocation
        {
            get
            {
                return _grantLocation;
            }

            set
            {
                _grantLocation = value;
                RaisePropertyChanged("GrantLocation");
            }
        }
        #endregion
    }
}
