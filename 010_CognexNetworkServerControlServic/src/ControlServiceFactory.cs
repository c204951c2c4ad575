/*
 * Declares nine delegate signatures, a factory interface that hands out directory managers and
 * proxies over them, and the factory's implementation. The constructor takes the LDAP client's
 * managers and a configurator. It exposes some of them directly, wraps each in a proxy, and
 * subscribes the proxy's handlers to that manager's events. Every property is set in the
 * constructor and has a private setter, so a factory always reflects the client and configurator
 * it was built with.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Cognex.NetworkServer.ControlService.Application;
using Cognex.NetworkServer.ControlService.Application.Proxies;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    /// <summary>
    /// Each of the nine delegates here ends with a status string; the other parameters carry the
    /// data of the operation, such as configs, a data folder, a port or backup names.
    /// </summary>
    public delegate void ControlServiceConfigChangeDelegate(ControlServiceConfig oldConfig, ControlServiceConfig newConfig, string status);

    public delegate void SetLDAPConfigDelegate(LDAPConnectionConfig config, string status);

    public delegate void StartLDAPServerDelegate(string status);

    public delegate void StopLDAPServerDelegate(string status);

    public delegate void SetupLDAPDelegate(string dataFolder, bool useSSL, int port, string status);

    public delegate void ConfigureLDAPServiceDelegate(string dataFolder, LDAPConnectionConfig ldapConfig, string template, string status);

    public delegate void BackupDelegate(string status);

    public delegate void RestoreDelegate(string name, string status);

    public delegate void DeleteBackupsDelegate(List<string> names, string status);

    /// <summary>
    /// Exposes a factory for the "ControlService" service.
    /// </summary>
    public interface IControlServiceFactory
    {
        /// <summary>
        /// Configurator, Users, UserLevels and DirectoryRoot return the configurator and LDAP
        /// managers themselves. The members named with Proxy return wrappers, and some share the
        /// same interface types.
        /// </summary>
        IServiceConfigurator Configurator { get; }
        IUsers Users { get; }
        ILocalUsers LocalUsersProxy { get; }
        IUserLevels UserLevels { get; }
        IRoot DirectoryRoot { get; }

        /// <summary>
        /// Gets the collection of all users.
        /// </summary>
        IUsers UsersProxy { get; }

        /// <summary>
        /// Gets the collection of all privileges.
        /// </summary>
        IPrivileges PrivilegesProxy { get; }

        /// <summary>
        /// Gets the collection of all userLevels.
        /// </summary>
        IUserLevels UserLevelsProxy { get; }

        /// <summary>
        /// Gets the collection of all products.
        /// </summary>
        IProducts ProductsProxy { get; }

        /// <summary>
        /// Gets the collection of all deviceGroups.
        /// </summary>
        IDeviceGroups DeviceGroupsProxy { get; }

        /// <summary>
        /// Gets the collection of all devices.
        /// </summary>
        IDevicesSecure DevicesProxy { get; }

        /// <summary>
        /// Gets the collection of all devices.
        /// </summary>
        IDevices DeviceManagerProxy { get; }

        /// <summary>
        /// Gets proxy for the User Importer.
        /// </summary>
        IUserImporter UserImporterProxy { get; }

        /// <summary>
        /// Gets  proxy for the security methods.
        /// </summary>
        ISecurity SecurityProxy { get; }

        /// <summary>
        /// Wraps the same configurator object that Configurator returns.
        /// </summary>
        IServiceConfigurator ServiceConfiguratorProxy { get; }
    }

    /// <summary>
    /// Hands each service its proxy over the LDAP client's manager and routes the managers' and the
    /// configurator's change events to the proxies' audit hooks.
    /// </summary>
    public class ControlServiceFactory : IControlServiceFactory
    {
        /// <summary>
        /// Every manager on ldapClient and the configurator must be non-null, because each is
        /// dereferenced to subscribe. Each proxy is built over one manager and then added to that
        /// manager's events, so calls through the proxy and changes raised by the manager meet in
        /// one object. No handler is removed in this class, so a second factory over the same
        /// client adds a second set of handlers, and each change reaches both.
        /// </summary>
        public ControlServiceFactory(LDAPClient ldapClient, ControlServiceConfigurator configurator)
        {
            // Users and UserLevels expose the managers unwrapped; UsersProxy and UserLevelsProxy
            // below wrap these same instances.
            Configurator = configurator;
            Users = ldapClient.UserManager;
            UserLevels = ldapClient.UserLevelsManager;
            DirectoryRoot = ldapClient.RootManager;

            var users = new ControlServiceUsersProxy(ldapClient.UserManager);
            ldapClient.UserManager.UserCreate += users.OnUserCreate;
            ldapClient.UserManager.UserChange += users.OnUserChange;
            ldapClient.UserManager.UserRemove += users.OnUserRemove;
            ldapClient.UserManager.PasswordChange += users.OnPasswordChange;
            UsersProxy = users;

            // Unlike users, local users are exposed only through the proxy.
            var localUsers = new ControlServiceLocalUsersProxy(ldapClient.LocalUserManager);
            ldapClient.LocalUserManager.LocalUserCreate += localUsers.OnLocalUserCreate;
            ldapClient.LocalUserManager.LocalUserChange += localUsers.OnLocalUserChange;
            ldapClient.LocalUserManager.LocalUserRemove += localUsers.OnLocalUserRemove;
            ldapClient.LocalUserManager.LocalUserPasswordChange += localUsers.OnLocalUserPasswordChange;
            LocalUsersProxy = localUsers;

            var privileges = new ControlServicePrivilegesProxy(ldapClient.PrivilegeManager);
            ldapClient.PrivilegeManager.PrivilegeCreate += privileges.OnPrivilegeCreate;
            ldapClient.PrivilegeManager.PrivilegeChange += privileges.OnPrivilegeChange;
            ldapClient.PrivilegeManager.PrivilegeRemove += privileges.OnPrivilegeRemove;
            PrivilegesProxy = privileges;

            var userLevels = new ControlServiceUserLevelsProxy(ldapClient.UserLevelsManager);
            ldapClient.UserLevelsManager.UserLevelCreate += userLevels.OnUserLevelCreate;
            ldapClient.UserLevelsManager.UserLevelChange += userLevels.OnUserLevelChange;
            ldapClient.UserLevelsManager.UserLevelRemove += userLevels.OnUserLevelRemove;
            UserLevelsProxy = userLevels;

            var products = new ControlServiceProductsProxy(ldapClient.ProductManager);
            ldapClient.ProductManager.ProductCreate += products.OnProductCreate;
            ldapClient.ProductManager.ProductChange += products.OnProductChange;
            ldapClient.ProductManager.ProductRemove += products.OnProductRemove;
            ProductsProxy = products;

            var deviceGroups = new ControlServiceDeviceGroupsProxy(ldapClient.DeviceGroupManager);
            ldapClient.DeviceGroupManager.DeviceGroupCreate += deviceGroups.OnDeviceGroupCreate;
            ldapClient.DeviceGroupManager.DeviceGroupChange += deviceGroups.OnDeviceGroupChange;
            ldapClient.DeviceGroupManager.DeviceGroupRemove += deviceGroups.OnDeviceGroupRemove;
            DeviceGroupsProxy = deviceGroups;

            // One device manager serves both nodes, so its changes are audited once, here.
            var devices = new ControlServiceDevicesProxy(ldapClient.DeviceManager);
            ldapClient.DeviceManager.DeviceCreate += devices.OnDeviceCreate;
            ldapClient.DeviceManager.DeviceChange += devices.OnDeviceChange;
            ldapClient.DeviceManager.DeviceRemove += devices.OnDeviceRemove;
            DevicesProxy = devices;
            // Wraps the same DeviceManager as DevicesProxy but gets no event handlers, so device
            // events reach only DevicesProxy.
            DeviceManagerProxy = new ManageServiceDevicesProxy(ldapClient.DeviceManager);

            // No import manager events are subscribed, so this proxy only forwards calls.
            UserImporterProxy = new ControlServiceUserImporterProxy(ldapClient.UserImportManager);

            // Only CA and password-policy changes are routed from the security manager.
            var security = new ControlServiceSecurityProxy(ldapClient.SecurityManager);
            ldapClient.SecurityManager.CAChange += security.OnCAChange;
            ldapClient.SecurityManager.PasswordPolicyChange += security.OnPasswordPolicyChange;
            SecurityProxy = security;

            // The configurator is both exposed unwrapped as Configurator and wrapped here, and its
            // five events reach only this wrapper.
            var serviceConfigurator = new ControlServiceConfiguratorProxy(configurator);
            configurator.LDAPConfigChange += serviceConfigurator.OnLDAPConfigChange;
            configurator.BackupCalled += serviceConfigurator.OnBackupCalled;
            configurator.RestoreCalled += serviceConfigurator.OnRestoreCalled;
            configurator.DeleteBackupsCalled += serviceConfigurator.OnDeleteBackupsCalled;
            configurator.ControlServiceConfigChanged += serviceConfigurator.OnControlServiceConfigChange;
            ServiceConfiguratorProxy = serviceConfigurator;
        }

        /// <summary>
        /// Each property is assigned once in the constructor; the private setters keep it fixed
        /// afterwards.
        /// </summary>
        public IServiceConfigurator Configurator { get; private set; }
        public IUsers Users { get; private set; }
        public ILocalUsers LocalUsersProxy { get; private set; }
        public IUserLevels UserLevels { get; private set; }
        public IRoot DirectoryRoot { get; private set; }
        public IUsers UsersProxy { get; private set; }
        public IPrivileges PrivilegesProxy { get; private set; }
        public IUserLevels UserLevelsProxy { get; private set; }
        public IProducts ProductsProxy { get; private set; }
        public IDeviceGroups DeviceGroupsProxy { get; private set; }
        public IDevicesSecure DevicesProxy { get; private set; }
        public IDevices DeviceManagerProxy { get; private set; }
        public IUserImporter UserImporterProxy { get; private set; }
        public ISecurity SecurityProxy { get; private set; }
        public IServiceConfigurator ServiceConfiguratorProxy { get; private set; }
    }
}
