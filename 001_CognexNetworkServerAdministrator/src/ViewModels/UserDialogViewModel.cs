/*
 * Edits a directory User in a dialog: login, given and family names, password and confirmation, a
 * forced password reset flag and an account-disabled switch. Password complexity and minimum
 * length are read from DataStore.ServiceConfig for display only. They fall back to Low and 0 until
 * that config is loaded. Each editable property writes through to EditedData and raises its own
 * change notification. Title, IsUserCreation and IsUserLocal depend on whether CognexUID and
 * RemoteAuthUser are empty, and UserValidator runs through the CustomValidation attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    [CustomValidation(typeof(UserValidator), "ValidateUser")]
    public class UserDialogViewModel : DialogBase<User, UserDialog>
    {
        private string _password1;
        private string _password2;
        /// <summary>
        /// The login captured when the dialog opens, for IsUserNameChanged.
        /// </summary>
        private readonly string _originalUserName;

        public UserDialogViewModel(User user, Action<User> OKCallback)
            : base(user, OKCallback)
        {
            _originalUserName = EditedData.Login;
        }

        /// <summary>
        /// A user not yet saved counts as renamed. Otherwise an upper-cased comparison ignores
        /// case, so changing "jdoe" to "JDoe" is not a rename.
        /// </summary>
        public bool IsUserNameChanged()
        {
            if (string.IsNullOrEmpty(EditedData.CognexUID))
            {
                return true;
            }
            return !EditedData.Login.ToUpper().Equals(_originalUserName.ToUpper());
        }

        #region Properties

        [Display(AutoGenerateField = false)]
        public string Title
        {
            get
            {
                if (IsUserCreation)
                {
                    return ApplicationStrings.New_User_Title;
                }

                return ApplicationStrings.Edit_User_Title;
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

        /// <summary>
        /// Binds to EditedData.GivenName, while the raised notification uses this property's own
        /// name.
        /// </summary>
        [Display(Name = "First_Name", ResourceType = typeof(ApplicationStrings), Order = 2)]
        public string GiveName
        {
            get { return EditedData.GivenName; }
            set
            {
                EditedData.GivenName = value;
                RaisePropertyChanged("GiveName");
            }
        }

        [Display(Name = "Last_Name", ResourceType = typeof(ApplicationStrings), Order = 3)]
        public string Surname
        {
            get { return EditedData.Surname; }
            set
            {
                EditedData.Surname = value;
                RaisePropertyChanged("Surname");
            }
        }

        [Display(Name = "Password_Complexity", ResourceType = typeof(ApplicationStrings), Order = 4)]
        public string ComplexityLevel
        {
            get
            {
                // ToString yields the enum member name, such as "Medium", which matches the format
                // of the "Low" fallback.
                return DataStore.ServiceConfig.Value == null ? "Low" : DataStore.ServiceConfig.Value.PasswordRequiredComplexity.ToString();
            }
        }

        [Display(Name = "Password_Minimum_Length", ResourceType = typeof(ApplicationStrings), Order = 5)]
        public int MinimumLength
        {
            get
            {
                return DataStore.ServiceConfig.Value == null ? 0 : DataStore.ServiceConfig.Value.PasswordRequiredLength;
            }
        }

        [Display(Name = "Password", ResourceType = typeof(ApplicationStrings), Order = 6)]
        public string Password1
        {
            get { return _password1; }
            set
            {
                // Only Password1 reaches EditedData. Password2 is kept here solely for comparison.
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

        [Display(Name = "ResetPassword", Order = 8)]
        public bool ResetPassword
        {
            get { return EditedData.RequirePasswordReset; }
            set
            {
                EditedData.RequirePasswordReset = value;
                RaisePropertyChanged("ResetPassword");
            }
        }

        [Display(Name = "Account Disabled", Order = 9)]
        public bool AccountDisabled
        {
            get
            {
                // The getter derives the disabled state from the user and the policy's lockout
                // duration, while the setter writes only AccountLocked. PasswordPolicy.Value must
                // already be loaded, because it is not checked for null.
                return EditedData.IsDisabled(DataStore.PasswordPolicy.Value.LockoutDuration);
            }
            set
            {
                EditedData.AccountLocked = value;
                RaisePropertyChanged("AccountDisabled");
            }
        }

        [Display(AutoGenerateField = false)]
        public bool IsAccountDisableAvailable
        {
            get
            {
                // Also reads PasswordPolicy.Value without a null check. The switch is offered only
                // when the policy's Lockout is true.
                return DataStore.PasswordPolicy.Value.Lockout;
            }
        }

        [Display(AutoGenerateField = false)]
        public bool IsUserCreation
        {
            get { return string.IsNullOrEmpty(EditedData.CognexUID); }
        }

        [Display(AutoGenerateField = false)]
        public bool IsUserLocal
        {
            // An empty or null RemoteAuthUser counts as a local account.
            get { return string.IsNullOrEmpty(EditedData.RemoteAuthUser); }
        }

        #endregion

        public string PasswordComplexityHint
        {
            get
            {
                // Like ComplexityLevel, this falls back to "Low" while ServiceConfig is not loaded.
                switch (DataStore.ServiceConfig.Value == null ? PasswordComplexityLevel.Low : DataStore.ServiceConfig.Value.PasswordRequiredComplexity)
                {
                    case PasswordComplexityLevel.Low:
                        return ApplicationStrings.Password_Complexity_Low;
                    case PasswordComplexityLevel.Medium:
                        return ApplicationStrings.Password_Complexity_Medium;
                    case PasswordComplexityLevel.High:
                        return ApplicationStrings.Password_Complexity_High;
                    default:
                        // Any complexity value other than Low, Medium or High yields an empty
                        // hint.
                        return string.Empty;
                }
            }
        }
    }
}
