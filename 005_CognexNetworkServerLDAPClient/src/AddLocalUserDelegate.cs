namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal.Models;

    /// <summary>
    /// Delegate for returning success or failure of the AddLocalUser request.
    /// </summary>
    /// <param name="localUser">The local user that was attempted to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the local user could not be added.</param>
    public delegate void AddLocalUserDelegate(LocalUser localUser, string status);
}
