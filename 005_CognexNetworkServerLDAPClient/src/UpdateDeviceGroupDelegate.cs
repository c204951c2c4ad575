namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartUpdateDeviceGroupAsync(CognexDeviceGroup, CognexDeviceGroup, UpdateDeviceGroupDelegate)"/> call.
    /// </summary>
    /// <param name="oldDeviceGroup">The old device group.</param>
    /// <param name="newDeviceGroup">The new device group.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device group could not be updated.</param>
    public delegate void UpdateDeviceGroupDelegate(CognexDeviceGroup oldDeviceGroup, CognexDeviceGroup newDeviceGroup, string status);
}
