namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Delegate for returning success or failure of the SetLocalUserPassword request.
    /// </summary>
    /// <param name="localUserName">The local user name sent in the original request.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the password could not be set.</param>
    public delegate void SetLocalUserPasswordDelegate(string localUserName, string status);
}
