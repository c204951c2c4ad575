namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal.Models;

    /// <summary>
    /// Delegate for returning success or failure of the UpdateLocalUser request.
    /// </summary>
    /// <param name="oldLocalUser">The local user being modified.</param>
    /// <param name="newLocalUser">The modified local user.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the local user could not be updated.</param>
    public delegate void UpdateLocalUserDelegate(LocalUser oldLocalUser, LocalUser newLocalUser, string status);
}
