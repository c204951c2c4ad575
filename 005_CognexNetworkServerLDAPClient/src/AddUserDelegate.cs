namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the AddUser request.
    /// </summary>
    /// <param name="user">The user to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user could not be added.</param>
    public delegate void AddUserDelegate(User user, string status);
}
