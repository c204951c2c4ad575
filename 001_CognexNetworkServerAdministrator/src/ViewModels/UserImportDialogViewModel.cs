namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Command;
    using Cognex.NetworkServer.Administrator.Client.Framework;
    using Cognex.NetworkServer.Administrator.Client.Service;
    using Cognex.NetworkServer.Administrator.Client.Views;
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Loads users from either a CSV file or a directory server, then checks the selection for
    /// duplicates before adding it to the user store.
    /// </summary>
    public class UserImportDialogViewModel : DialogBase<UserImportConnectionConfig, Views.UserImportDialog>
    {
        CustomAttributeMappingDialog _customAttributesWindow;

        ////Controls visibility
        bool _copyButtonVisibility;
        bool _isBusy;
        bool _validationVisibility;
        string _validationText;

        ////Controls values
        string _givenNameMapping;
        string _surnameMapping;
        string _loginNameMapping;
        string _searchBase;
        int _selectedAM;
        string _filter;
        string _username;
        string _password;

        ////User import method
        bool _importFromLDAP;
        bool _importFromCSV;
        string _importButtonHint;

        //// The selected LDAP domain
        RemoteAuthMapping _currentDomain;

        /// <summary>
        /// Attribute names for given name, surname and login, in that order; SetupCustomAttributes
        /// reads them by index.
        /// </summary>
        readonly string[] AD = { "givenName", "sn", "sAMAccountName" };
        readonly string[] LDAP = { "name", "sn", "cn" };

        /// <summary>
        /// Initializes a new instance of the UserImportDialogViewModel class.
        /// </summary>
        /// <param name="config">A LDAP connection configuration.</param>
        /// <param name="DialogOK">The delegate that handles the OK button .</param>
        public UserImportDialogViewModel(UserImportConnectionConfig config, Action<UserImportConnectionConfig> DialogOK)
            : base(config, DialogOK)
        {
            // Loading, browsing and custom mapping need the manage privilege; copying the error
            // text does not.
            LoadUsersCommand = new RelayCommand(LoadData, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE));
            BrowseForCSV = new RelayCommand(Browse, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE));
            SetCustomAttributeMapping = new RelayCommand(CustomAttributeMapping, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE));
            CopyImportResultCommand = new RelayCommand(CopyImportResult);

            DataStore.Importer.PropertyChanged += Importer_PropertyChanged;

            // The CSV source is selected at start and mapping option 0 matches the first entry in
            // AttributeMappingOptions.
            ImportFromCSV = true;
            SelectedAttributeMapping = 0;
            ImportButtonHint = global::Administrator.Client.ApplicationStrings.UsersImport_NoUserLoaded_Warning;
        }

        void Importer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The setter raises IsBusy.
            IsBusy = DataStore.Importer.IsBusy;

            // The user list is only re-read once the importer is no longer busy, so the grid is
            // not refreshed mid-load.
            if (!DataStore.Importer.IsBusy)
                RaisePropertyChanged("ADUsers");
        }

        /// <summary>
        /// No handler subscription is made in this class, so this method is not called from here.
        /// </summary>
        void LicenseStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsRALicensed");
            RaisePropertyChanged("LDAPString");
        }

        /// <summary>
        /// Loads the users from the LDAP server or from the CSV file.
        /// </summary>
        void LoadData()
        {
            ValidationVisibility = false;

            if (ImportFromLDAP)
            {
                SetupConfig();
                DataStore.Importer.Load(EditedData);
            }
            else if (ImportFromCSV)
            {
                DataStore.Importer.LoadDataFromCSV();

                // Any syntax error discards every parsed row, so a partly bad file imports
                // nothing.
                if (DataStore.Importer.ErrorCount != 0)
                {
                    DataStore.Importer.ADUsers.Clear();
                    ValidationVisibility = true;

                    ValidationText = global::Administrator.Client.ApplicationStrings.UserImport_Syntax_Error_Header + "\r\n";

                    // Long error lists are cut to ImportResultMaxLength and the copy button is
                    // offered; for example 450 characters show the first 300 plus "...", and the
                    // copy button hands over all 450.
                    if (DataStore.Importer.ImportResult.Length > ImportResultMaxLength)
                    {
                        ValidationText += DataStore.Importer.ImportResult.Substring(0, ImportResultMaxLength) + "...\r\n";
                        CopyButtonVisibility = true;
                    }
                    else
                    {
                        ValidationText += DataStore.Importer.ImportResult;
                        CopyButtonVisibility = false;
                    }

                    ValidationText += global::Administrator.Client.ApplicationStrings.UserImport_Syntax_Error_Footer;
                }
            }

            // This runs for both sources, so the hint moves to "no user selected" after any load.
            ImportButtonHint = global::Administrator.Client.ApplicationStrings.UsersImport_NoUserSelected_Warning;
            RaisePropertyChanged("ImportButtonEnabled");
            RaisePropertyChanged("ADUsers");
        }

        /// <summary>
        /// Gets the input import result.
        /// </summary>
        public string ImportResult
        {
            get { return DataStore.Importer.ImportResult; }
        }

        /// <summary>
        /// Gets the maximum length for the import result message shown in the controls.
        /// </summary>
        public int ImportResultMaxLength
        {
            get { return 300; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can copy error message to the clipboard.
        /// </summary>
        public bool CopyButtonVisibility
        {
            get
            {
                return _copyButtonVisibility;
            }

            set
            {
                _copyButtonVisibility = value;
                RaisePropertyChanged("CopyButtonVisibility");
            }
        }

        /// <summary>
        /// Gets a value indicating whether service is checking if the credentials are correctly
        /// and the users could be retrieved.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether there were some problems while
        /// importing from CSV file.
        /// </summary>
        public bool ValidationVisibility
        {
            get
            {
                return _validationVisibility;
            }

            set
            {
                _validationVisibility = value;
                RaisePropertyChanged("ValidationVisibility");
            }
        }

        /// <summary>
        /// Gets or sets a string explaining the validaton errors while importing users from CSV file.
        /// </summary>
        public string ValidationText
        {
            get
            {
                return _validationText;
            }

            set
            {
                _validationText = value;
                RaisePropertyChanged("ValidationText");
            }
        }

        /// <summary>
        /// Gets or sets a custom LDAP attribute mapping for 'given name' attribute.
        /// </summary>
        public string GivenNameMapping
        {
            get
            {
                return _givenNameMapping;
            }

            set
            {
                _givenNameMapping = value;
                RaisePropertyChanged("GivenNameMapping");
            }
        }

        /// <summary>
        /// Gets or sets a custom LDAP attribute mapping for 'surname' attribute.
        /// </summary>
        public string SurnameMapping
        {
            get
            {
                return _surnameMapping;
            }

            set
            {
                _surnameMapping = value;
                RaisePropertyChanged("SurnameMapping");
            }
        }

        /// <summary>
        /// Gets or sets a custom LDAP attribute mapping for 'login' attribute.
        /// </summary>
        public string LoginMapping
        {
            get
            {
                return _loginNameMapping;
            }

            set
            {
                _loginNameMapping = value;
                // The raised name differs from the property name, so bindings to LoginMapping are
                // not notified by this.
                RaisePropertyChanged("LoginNameMapping");
            }
        }

        /// <summary>
        /// Gets or sets a LDAP search base string which defines the search criteria to use.
        /// </summary>
        public string SearchBase
        {
            get
            {
                return _searchBase;
            }

            set
            {
                _searchBase = value;
                RaisePropertyChanged("SearchBase");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Import button is enabled.
        /// </summary>
        public bool ImportButtonEnabled
        {
            // ADUsers is checked first, and SelectedUsers builds a fresh list on each read.
            get { return ADUsers.Count > 0 && SelectedUsers != null && SelectedUsers.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether custom attribute mapping option is enabled.
        /// </summary>
        public bool CustomAttributeMappingEnabled
        {
            get
            {
                // Index 2 is "Custom" in AttributeMappingOptions; it only applies to directory
                // imports.
                return SelectedAttributeMapping == 2 && ImportFromLDAP;
            }
        }

        /// <summary>
        /// Gets the available attributes mapping options.
        /// </summary>
        public string[] AttributeMappingOptions
        {
            get { return new string[] { "Active Directory", "LDAP", "Custom" }; }
        }

        /// <summary>
        /// Gets or sets the selected attributes for mapping to Cognex Database System users.
        /// </summary>
        public int SelectedAttributeMapping
        {
            get
            {
                return _selectedAM;
            }

            set
            {
                _selectedAM = value;
                RaisePropertyChanged("SelectedAttributeMapping");
                RaisePropertyChanged("CustomAttributeMappingEnabled");
                RaisePropertyChanged("LoadEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the LDAP filter string to filter a search.
        /// </summary>
        public string Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the LDAP server account that authenticates the operation.
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
                // Only LoadEnabled is raised, because the credentials decide whether Load can run.
                RaisePropertyChanged("LoadEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the password of the LDAP server account that is used to authenticate the operation.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                RaisePropertyChanged("LoadEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we import Cognex users from LDAP server.
        /// </summary>
        public bool ImportFromLDAP
        {
            get
            {
                return _importFromLDAP;
            }

            set
            {
                _importFromLDAP = value;
                RaisePropertyChanged("ImportFromLDAP");
                RaisePropertyChanged("CustomAttributeMappingEnabled");
                RaisePropertyChanged("LoadEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we import Cognex users from CSV file.
        /// </summary>
        public bool ImportFromCSV
        {
            get
            {
                return _importFromCSV;
            }

            set
            {
                _importFromCSV = value;
                RaisePropertyChanged("ImportFromCSV");
                RaisePropertyChanged("CustomAttributeMappingEnabled");
                RaisePropertyChanged("LoadEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Load button is enbled.
        /// </summary>
        public bool LoadEnabled
        {
            get
            {
                // A CSV load needs a chosen file; a directory load needs a domain, a user name and
                // a password.
                return (ImportFromCSV && !string.IsNullOrEmpty(CSVFilePath)) ||
                    (ImportFromLDAP && CurrentDomain != null && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password));
            }
        }

        /// <summary>
        /// Gets the name of the CSV user list file.
        /// </summary>
        public string CSVFilePath
        {
            get
            {
                // Only the file name is shown, with empty text before a file is picked.
                return DataStore.Importer.CsvFile != null ? DataStore.Importer.CsvFile.Name : "";
            }
        }

        /// <summary>
        /// Gets the loaded users from the service.
        /// </summary>
        public ObservableCollection<UserImportItem> ADUsers
        {
            get { return DataStore.Importer.ADUsers; }
        }

        /// <summary>
        /// Gets the selected users to import.
        /// </summary>
        public List<User> SelectedUsers
        {
            get { return ADUsers.Where(item => item.Selected).Select(item => item.User).ToList(); }
        }

        public string ImportButtonHint
        {
            get
            {
                return _importButtonHint;
            }

            set
            {
                _importButtonHint = value;
                RaisePropertyChanged("ImportButtonHint");
            }
        }

        /// <summary>
        /// Gets the identities for connecting to LDAP server.
        /// </summary>
        public List<RemoteAuthMapping> Domains
        {
            get { return DataStore.LDAPServerConfig.Value.RemoteAuthMappings; }
        }

        /// <summary>
        /// Gets or sets the login domain.
        /// </summary>
        public RemoteAuthMapping CurrentDomain
        {
            get
            {
                return _currentDomain;
            }

            set
            {
                _currentDomain = value;
                RaisePropertyChanged("LoadEnabled");
                RaisePropertyChanged("CurrentDomain");
            }
        }

        /// <summary>
        /// Gets the command for loading the users.
        /// </summary>
        public RelayCommand LoadUsersCommand { get; private set; }

        /// <summary>
        /// Gets the command for browsing for the CSV file.
        /// </summary>
        public RelayCommand BrowseForCSV { get; private set; }

        /// <summary>
        /// Gets the command for setting a custom attribute mapping.
        /// </summary>
        public RelayCommand SetCustomAttributeMapping { get; private set; }

        /// <summary>
        /// Gets the command for coping an import results message to the clipboard.
        /// </summary>
        public RelayCommand CopyImportResultCommand { get; private set; }

        void SetupConfig()
        {
            ////Setup server connection
            EditedData.SearchBase = SearchBase ?? string.Empty;
            EditedData.Filter = Filter ?? string.Empty;
            // CurrentDomain must be set here; LoadEnabled keeps the Load command from being ready
            // without it.
            EditedData.Domain = CurrentDomain.Domain;
            EditedData.Host = CurrentDomain.Host;
            EditedData.Port = CurrentDomain.Port;
            EditedData.User = Username;
            EditedData.Password = Password;

            ////Setup custom attribute mapping
            SetupCustomAttributes();
        }

        void SetupCustomAttributes()
        {
            // Values outside 0 to 2 leave the attribute names from any previous load untouched.
            switch (SelectedAttributeMapping)
            {
                ////Setup AD attribute mapping
                case 0:
                    EditedData.GivenNameAttribute = AD[0];
                    EditedData.SurnameAttribute = AD[1];
                    EditedData.LoginAttribute = AD[2];
                    break;

                ////Setup LDAP attribute mapping
                case 1:
                    EditedData.GivenNameAttribute = LDAP[0];
                    EditedData.SurnameAttribute = LDAP[1];
                    EditedData.LoginAttribute = LDAP[2];
                    break;

                ////Setup custom import attribute mapping
                case 2:
                    EditedData.GivenNameAttribute = GivenNameMapping;
                    EditedData.SurnameAttribute = SurnameMapping;
                    EditedData.LoginAttribute = LoginMapping;
                    break;
            }
        }

        void Browse()
        {
            var dialog = new OpenFileDialog { Filter = "CSV Files (.csv)|*.csv" };

            if (dialog.ShowDialog() == true)
            {
                DataStore.Importer.CsvFile = dialog.File;
                RaisePropertyChanged("CSVFilePath");
                RaisePropertyChanged("LoadEnabled");
                // Picking a file loads it at once, with no separate press of Load.
                LoadData();
            }
        }

        void CustomAttributeMapping()
        {
            // The mapping window is created once and shown again on later calls, sharing this view
            // model as its context.
            if (_customAttributesWindow == null)
            {
                _customAttributesWindow = new CustomAttributeMappingDialog { DataContext = this };
            }

            _customAttributesWindow.Show();
        }

        void CopyImportResult()
        {
            Clipboard.SetText(ImportResult);
        }

        /// <summary>
        /// Occures if any item in import list check-box was selected/unselected.
        /// </summary>
        public void SelectedUsersChanged()
        {
            RaisePropertyChanged("ImportButtonEnabled");
        }

        /// <summary>
        /// Checks for errors in the imported items before import. Returns a true if the user confirmed the import.
        /// </summary>
        public bool ValidateImportedItems()
        {
            // Each selected user is checked against existing users first and then against earlier
            // entries of the same selection, ignoring case. Only the first occurrence of each
            // login is kept, and the index in the message counts from 1 within the selection.
            var items = ADUsers.Where(item => item.Selected).Select(item => item.User).ToList();

            var messageBuilder = new StringBuilder();
            var copiedList = new List<User>();
            var index = 1;
            var additionalMessage = false;
            var numberOfMsgs = 0;

            messageBuilder.AppendLine();
            messageBuilder.Append(global::Administrator.Client.ApplicationStrings.UserImport_ProblemsFound_Fragment);
            messageBuilder.AppendLine();

            foreach (var user in items)
            {
                var matchingDBsUser = DataStore.Users.Collection.Where(item => item.Login.Equals(user.Login, StringComparison.CurrentCultureIgnoreCase)).Count();
                var matchingCopiedUser = copiedList.Where(item => item.Login.Equals(user.Login, StringComparison.CurrentCultureIgnoreCase)).Count();

                if (matchingDBsUser != 0)
                {
                    additionalMessage = true;
                    messageBuilder.AppendFormat(global::Administrator.Client.ApplicationStrings.UserImport_UserInCDS_Fragment, user.Login, index);
                    messageBuilder.AppendLine();
                    numberOfMsgs++;
                }
                else if (matchingCopiedUser != 0)
                {
                    additionalMessage = true;
                    messageBuilder.AppendFormat(global::Administrator.Client.ApplicationStrings.UserImport_UserInImportList_Fragment, user.Login, index);
                    messageBuilder.AppendLine();
                    numberOfMsgs++;
                }
                else
                {
                    copiedList.Add(user);
                }

                index++;
            }

            // The statement counts the kept users against all selected; for example 5 selected
            // with 2 duplicates gives 3 of 5.
            string message = string.Format(global::Administrator.Client.ApplicationStrings.UserImport_UserImportStatement_Fragment, items.Count - numberOfMsgs, items.Count);
            message += Environment.NewLine;

            if (additionalMessage)
            {
                messageBuilder.AppendLine();
                message += messageBuilder.ToString();
            }

            message += global::Administrator.Client.ApplicationStrings.UserImport_ActionCall_Fragment;

            if (MessageBox.Show(message, global::Administrator.Client.ApplicationStrings.UserImport_Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Only the de-duplicated users are added, and only when the user confirms with OK.
                DataStore.Users.AddUpdate(copiedList);
                return true;
            }

            return false;
        }
    }
}
