namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the DeleteUser request.
    /// </summary>
    /// <param name="user">The user to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user could not be removed.</param>
    public delegate void DeleteUserDelegate(User user, string status);
}
