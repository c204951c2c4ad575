namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the UpdatePrivilege request.
    /// </summary>
    /// <param name="oldPrivilege">The old privilege.</param>
    /// <param name="newPrivilege">The new privilege.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the privilege could not be updated.</param>
    public delegate void UpdatePrivilegeDelegate(CognexPrivilege oldPrivilege, CognexPrivilege newPrivilege, string status);
}
