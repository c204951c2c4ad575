/*
 * Backs the change-password dialog: it holds two password entries for the UserCredentials being
 * edited and shows the server's password rules beside them. Only the first entry is written into
 * EditedData, which comes from DialogBase together with the OK callback. The constructor calls Get
 * on LDAPServerConfig and subscribes to its PropertyChanged event, so the busy flag and the rule
 * properties refresh when that config changes. CleanUp must be called to drop that subscription.
 */
namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Cognex.NetworkServer.Administrator.Client.Framework;
    using Cognex.NetworkServer.Administrator.Client.Service;
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Whole-dialog validation goes through UserCredentialsValidator.ValidateUserCredentials; the
    /// [Required] attributes below only check each entry on its own.
    /// </summary>
    [CustomValidation(typeof(UserCredentialsValidator), "ValidateUserCredentials")]
    public class ChangePasswordDialogViewModel : DialogBase<UserCredentials, Views.ChangePasswordDialog>
    {
        string _password1;
        string _password2;

        /// <summary>
        /// Initializes a new instance of the ChangePasswordDialogViewModel class.
        /// </summary>
        public ChangePasswordDialogViewModel(UserCredentials userCredentials, Action<UserCredentials> OKCallback)
            : base(userCredentials, OKCallback)
        {
            // Assigning through the properties, not the fields, also sets EditedData.Password to
            // an empty string from the start.
            Password1 = string.Empty;
            Password2 = string.Empty;
            DataStore.LDAPServerConfig.Get();
            // The handler stays attached until CleanUp removes it, so a dialog that is never
            // cleaned up keeps receiving LDAP config changes.
            DataStore.LDAPServerConfig.PropertyChanged += ServerConfig_PropertyChanged;
        }

        void ServerConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any LDAP config property change re-raises all three, whichever property changed,
            // although the two rule values are read from ServiceConfig.
            RaisePropertyChanged("IsBusy");
            RaisePropertyChanged("ComplexityLevel");
            RaisePropertyChanged("MinimumLength");
        }
        public override void CleanUp()
        {
            DataStore.LDAPServerConfig.PropertyChanged -= ServerConfig_PropertyChanged;
        }
        /// <summary>
        /// The complexity level required for the new password.
        /// </summary>
        [Display(Name ="Password_Complexity",ResourceType = typeof(global::Administrator.Client.ApplicationStrings), Order=1)]
        public string ComplexityLevel
        {
            // Yields the enum name as text, for example "Medium", or "Low" while ServiceConfig has
            // no value yet.
            get { return DataStore.ServiceConfig.Value == null ? "Low" : DataStore.ServiceConfig.Value.PasswordRequiredComplexity.ToString(); }
        }
        /// <summary>
        /// The minimum length of the new password.
        /// </summary>
        [Display(Name = "Password_Minimum_Length", ResourceType = typeof(global::Administrator.Client.ApplicationStrings), Order = 2)]
        public int MinimumLength
        {
            // Zero while ServiceConfig has no value, so no length shows as required before it
            // loads.
            get { return DataStore.ServiceConfig.Value == null ? 0 : DataStore.ServiceConfig.Value.PasswordRequiredLength; }
        }
        /// <summary>
        /// True if the system is busy.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsBusy
        {
            get { return DataStore.LDAPServerConfig.IsBusy; }
        }

        [Display(Name = "Password", ResourceType = typeof(global::Administrator.Client.ApplicationStrings), Order = 3)]
        [Required]
        public string Password1
        {
            get
            {
                return _password1;
            }
            set
            {
                _password1 = value;
                // Writes through, so the UserCredentials handed back on OK carry the new password.
                EditedData.Password = _password1;
                RaisePropertyChanged("Password1");
            }
        }

        [Display(Name = "Confirm_Password", ResourceType = typeof(global::Administrator.Client.ApplicationStrings), Order = 4)]
        [Required]
        public string Password2
        {
            get
            {
                return _password2;
            }
            set
            {
                // Kept only in this view model; EditedData never receives the confirmation entry.
                _password2 = value;
                RaisePropertyChanged("Password2");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Login
        {
            get
            {
                return EditedData.Login;
            }
        }

        /// <summary>
        /// A localized message about the new password strength requirements.
        /// </summary>
        public string PasswordComplexityHint
        {
            get
            {
                // Like ComplexityLevel above, this falls back to "Low" while the service config is
                // not loaded.
                switch (DataStore.ServiceConfig.Value == null ? PasswordComplexityLevel.Low : DataStore.ServiceConfig.Value.PasswordRequiredComplexity)
                {
                    case PasswordComplexityLevel.Low:
                        return global::Administrator.Client.ApplicationStrings.Password_Complexity_Low;
                    case PasswordComplexityLevel.Medium:
                        return global::Administrator.Client.ApplicationStrings.Password_Complexity_Medium;
                    case PasswordComplexityLevel.High:
                        return global::Administrator.Client.ApplicationStrings.Password_Complexity_High;

                    // Any complexity value other than the three named ones yields an empty hint.
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
