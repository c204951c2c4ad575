namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the UpdateUserLevel request.
    /// </summary>
    /// <param name="oldUserLevel">The old user level being replaced.</param>
    /// <param name="newUserLevel">The new user level.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the user level could not be updated.</param>
    public delegate void UpdateUserLevelDelegate(UserLevel oldUserLevel, UserLevel newUserLevel, string status);
}
