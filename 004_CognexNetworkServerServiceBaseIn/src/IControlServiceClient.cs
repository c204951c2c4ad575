/*
 * Groups one client accessor for each service area, such as users, devices, security and
 * licensing, so callers reach them all through a single object.
 */
using System.ServiceModel;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    public interface IControlServiceClient
    {
        ISession Session { get; }
        IServiceConfigurator ServiceConfigurator { get; }
        IUsers Users { get; }
        ILocalUsers LocalUsers { get; }
        IPrivileges Privileges { get; }
        IUserLevels UserLevels { get; }
        IProducts Products { get; }
        IDeviceGroups DeviceGroups { get; }
        IDevices Devices { get; }
        IUserImporter UserImporter { get; }
        ISecurity Security { get; }
        ILicensed Licensed { get; }

    }
}
