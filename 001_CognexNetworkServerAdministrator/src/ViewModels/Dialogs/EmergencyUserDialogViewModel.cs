/*
 * Edits a LocalUser emergency account in a dialog: login, password fields and a user level picked
 * from the DataStore's filtered levels. The level is not a plain field. It is read by matching the
 * user's UserLevelRef against the levels, and written as a fresh single permission on the first
 * device directory entry. EmergencyUserValidator, attached through CustomValidation, reads
 * IsUserCreation, IsUserNameChanged and both passwords to decide what to check.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.Views.Dialogs;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Validators;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.Models;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs
{
    [CustomValidation(typeof(EmergencyUserValidator), "ValidateEmergencyUser")]    
    public class EmergencyUserDialogViewModel : DialogBase<LocalUser, EmergencyUserDialog>
    {
        private string _password1;
        private string _password2;
        /// <summary>
        /// The login as it was when the dialog opened, kept for the case-insensitive rename check.
        /// </summary>
        private readonly string _originalUserName;

        public EmergencyUserDialogViewModel(LocalUser user, Action<LocalUser> OKCallback)
            : base(user, OKCallback)
        {
            _originalUserName = EditedData.Login;
        }

        /// <summary>
        /// Returns true for a user without a CognexUID, so a new account always gets the uniqueness
        /// checks. Otherwise it compares upper-cased logins, so renaming "Admin" to "ADMIN" counts
        /// as unchanged.
        /// </summary>
        public bool IsUserNameChanged()
        {
            if (string.IsNullOrEmpty(EditedData.CognexUID))
            {
                return true;
            }
            return !EditedData.Login.ToUpper().Equals(_originalUserName.ToUpper());
        }

        #region

        [Display(AutoGenerateField = false)]
        public string Title
        {
            get
            {
                if (!IsUserCreation)
                {
                    return ApplicationStrings.Edit_User_Title;
                }

                return ApplicationStrings.New_User_Title;
            }
        }

        [Display(Name = "User_Name", ResourceType = typeof(ApplicationStrings), Order = 1)]
        [Required]
        [StringLength(30, ErrorMessageResourceName = "User_Name_Field_Length_Exceeded", ErrorMessageResourceType = typeof(ApplicationStrings))]
        public string Login
        {
            get { return EditedData.Login; }
            set
            {
                EditedData.Login = value;
                RaisePropertyChanged("Login");
            }
        }

        public ObservableCollection<UserLevel> UserLevels
        {
            get
            {
                return DataStore.UserLevels.FilteredCollection;
            }
        }

        [Display(Name = "Password", ResourceType = typeof(ApplicationStrings), Order = 6)]
        public string Password1
        {
            get { return _password1; }
            set
            {
                // Only the first password goes into EditedData. Password2 stays in this class for
                // the validator's match check.
                _password1 = value;
                EditedData.Password = _password1;
                RaisePropertyChanged("Password1");
            }
        }

        [Display(Name = "Confirm_Password", ResourceType = typeof(ApplicationStrings), Order = 7)]
        public string Password2
        {
            get { return _password2; }
            set
            {
                _password2 = value;
                RaisePropertyChanged("Password2");
            }
        }

        [Display(Name = "User_Level", ResourceType = typeof(ApplicationStrings), Order = 8)]
        [Required]
        public UserLevel SelectedUserLevel
        {
            get
            {
                return GetUserLevel(EditedData);
            }
            set
            {
                // Skips the write and the notification when the same level is chosen again;
                // otherwise the permission list would be rebuilt needlessly.
                if (GetUserLevel(EditedData) != value)
                {
                    SetUserLevel(EditedData, value);
                    RaisePropertyChanged("SelectedUserLevel");
                }
            }
        }

        [Display(AutoGenerateField = false)]
        public bool IsUserCreation
        {
            // An empty or null CognexUID marks an account that has never been saved. Title and the
            // validator branch on this.
            get { return string.IsNullOrEmpty(EditedData.CognexUID); }
        }
        #endregion


        internal UserLevel GetUserLevel(LocalUser user)
        {
            if (user != null)
            {
                // Linear search by CognexUID. Returns null when the user is null or no level
                // matches.
                foreach (UserLevel userLevel in UserLevels)
                {
                    if (userLevel.CognexUID.Equals(user.UserLevelRef))
                    {
                        return userLevel;
                    }
                }
            }

            return null;
        }

        internal void SetUserLevel(LocalUser user, UserLevel userLevel)
        {
            if (user != null && userLevel != null)
            {
                // Replaces any existing permissions with exactly one, so the user holds a single
                // level. DeviceDirectory needs at least one entry for the [0] lookup. Nothing
                // happens when either argument is null.
                user.Permissions = new System.Collections.Generic.List<CognexPermission>();
                CognexPermission permission = new CognexPermission();
                permission.UserLevelRef = userLevel.CognexUID;
                permission.EntityRef = DataStore.DeviceDirectory[0].Id;
                user.Permissions.Add(permission);
            }
        }
    }
}
