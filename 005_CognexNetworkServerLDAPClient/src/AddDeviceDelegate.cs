namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the AddDevice request.
    /// </summary>
    /// <param name="device">Device to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device could not be added.</param>
    public delegate void AddDeviceDelegate(CognexDevice device, string status);
}
