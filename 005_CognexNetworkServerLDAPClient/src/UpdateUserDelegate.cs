namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the UpdateUser request.
    /// </summary>
    /// <param name="oldUser">The old user.</param>
    /// <param name="newUser">The new user.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user could not be updated.</param>
    public delegate void UpdateUserDelegate(User oldUser, User newUser, string status);
}
