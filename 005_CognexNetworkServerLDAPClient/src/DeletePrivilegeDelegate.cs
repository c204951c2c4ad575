namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the DeletePrivilege request.
    /// </summary>
    /// <param name="privilege">Privilege to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the privilege could not be removed.</param>
    public delegate void DeletePrivilegeDelegate(CognexPrivilege privilege, string status);
}
