namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the AddPrivilege request.
    /// </summary>
    /// <param name="privilege">Privilege to be added.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the privilege could not be added.</param>
    public delegate void AddPrivilegeDelegate(CognexPrivilege privilege, string status);
}
