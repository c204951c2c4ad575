namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartDeleteDeviceGroupAsync(CognexDeviceGroup, DeleteDeviceGroupDelegate)"/> call.
    /// </summary>
    /// <param name="deviceGroup">Device group to be removed.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device group could not be removed.</param>
    public delegate void DeleteDeviceGroupDelegate(CognexDeviceGroup deviceGroup, string status);
}
