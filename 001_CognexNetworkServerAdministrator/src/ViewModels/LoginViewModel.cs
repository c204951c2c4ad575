/*
 * A singleton page that handles signing in and out. UserName and Password are stored in Session,
 * not in this object. LoginOperation starts an asynchronous Begin_GetSession call; its callback
 * keeps the returned user only if they hold at least one of four administrative privileges, and
 * otherwise clears Session.CurrentUser. The callback then switches to the UI thread to set
 * LoggedOut to false and raise LoginFinished. LogoutOperation closes open child windows, shows the
 * login UI and clears the session user and DataStore. DataStore busy changes and language changes
 * are turned into property notifications.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    [CustomValidation(typeof(LoginValidator), "ValidateLogin")]
    public class LoginViewModel : PageBase<LoginViewModel>
    {
        private bool _labelVisible;
        /// <summary>
        /// Raised on the UI thread after each callback with a session in its state, whether login
        /// succeeded or failed; subscribers check Session.CurrentUser or LoginError.
        /// </summary>
        public event Action LoginFinished;

        #region constructor
        private LoginViewModel()
        {
            //Subscribe to the IsBusyChangedEvent
            DataStore.DataStoreIsBusyChanged += DataStore_DataStoreIsBusyChanged;
            LocalizationHelper.SubscribeToLanguageChangedEvent(LanguageChanged);
        }

        public static LoginViewModel Instance
        {
            get { return SingletonInstance ?? CreateInstance(new LoginViewModel()); }
        }
        #endregion

        public override void Initialize()
        {
            // The password is wiped on every initialization, so it is never pre-filled.
            Password = string.Empty;
            // The cookie is read only in the browser and outside the designer.
            if (!IsInDesignMode && !Application.Current.IsRunningOutOfBrowser)
            {
                // A missing cookie becomes an empty string rather than null.
                UserName = CookieHandler.GetCookie("username") ?? string.Empty;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            //Remove the IsBusyChanged even
            DataStore.DataStoreIsBusyChanged -= DataStore_DataStoreIsBusyChanged;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            Password = string.Empty;
        }

        #region Properties
        [Display(AutoGenerateField = false)]
        public string Label
        {
            get
            {
                return ApplicationStrings.CDS_Unreachable;
            }
        }

        [Display(AutoGenerateField = false)]
        public string CertInstallerLinkLabel
        {
            get
            {
                return ApplicationStrings.CDS_CertInstallerTool;
            }
        }

        [Display(AutoGenerateField = false)]
        public bool LabelVisible
        {
            get { return _labelVisible; }
            set
            {
                _labelVisible = value;
                RaisePropertyChanged("LabelVisible");
                RaisePropertyChanged("LinkVisible");
            }
        }

        [Display(Name = "User_Name", ResourceType = typeof(ApplicationStrings))]
        [Required]
        public string UserName
        {
            get { return Session.UserName; }
            set
            {
                Session.UserName = value;
                RaisePropertyChanged("UserName");
            }
        }

        [Display(Name = "Password", ResourceType = typeof(ApplicationStrings))]
        [Required]
        public string Password
        {
            get { return Session.Password; }
            set
            {
                Session.Password = value;
                RaisePropertyChanged("Password");
            }
        }

        [Display(AutoGenerateField = false)]
        public AuthorizedUser CurrentUser
        {
            get { return Session.CurrentUser; }
        }

        private bool _loggedout = true;
        [Display(AutoGenerateField = false)]
        public bool LoggedOut
        {
            get { return _loggedout; }
            set
            {
                _loggedout = value;
                // Only LogOffEnabled depends on this flag, so it is the only property re-raised.
                RaisePropertyChanged("LogOffEnabled");
            }
        }

        [Display(AutoGenerateField = false)]
        public bool LogOffEnabled
        {
            // Log-off is disabled while DataStore is busy, which is why busy changes re-raise this
            // property.
            get { return !LoggedOut && !DataStore.IsBusy; }
        }

        [Display(AutoGenerateField = false)]
        public bool Authenticated { get; set; }

        [Display(AutoGenerateField = false)]
        public bool LoginError { get; set; }

        [Display(AutoGenerateField = false)]
        public string LoginErrorMessage { get; set; }
        #endregion

        #region Private Methods
        private void DataStore_DataStoreIsBusyChanged()
        {
            // Raised so that the log-off control re-evaluates LogOffEnabled against the new busy
            // state.
            RaisePropertyChanged("LogOffEnabled");
        }

        public void LanguageChanged()
        {
            // Both labels are read from ApplicationStrings on each get, so raising them is enough
            // to show the new language.
            RaisePropertyChanged("Label");
            RaisePropertyChanged("CertInstallerLinkLabel");
        }

        public void LoginOperation()
        {
            // The session object is passed as the async state, so the callback can call
            // End_GetSession on the same instance.
            Service.ConnectionManager.Default.Session.Begin_GetSession(UserName, LoginCallBack, Service.ConnectionManager.Default.Session);
        }

        private void LoginCallBack(IAsyncResult result)
        {
            // Reset first, so a failed attempt never leaves an earlier true value in place.
            Authenticated = false;
            // If the state is not an ISession, nothing else runs and LoginFinished is not raised.
            if (result.AsyncState is ISession localSession)
            {
                try
                {
                    Session.CurrentUser = localSession.End_GetSession(result);
                    Authenticated = true;
                    // Login is accepted if the user holds any one of CNS, CDSACCOUNTMANAGEMENT,
                    // CDSMANAGE or CDSSERVERSETTINGS.
                    if (!Session.CurrentUser.HasPrivilege(PrivilegeTree.CNS) && 
                        !Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSACCOUNTMANAGEMENT) &&
                        !Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) &&
                        !Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS))
                    {
                        LoginError = true;
                        LoginErrorMessage = ErrorResources.LoginErrorNoPermission;
                        // Thrown so that the catch below clears the current user. Any exception,
                        // including one from End_GetSession, lands there, but LoginError and its
                        // message are set only on this path.
                        throw new Exception(LoginErrorMessage);
                    }
                    LoginError = false;
                }
                catch (Exception)
                {
                    Session.CurrentUser = null;
                }
                finally
                {
                    // The callback may arrive off the UI thread, so the bound state is updated
                    // through the dispatcher; LoggedOut becomes false even after a failure.
                    DispatcherHelper.RunAsync(() =>
                    {
                        LoggedOut = false;
                        if (null != LoginFinished)
                            LoginFinished();
                    });
                }
            }
        }

        public void LogoutOperation()
        {
            // An UnsavedChangeException from any step ends the operation quietly, and the steps
            // after it are left undone.
            try
            {
                var rootVisual = Application.Current.RootVisual;
                // Each open ChildWindow is closed with DialogResult false before the login UI is
                // shown, so no dialog stays above it.
                foreach (Popup popup in VisualTreeHelper.GetOpenPopups())
                {
                    if (null != popup)
                    {
                        if (popup.Child is System.Windows.Controls.ChildWindow)
                        {
                            System.Windows.Controls.ChildWindow window = popup.Child as System.Windows.Controls.ChildWindow;
                            window.DialogResult = false;
                            window.Close();
                        }
                    }
                }
                (Application.Current as App).ShowLoginUI();
                // The user is cleared after the login UI is shown, and DataStore is then emptied
                // so that no data carries over to the next login.
                Session.CurrentUser = null;

                DataStore.Clear();
                LoggedOut = true;
            }
            catch (UnsavedChangeException)
            {
            }
        }
        #endregion
    }
}
