namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartSetPasswordAsync(string, string, string, SetPasswordDelegate)"/> request.
    /// </summary>
    /// <param name="userName">The user name for which the password was changed.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the password could not be set.</param>
    public delegate void SetPasswordDelegate(string userName, string status);
}
