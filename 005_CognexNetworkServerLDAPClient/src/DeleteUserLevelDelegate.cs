namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the DeleteUserLevel request.
    /// </summary>
    /// <param name="userLevel">User level to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user level could not be removed.</param>
    public delegate void DeleteUserLevelDelegate(UserLevel userLevel, string status);
}
