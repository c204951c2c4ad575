namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartAddDeviceGroupAsync(CognexDeviceGroup, AddDeviceGroupDelegate)"/> call.
    /// </summary>
    /// <param name="deviceGroup">Device group that was asked to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device group could not be added.</param>
    public delegate void AddDeviceGroupDelegate(CognexDeviceGroup deviceGroup, string status);
}
