using System;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Net.Browser;
using Cognex.NetworkServer.Administrator.Client.Controls;
using GalaSoft.MvvmLight.Threading;
using System.Net;
using Cognex.NetworkServer.ServiceBase.Internal;
using System.Diagnostics;
using System.ServiceModel;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.Administrator.Client.Helpers;

namespace Administrator.Client
{
    public partial class App : Application
    {
        public static bool IsUserAuthenticated;
        /// <summary>
        /// Written by input handlers and read by the timer tick.
        /// </summary>
        private static volatile bool IsIdle;
        private static DateTime LastActivityTime; // Time of last mouse or keyboard activity detected
        private static System.Windows.Threading.DispatcherTimer _idleTimer; // Timer that checks to see if idle and timeout should be triggered

        private MainPage _mainPage;
        
        public App()
        {
            this.InitializeComponent();
            // Both schemes use the client HTTP stack for every WebRequest this application
            // creates.
            WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
            WebRequest.RegisterPrefix("https://", WebRequestCreator.ClientHttp);
            Session.UseCDSException = true;

            CDSExceptionFormatter.InitializeDictionary(CDSExceptionFormatterDictionary.Instance);

            // Initialize idle timer variables
            LastActivityTime = DateTime.Now;
            _idleTimer = new System.Windows.Threading.DispatcherTimer();
            _idleTimer.Interval = new TimeSpan(0, 0, 0, 5); // Tick every 5 seconds
            _idleTimer.Tick += new EventHandler(this.OnIdleTimerTick);
            _idleTimer.Start();            
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.InitParams.ContainsKey("address"))
            {
                string address = e.InitParams["address"];
                SolutionConfiguration.ServiceAddress = address;

                // For "…/svc?lang=de" this yields ["lang", "de"]. Without '?', IndexOf gives -1,
                // so the whole address is split. The override applies only when there is exactly
                // one '=' and the key is exactly "lang".
                string[] anchorSplit = address.Substring(address.IndexOf('?')+1).Split('=');
                if (anchorSplit.Length == 2 && anchorSplit[0] == "lang")
                {
                    LocalizationHelper.LanguageOverride = anchorSplit[1];
                }
            }

            this.InitializeRootVisual();

            // Initialize DispatcherHelper
            DispatcherHelper.Initialize();

            // watch for user input for the Admin inactivity timer access.
            Current.RootVisual.MouseMove += new System.Windows.Input.MouseEventHandler(RootVisual_MouseMove);
            Current.RootVisual.KeyDown += new System.Windows.Input.KeyEventHandler(RootVisual_KeyDown);
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            // New delegates for the same instance and method compare equal, so these lines remove
            // the handlers added at startup.
            Current.RootVisual.MouseMove -= new System.Windows.Input.MouseEventHandler(RootVisual_MouseMove);
            Current.RootVisual.KeyDown -= new System.Windows.Input.KeyEventHandler(RootVisual_KeyDown);

            _idleTimer.Stop();
        }

        private void Application_UserLoaded(LoadUserOperation operation)
        {
        }

        protected virtual void InitializeRootVisual()
        {
            _mainPage = new MainPage();

            BusyIndicator busy = new BusyIndicator();
            busy.Content = _mainPage;

            busy.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            busy.VerticalContentAlignment = VerticalAlignment.Stretch;

            // The busy overlay wraps the whole main page, so it can cover every view.
            RootVisual = busy;
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // UnsavedChangeException is swallowed with no message shown.
            if (e.ExceptionObject is UnsavedChangeException)
            {
                e.Handled = true;
                return;
            }

            // Only the innermost exception reaches ShowError, so outer wrapper types never decide
            // which message appears.
            Exception ex = UnwindException(e.ExceptionObject);

            // since the .ShowDialog() only works from the UI thread, guarantee that it runs in the UI thread
            DispatcherHelper.RunAsync(() => { ShowError(ex); });
            // Marking the error handled keeps the application running instead of tearing down the
            // plugin.
            e.Handled = true;
        }

        private Exception UnwindException(Exception ex)
        {
            if (ex.InnerException == null)
            {
                return ex;
            }
            return UnwindException(ex.InnerException); 
        }

        public static void ShowError(Exception e)
        {            
            // In order to not have any exceptions show real exception text to users, 
            // they must be converted to CDSExceptions. If you hit one of these case,
            // the fix to provide a good error message is to convert the exception to CDSException
            // that covers the given case and apply it properly in the Error Handling Spec.

            // For debug set showErrorDetails to true and for
            // release set showErrorDetails to false
            if (!Debugger.IsAttached)
            {
                ErrorWindow.ShowErrorDetails = false;
            }
            else
            {
                ErrorWindow.ShowErrorDetails = true;
            }
            // CDSException is tested first so its formatted message wins over the generic
            // branches.
            if(e is CDSException)
            {
                // hide ALL "Access is denied" errors. Those are reported by the CDSException.
                if (String.Equals(e.Message, "Access is denied."))
                {
                    return;
                }

                ErrorWindow.CreateNew(CDSExceptionFormatter.FormatMessage(e as CDSException, null));
            }
            else if (e is CommunicationException || e is WebException)
            {
                // Connection issues errors
                ErrorWindow.CreateNew(CDSExceptionFormatter.FormatMessage(new CDSException(CDSException.ExceptionCode.Server_Unavailable), null));
            }
            else
            {
                // Other error.                
                ErrorWindow.CreateNew(CDSExceptionFormatter.FormatMessage(e.Message, null));
            }
        }        

        public void ShowAuthenticatedUI()
        {
            _mainPage.ShowAuthenticatedUI();
        }

        public void ShowLoginUI()
        {
            _mainPage.ShowLogonUI();
        }

        // Detect when any keyboard entry occurs.
        private void RootVisual_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Clear IsIdle flag so we can detect idle condition after a period
            IsIdle = false;
        }

        // Detect when any mouse movement occurs
        private void RootVisual_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Clear IsIdle flag so we can detect idle condition after a period
            IsIdle = false;
        }

        /// <summary>
        /// Each 5-second tick sets IsIdle, and any key or mouse input clears it. So
        /// LastActivityTime is the first tick after the latest input, and idle time is counted from
        /// up to 5 seconds after that input.
        /// </summary>
        private void OnIdleTimerTick(object sender, EventArgs e)
        {
            // IsIdle will be false if we detect user activity since last tick
            if (!IsIdle)
            {
                // Clear the idle flag, the tick will set it if the user doesn't do anything during this
                // tick period. Save start of the idle period for calculating inactivity time.
                IsIdle = true;
                LastActivityTime = DateTime.Now;
                return;
            }

            // if already logged out or the user has turned off the timeout, don't bother checking for it
            if (!(_mainPage.LoginStatus.IsUserLoggedOut() || Session.CurrentUser.LoginTimeout <= 0))
            {
                // LoginTimeout is in minutes. With LoginTimeout = 10 and the last input at
                // 12:00:02, the tick at 12:00:05 sets LastActivityTime, and logout happens on the
                // first tick at or after 12:10:05.
                if (DateTime.Now.Subtract(LastActivityTime).TotalMinutes >= Session.CurrentUser.LoginTimeout)
                {
                    _mainPage.LoginStatus.LogOut();
                }
            }
        }        
    }
}
