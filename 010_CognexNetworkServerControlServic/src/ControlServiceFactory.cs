using System.Collections.Generic;
using System.ServiceModel;
using Cognex.NetworkServer.ControlService.Application;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    /// <summary>
    /// Callbacks in this file pass a status string along with the operation's data.
    /// </summary>
    public delegate void ControlServiceConfigChangeDelegate(ControlServiceConfig oldConfig, ControlServiceConfig newConfig, string status);

    public delegate void SetLDAPConfigDelegate(LDAPConnectionConfig config, string status);

    public delegate void StartLDAPServerDelegate(string status);

    public delegate void StopLDAPServerDelegate(string status);

    public delegate void SetupLDAPDelegate(string dataFolder, bool useSSL, int port, string status);

    public delegate void ConfigureLDAPServiceDelegate(string dataFolder, LDAPConnectionConfig ldapConfig, string template, string status);

    public delegate void BackupDelegate(string status);

    public delegate void RestoreDelegate(string name, string status);

    /// <summary>
    /// Receives the names of the backups to delete and a status string.
    /// </summary>
    public delegate void DeleteBackupsDelegate(List<string> names, string status);

    /// <summary>
    /// Exposes a factory for the "ControlService" service.
    /// </summary>
    public interface IControlServiceFactory
    {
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

        IServiceConfigurator ServiceConfiguratorProxy { get; }
    }
}
