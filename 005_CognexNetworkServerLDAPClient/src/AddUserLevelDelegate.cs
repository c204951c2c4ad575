namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the AddUserLevel request.
    /// </summary>
    /// <param name="userLevel">User level to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user level could not be added.</param>
    public delegate void AddUserLevelDelegate(UserLevel userLevel, string status);
}
