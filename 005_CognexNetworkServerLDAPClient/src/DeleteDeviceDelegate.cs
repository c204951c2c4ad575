namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the DeleteDevice request.
    /// </summary>
    /// <param name="device">The device to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the device could not be removed.</param>
    public delegate void DeleteDeviceDelegate(CognexDevice device, string status);
}
