namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal.Models;

    /// <summary>
    /// Delegate for returning success or failure of the DeleteLocalUser request.
    /// </summary>
    /// <param name="localUser">The local user to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the local user could not be removed.</param>
    public delegate void DeleteLocalUserDelegate(LocalUser localUser, string status);
}
