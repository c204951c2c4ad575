/*
 * Drives a settings page that shows server information, password and account policy, password
 * complexity, audit settings and domain mappings, all read from four entries of a shared data
 * store. The constructor subscribes to each entry's Changed event, and Initialize requests each
 * value; the handlers then raise notifications for the derived display strings. Dialogs return
 * edited values through callbacks that store them in the data store and set one of three dirty
 * flags, which enable the apply and discard commands. ApplyChanges calls Set on the dirty entries
 * and DiscardChanges rolls them back. Domain mappings are edited in a local wrapper collection
 * that is copied into the config on apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels.ComplexData;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight.Command;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs;
using System.ComponentModel;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class ServerSettingsViewModel : PageBase<ServerSettingsViewModel>
    {
        /// <summary>
        /// There is one flag per editable data store entry (password policy, service config and
        /// LDAP config), and IsDirty is their OR.
        /// </summary>
        bool _isPWDPolicyDirty = false;
        bool _isServiceConfigDirty = false;
        bool _isLDAPConfigDirty = false;
        /// <summary>
        /// Holds the audit-enabled state captured when the audit dialog opens; ApplyChanges
        /// compares it with the current value to decide when the service config is committed.
        /// </summary>
        bool _auditEnabledOld = false;

        /// <summary>
        /// Reuses SingletonInstance when it is set and otherwise builds one through CreateInstance.
        /// </summary>
        public static ServerSettingsViewModel Instance
        {
            get { return SingletonInstance ?? CreateInstance(new ServerSettingsViewModel()); }
        }

        private ServerSettingsViewModel()
        {
            // Apply and discard need both the settings privilege and pending edits; DirtyChanged
            // re-queries them whenever a dirty flag flips.
            ApplyChangesCommand = new RelayCommand(ApplyChanges, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS) && IsDirty);
            DiscardChangesCommand = new RelayCommand(DiscardChanges, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS) && IsDirty);

            ChangePasswordComplexityCommand = new RelayCommand(ChangePasswordComplexity, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            ChangePasswordPolicyCommand = new RelayCommand(ChangePasswordPolicy, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            ChangeAccountPolicyCommand = new RelayCommand(ChangeAccountPolicy, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            ChangeAuditServerSettingCommand = new RelayCommand(ChangeAuditServerSettings, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            
            AddDomainMappingCommand = new RelayCommand(AddDomainMapping, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            // Edit and remove also need a selected mapping; the CurrentDomainMapping setter
            // re-queries them when the selection changes.
            EditDomainMappingCommand = new RelayCommand(EditDomainMapping, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS) && CurrentDomainMapping != null);
            RemoveDomainMappingCommand = new RelayCommand(RemoveDomainMapping, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS) && CurrentDomainMapping != null);

            // Each Changed handler refreshes the bindings that depend on that entry once
            // Initialize has requested its value.
            Service.DataStore.ServerInformation.Changed += new Action(ServerSettings_InfoChanged);            
            Service.DataStore.PasswordPolicy.Changed += new Action(ServerSettings_PolicyChanged);
            Service.DataStore.LDAPServerConfig.Changed += new Action(LDAPServerSettings_ConfigChanged);
            Service.DataStore.ServiceConfig.Changed += new Action(ServiceSettings_ConfigChanged);
            
            // Lets bindings re-read IsBusy, which is computed from the four entries.
            Service.DataStore.DataStoreIsBusyChanged += new Action(DataStoreIsBusyChanged);
        }

        public override void Initialize()
        {
            // No data requests are made in design mode.
            if (!IsInDesignMode)
            {
                Service.DataStore.ServerInformation.Get();
                Service.DataStore.LDAPServerConfig.Get();
                Service.DataStore.PasswordPolicy.Get();
                Service.DataStore.ServiceConfig.Get();
            }
        }

        /// <summary>
        /// Removing a freshly created delegate works because C# delegate removal matches on target
        /// and method, not on the delegate instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();           
            Service.DataStore.ServerInformation.Changed -= new Action(ServerSettings_InfoChanged);
            Service.DataStore.PasswordPolicy.Changed -= new Action(ServerSettings_PolicyChanged);
            Service.DataStore.LDAPServerConfig.Changed -= new Action(LDAPServerSettings_ConfigChanged);
            Service.DataStore.ServiceConfig.Changed -= new Action(ServiceSettings_ConfigChanged);            
        }

        /// <summary>
        /// Refreshed through ServerSettings_InfoChanged when the server information changes.
        /// </summary>
        public string HostName
        {
            get { return Service.DataStore.ServerInformation.Value.HostName; }
        }

        public string ServerStatus
        {
            get { return Service.DataStore.ServerInformation.Value.ServerStatus; }
        }

        public DateTime RunningSince
        {
            get { return Service.DataStore.ServerInformation.Value.RunningSince; }
        }

        // Domains
        public ObservableCollection<RemoteAuthMappingWrapper> DomainMappings { get; private set; }

        // Password policy
        public PasswordComplexityLevel PasswordComplexity
        {
            get { return Service.DataStore.ServiceConfig.Value.PasswordRequiredComplexity; }
        }           

        /// <summary>
        /// Each dirty setter raises its own notification and the IsDirty notification and calls
        /// DirtyChanged, but only when the value actually changes.
        /// </summary>
        public bool IsPWDPolicyDirty
        {
            get{ return _isPWDPolicyDirty; }

            set
            {
                if (_isPWDPolicyDirty != value)
                {
                    _isPWDPolicyDirty = value;
                    RaisePropertyChanged("IsPWDPolicyDirty");
                    RaisePropertyChanged("IsDirty");
                    DirtyChanged();
                }
            }
        }

        public bool IsServiceConfigDirty
        {
            get { return _isServiceConfigDirty; }

            set
            {
                if (_isServiceConfigDirty != value)
                {
                    _isServiceConfigDirty = value;
                    RaisePropertyChanged("IsServiceConfigDirty");
                    RaisePropertyChanged("IsDirty");
                    DirtyChanged();
                }
            }
        }

        public bool IsLDAPConfigDirty
        {
            get { return _isLDAPConfigDirty; }

            set
            {
                if (_isLDAPConfigDirty != value)
                {
                    _isLDAPConfigDirty = value;
                    RaisePropertyChanged("IsLDAPConfigDirty");
                    RaisePropertyChanged("IsDirty");
                    DirtyChanged();
                }
            }
        }

        public override bool IsDirty
        {
            get 
            {   
                return IsPWDPolicyDirty || IsServiceConfigDirty || IsLDAPConfigDirty;
            }

            // The assigned value is ignored: any assignment, true or false, clears all three
            // flags.
            set { IsPWDPolicyDirty = IsServiceConfigDirty = IsLDAPConfigDirty = false; }
        }
     

        public string PasswordComplexityHint
        {
            get
            {
                // Levels other than Low, Medium and High give an empty hint.
                switch (Service.DataStore.ServiceConfig.Value.PasswordRequiredComplexity)
                {
                    case PasswordComplexityLevel.Low: 
                        {
                            return ApplicationStrings.Password_Complexity_Low;
                        }
                    case PasswordComplexityLevel.Medium: 
                        {
                            return ApplicationStrings.Password_Complexity_Medium;
                        }
                    case PasswordComplexityLevel.High: 
                        {
                            return ApplicationStrings.Password_Complexity_High;
                        }
                    default:
                        {
                            return String.Empty;
                        }
                }
            }
        }

        public string PasswordPolicy
        {
            get 
            {
                // This is a compact form of days, remembered passwords, lockout minutes and
                // failure limit: MaxAge 7776000, InHistory 5, LockoutDuration 1800 and MaxFailure
                // 3 give "90:5:30:3".
                return Service.DataStore.PasswordPolicy.Value.MaxAge / 86400 + ":" + //days
                       Service.DataStore.PasswordPolicy.Value.InHistory + ":" +
                       Service.DataStore.PasswordPolicy.Value.LockoutDuration / 60 + ":" +
                       Service.DataStore.PasswordPolicy.Value.MaxFailure;
            }
        }

        public string PasswordExpiration
        {
            // Shows MaxAge in seconds as days, e.g. 2592000 gives 30.
            get { return String.Format(ApplicationStrings.Password_Expiration_Value, Service.DataStore.PasswordPolicy.Value.MaxAge / 86400); }
        }

        public string PasswordHistory
        {
            get { return string.Format(ApplicationStrings.Passwords_Remembered, Service.DataStore.PasswordPolicy.Value.InHistory); }
        }

        public string AccountLockout
        {
            get 
            {
                // A failure limit of zero or less means lockout is shown as disabled.
                if (Service.DataStore.PasswordPolicy.Value.MaxFailure > 0)
                {
                    return String.Format(ApplicationStrings.Failed_Attempts, Service.DataStore.PasswordPolicy.Value.MaxFailure);
                }
                else
                {
                    return ApplicationStrings.Disabled;
                }
            }
        }

        public string AccountUnlock
        {
            get 
            {
                // Integer division by 60 truncates: 90 seconds shows as 1 minute, and anything
                // under 60 seconds gives 0 and is shown as disabled.
                int unlockMinutes = Service.DataStore.PasswordPolicy.Value.LockoutDuration / 60;
                if (unlockMinutes > 0)
                {
                    return String.Format(ApplicationStrings.Account_Unlock_Value, unlockMinutes );
                }
                else
                {
                    return ApplicationStrings.Disabled;
                }                
            }
        }

        public string AuditSettings
        {
            get
            {
                // When auditing is on, the value is shown as host:port.
                if (!Service.DataStore.ServiceConfig.Value.AuditClientEnabled)
                {
                    return ApplicationStrings.Disabled;
                }
                else
                {
                    return Service.DataStore.ServiceConfig.Value.AuditServerHost + ":" + Service.DataStore.ServiceConfig.Value.AuditServerPort; 
                }
            }
        }

        public override bool IsBusy
        {
            get
            {
                // Busy while any of the four entries is busy; the setter is empty because the
                // value is derived.
                return Service.DataStore.ServerInformation.IsBusy ||
                        Service.DataStore.LDAPServerConfig.IsBusy ||
                        Service.DataStore.ServiceConfig.IsBusy ||
                        Service.DataStore.PasswordPolicy.IsBusy;
            }

            set { }
        }

        public RelayCommand ChangeAuditServerSettingCommand { get; private set; }
        public RelayCommand ChangePasswordPolicyCommand { get; private set; }
        public RelayCommand ChangeAccountPolicyCommand { get; private set; }
        public RelayCommand ChangePasswordComplexityCommand { get; private set; }
        public RelayCommand AddDomainMappingCommand { get; private set; }
        public RelayCommand EditDomainMappingCommand { get; private set; }
        public RelayCommand RemoveDomainMappingCommand { get; private set; }

        void LDAPServerSettings_ConfigChanged()
        {
            // Rebuilds the wrappers from the loaded config, so mapping edits not yet applied are
            // replaced by the loaded list.
            UpdateDomainMappings();

            // Needed because the first rebuild creates a new collection instance that bindings
            // have not seen.
            RaisePropertyChanged("DomainMappings");
        }

        void ServiceSettings_ConfigChanged()
        {
            // The complexity hint and the audit text both read the service config, so both are
            // refreshed with it.
            RaisePropertyChanged("PasswordComplexity");
            RaisePropertyChanged("PasswordComplexityHint");
            RaisePropertyChanged("AuditSettings");
        }

        void ServerSettings_PolicyChanged()
        {
            // Every policy-derived string is refreshed, since any field of the policy may have
            // changed.
            RaisePropertyChanged("PasswordPolicy");
            RaisePropertyChanged("PasswordExpiration");
            RaisePropertyChanged("PasswordHistory");
            RaisePropertyChanged("AccountLockout");
            RaisePropertyChanged("AccountUnlock");            
        }        

        void ServerSettings_InfoChanged()
        {
            RaisePropertyChanged("HostName");
            RaisePropertyChanged("ServerStatus");     
            RaisePropertyChanged("RunningSince");  
        }

        void DataStoreIsBusyChanged()
        {
            RaisePropertyChanged("IsBusy");
        }    

        private void LicenseStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {           
            RaisePropertyChanged("IsRALicensed");
        }         

        // Button handlers
        void ChangePasswordPolicy()
        {
            // PwdPolicyDialogOK is passed as the callback that receives the edited policy.
            PasswordPolicyDialogViewModel dialog = new PasswordPolicyDialogViewModel(Service.DataStore.PasswordPolicy.Value, PwdPolicyDialogOK);

            dialog.ShowWindow();
        }

        void ChangeAccountPolicy()
        {
            // Shares the password policy callback because both dialogs start from the same policy
            // value.
            AccountPolicyDialogViewModel dialog = new AccountPolicyDialogViewModel(Service.DataStore.PasswordPolicy.Value, PwdPolicyDialogOK);

            dialog.ShowWindow();
        }

        void PwdPolicyDialogOK(CognexPasswordPolicy newPolicy)
        {
            // The new policy only replaces the local value; nothing is committed until
            // ApplyChanges calls Set.
            IsPWDPolicyDirty = true;
            Service.DataStore.PasswordPolicy.Value = newPolicy;            
            ServerSettings_PolicyChanged();
        }

        // Password complexity
        private void ChangePasswordComplexity()
        {
            PasswordComplexityDialogViewModel dialog = new PasswordComplexityDialogViewModel(Service.DataStore.ServiceConfig.Value, PwdComplexityDialogOK);

            dialog.ShowWindow();
        }

        void PwdComplexityDialogOK(ControlServiceConfig newConfig)
        {
            IsServiceConfigDirty = true;
            Service.DataStore.ServiceConfig.Value = newConfig;
            RaisePropertyChanged("PasswordComplexity");
            RaisePropertyChanged("PasswordComplexityHint");
        }

        // Audit Server Config    
        private void ChangeAuditServerSettings()
        {
            // Recorded before the dialog can change AuditClientEnabled, so ApplyChanges can tell
            // whether auditing is being switched on or off.
            _auditEnabledOld = Service.DataStore.ServiceConfig.Value.AuditClientEnabled;
            AuditSettingsDialogViewModel dialog = new AuditSettingsDialogViewModel(Service.DataStore.ServiceConfig.Value, AuditDialogOK);

            dialog.ShowWindow();
        }

        void AuditDialogOK(ControlServiceConfig newConfig)
        {
            IsServiceConfigDirty = true;
            Service.DataStore.ServiceConfig.Value = newConfig;
            RaisePropertyChanged("AuditSettings");
        }

        // Domains
        public RemoteAuthMappingWrapper CurrentDomainMapping
        {
            get { return _currentDomainMapping; }

            set
            {
                _currentDomainMapping = value;
                RaisePropertyChanged("CurrentDomainMapping");                
                // Edit and remove depend on a selection, so they are re-queried on every
                // assignment.
                EditDomainMappingCommand.RaiseCanExecuteChanged();
                RemoveDomainMappingCommand.RaiseCanExecuteChanged();
            }
        }

        private void UpdateDomainMappings()
        {
            // The collection is created once and then cleared and refilled, so views bound to it
            // keep the same instance after the first load.
            if (DomainMappings == null)
            {
                DomainMappings = new ObservableCollection<RemoteAuthMappingWrapper>();
            }
            else
            {                
                DomainMappings.Clear();
            }

            foreach (var mapping in Service.DataStore.LDAPServerConfig.Value.RemoteAuthMappings)
            {
                DomainMappings.Add(new RemoteAuthMappingWrapper(mapping));
            }
        }

        private RemoteAuthMappingWrapper _currentDomainMapping;

        void AddDomainMapping()
        {
            DomainMappingDialogViewModel dialog = new DomainMappingDialogViewModel(new RemoteAuthMapping(), AddDomainMappingDialogOK);

            dialog.ShowWindow();
        }

        void EditDomainMapping()
        {
            if (CurrentDomainMapping != null)
            {
                // The dialog starts from the wrapped mapping; its callback copies Domain, Host and
                // Port back onto the selected wrapper.
                DomainMappingDialogViewModel dialog = new DomainMappingDialogViewModel(CurrentDomainMapping.InternalMapping(), EditDomainMappingDialogOK);

                dialog.ShowWindow();
            }
        }

        void AddDomainMappingDialogOK(RemoteAuthMapping newMapping)
        {
            // Only the local collection changes; SetLDAPConfig copies it into the config when
            // changes are applied.
            DomainMappings.Add(new RemoteAuthMappingWrapper(newMapping));
           
            IsLDAPConfigDirty = true;
            RaisePropertyChanged("DomainMappings");
        }

        void EditDomainMappingDialogOK(RemoteAuthMapping newMapping)
        {
            // CurrentDomainMapping must still be the edited mapping here, since the fields are
            // copied onto whatever is selected when the dialog confirms.
            CurrentDomainMapping.Domain = newMapping.Domain;
            CurrentDomainMapping.Host = newMapping.Host;
            CurrentDomainMapping.Port = newMapping.Port;
            
            IsLDAPConfigDirty = true;
            RaisePropertyChanged("DomainMappings");            
        }

        void RemoveDomainMapping()
        {
            // The mapping is removed only after the user confirms with OK; Cancel leaves the list
            // and the dirty flag unchanged.
            if (CurrentDomainMapping != null &&
                MessageBox.Show(ApplicationStrings.Remove_Domain_Mapping_Confirmation, ApplicationStrings.Remove_Domain_Mapping_Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Removes the wrapper from the local list only; the config changes on apply.
                DomainMappings.Remove(CurrentDomainMapping);
                
                IsLDAPConfigDirty = true;
            }
        }

        // Apply changes
        public override void ApplyChanges()
        {
            if (IsDirty)
            {                                
                // Switching auditing on commits the service config before the LDAP and password
                // settings. For example, old false and now true calls Set here and clears the
                // flag, so the last block is skipped.
                if (IsServiceConfigDirty &&
                    !_auditEnabledOld &&
                    Service.DataStore.ServiceConfig.Value.AuditClientEnabled)
                {
                    Service.DataStore.ServiceConfig.Set();
                    IsServiceConfigDirty = false;
                }

                if (IsLDAPConfigDirty)
                {
                    // SetLDAPConfig commits the whole mapping list, not individual changes.
                    SetLDAPConfig();
                    IsLDAPConfigDirty = false;
                }

                if (IsPWDPolicyDirty)
                {
                    Service.DataStore.PasswordPolicy.Set();
                    IsPWDPolicyDirty = false;
                }

                // Switching auditing off commits the service config after the other settings. When
                // the audit state is unchanged, the second condition alone holds, so Set runs here
                // even if only other entries were dirty.
                if ((IsServiceConfigDirty && 
                     _auditEnabledOld && 
                     !Service.DataStore.ServiceConfig.Value.AuditClientEnabled) ||
                    (_auditEnabledOld == Service.DataStore.ServiceConfig.Value.AuditClientEnabled))
                {
                    Service.DataStore.ServiceConfig.Set();
                    IsServiceConfigDirty = false;
                }      
          
            }
        }

        /// <summary>
        /// Each dirty entry is rolled back in the data store and its flag cleared; clean entries
        /// are left alone.
        /// </summary>
        public override void DiscardChanges()
        {
            if (IsDirty)
            {               
                 if (IsServiceConfigDirty)
                {
                    Service.DataStore.ServiceConfig.RollBack();
                    IsServiceConfigDirty = false;
                }

                if (IsLDAPConfigDirty)
                {
                    Service.DataStore.LDAPServerConfig.RollBack();
                    IsLDAPConfigDirty = false;
                }

                if (IsPWDPolicyDirty)
                {
                    Service.DataStore.PasswordPolicy.RollBack();
                    IsPWDPolicyDirty = false;
                }
            }
        }

        /// <summary>
        /// Re-queries the apply and discard commands, whose enablement depends on IsDirty.
        /// </summary>
        public override void DirtyChanged()
        {
            ApplyChangesCommand.RaiseCanExecuteChanged();
            DiscardChangesCommand.RaiseCanExecuteChanged();
        }

        private void SetLDAPConfig()
        {
            // Clearing first makes the config hold exactly the local list, including removals; an
            // empty local list leaves the config with no mappings.
            Service.DataStore.LDAPServerConfig.Value.RemoteAuthMappings.Clear();

            foreach (var mapping in DomainMappings)
            {
                Service.DataStore.LDAPServerConfig.Value.RemoteAuthMappings.Add(mapping.InternalMapping());
            }

            Service.DataStore.LDAPServerConfig.Set();
        }     
    }
}
