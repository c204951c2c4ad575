/*
 * Hosts the administrator shell: a navigation frame, a menu of links, a language selector, a
 * version label and a tiled background sized to the browser content area. The constructor starts
 * on the login page, and ShowAuthenticatedUI and ShowLogonUI switch between the signed-in and
 * signed-out layouts. Visibility of the user-level and device-group links follows the LDAP server
 * configuration each time its Changed event fires. After each navigation the menu links are
 * restyled, and navigation failures other than UnsavedChangeException go to an error window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Administrator.Client {
    public partial class MainPage : UserControl {
        
        
        /// <summary>
        /// Assembly-relative path of the tiled background; the constructor prefixes a slash when
        /// building its Uri.
        /// </summary>
        private const string _backgroundPath = "Assets/Resources/Images/DiamondPlate.png";
        private readonly System.Windows.Media.ImageBrush _backgroundImage;
        
        public MainPage() {
            InitializeComponent();

            // Keeps LayoutRoot matched to the plugin content size; see Content_Resized.
            Application.Current.Host.Content.Resized += Content_Resized;

            // get the version of the application
            Version version = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;
            if (Cognex.NetworkServer.ServiceBase.Internal.SolutionConfiguration.INTERNAL == true) {
                this.VersionLabel.Text = String.Format("Version {0}.{1}.{2} BETA Build {3}", version.Major,
                    version.Minor, version.Revision, version.Build);
            }
            else {
                this.VersionLabel.Text = String.Format("Version {0}.{1}.{2} Build {3}", version.Major,
                    version.Minor, version.Revision, version.Build);
            }

            this._backgroundImage = new ImageBrush();
            // Stretch to tile so that the background image has the same look & feel as the logon dialog
            this._backgroundImage.Stretch = System.Windows.Media.Stretch.None;
            // The leading slash takes the path from the root of this assembly, where the image is
            // embedded, rather than from the folder of this page.
            this._backgroundImage.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/" + _backgroundPath, UriKind.Relative));
            this.LayoutRoot.Background = _backgroundImage;

            // PopulateLanguages only fills the selector if it is already visible from the XAML,
            // since ShowLogonUI sets it visible only afterwards.
            this.PopulateLanguages();
            this.ShowLogonUI();
            //Controls the visibility of the LDAPServerConfig LinkButton(s).
            //when config data is available.
            Cognex.NetworkServer.Administrator.Client.Service.DataStore.LDAPServerConfig.Changed += () =>
            {
                // The handler is attached before Get is called below, so the first configuration
                // that arrives also sets the link visibility.
                bool isVisible = Cognex.NetworkServer.Administrator.Client.Service.DataStore.LDAPServerConfig.Value.EnableCustomUserLevels;
                this.UserLevelManagementLink.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                this.UserLevelReportLink.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                // Device management follows its own flag, separate from the two user-level links.
                this.DeviceManagementLink.Visibility = Cognex.NetworkServer.Administrator.Client.Service.DataStore.LDAPServerConfig.Value.EnableDeviceGroups ? Visibility.Visible : Visibility.Collapsed;
            };
            Cognex.NetworkServer.Administrator.Client.Service.DataStore.LDAPServerConfig.Get();
        }

        /// <summary>
        /// Adds one ComboBoxItem per supported language, with the display name as Content and the
        /// key as Tag, and applies the language that matches the current setting. With no current
        /// setting or no match, index 0 is selected.
        /// </summary>
        private void PopulateLanguages()
        {
            if (LanguageSelector.Visibility == Visibility.Visible)
            {
                var currentlanguage = LocalizationHelper.GetCurrentLocalizationSetting();
                int i = 0;
                foreach (var k in LocalizationHelper.SupportedLanguages)
                {
                    var lb = new ComboBoxItem();
                    lb.Content = k.Value;
                    lb.Tag = k.Key;
                    this.LanguageSelector.Items.Add(lb);
                    if (currentlanguage != null && String.Equals(k.Key, currentlanguage))
                    {
                        i = this.LanguageSelector.Items.IndexOf(lb);
                        LocalizationHelper.SwitchLanguage(currentlanguage);
                    }
                }
                this.LanguageSelector.SelectedIndex = i;
                // The handler is attached only after SelectedIndex is set, so the initial
                // selection does not switch the language a second time.
                this.LanguageSelector.SelectionChanged += this.ComboBox_SelectionChanged;
            }

        }

        /// <summary>
        /// Sizes LayoutRoot to the host content area so the background and layout fill the whole
        /// window.
        /// </summary>
        void Content_Resized(object sender, System.EventArgs e)
        {
            this.LayoutRoot.Height = Application.Current.Host.Content.ActualHeight;
            this.LayoutRoot.Width = Application.Current.Host.Content.ActualWidth;
        }


        private void ContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e) {
            // Go through each navigation link and set the styles
            // appropriately according to whether the link refers to
            // the page just navigated to.
            foreach (UIElement child in this.LinksStackPanel.Children) {
                HyperlinkButton hyperlink = child as HyperlinkButton;

                if (hyperlink != null && hyperlink.NavigateUri != null) {
                    // The match is on exact Uri text, so a link to /Assignment is active after
                    // navigating to /Assignment but not to /Assignment?x=1.
                    if (hyperlink.NavigateUri.ToString().Equals(e.Uri.ToString())) {
                        VisualStateManager.GoToState(hyperlink, "ActiveLink", true);
                    }
                    else {
                        VisualStateManager.GoToState(hyperlink, "InactiveLink", true);
                    }
                }
            }
        }

        private void ContentFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e) {
            // override the default navigation handling so that we can show an error message
            if (!(e.Exception is UnsavedChangeException)) {
                e.Handled = true;
                ErrorWindow.CreateNew(e.Exception);
            }
        }

        /// <summary>
        /// Called after a successful login; Session.CurrentUser must already be set, because its
        /// name goes into the cookie and into LoginStatus.
        /// </summary>
        internal void ShowAuthenticatedUI()
        {
            CookieHandler.SetCookie("username", Session.CurrentUser.UserName);
            this.MenuBorder.Visibility = Visibility.Visible;
            DataStore.Load();
            this.ContentFrame.Navigate(new Uri("/Assignment", UriKind.Relative));

            LoginStatus.LoggedIn();
            // The language can only be changed while logged out; ShowLogonUI makes the selector
            // visible again.
            this.LanguageSelector.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Also called from the constructor, so the first page shown is always the login page.
        /// </summary>
        internal void ShowLogonUI()
        {
            this.ContentFrame.Navigate(new Uri("/Login", UriKind.Relative));
            this.MenuBorder.Visibility = Visibility.Collapsed;

            this.LoginStatus.LoggedOut();
            this.LanguageSelector.Visibility = Visibility.Visible;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tag holds the language key stored by PopulateLanguages.
            LocalizationHelper.SwitchLanguage((this.LanguageSelector.SelectedItem as ComboBoxItem).Tag as string);
        }
    }
}
