namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartUpdateDeviceAsync(CognexDevice, CognexDevice, UpdateDeviceDelegate)"/> call.
    /// </summary>
    /// <param name="oldDevice">The old device information.</param>
    /// <param name="newDevice">The new device inofmration to be updated.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device could not be updated.</param>
    public delegate void UpdateDeviceDelegate(CognexDevice oldDevice, CognexDevice newDevice, string status);
}
