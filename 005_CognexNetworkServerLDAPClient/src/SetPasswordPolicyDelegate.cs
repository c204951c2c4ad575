namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartSetPasswordPolicyAsync(CognexPasswordPolicy, SetPasswordPolicyDelegate)"/> call .
    /// </summary>
    /// <param name="passwordPolicy">The constructed password policy which was passed in.</param>
    /// <param name="status"><see cref="string.Empty"/> except for error cases when a better understood message is retuned instead.</param>
    public delegate void SetPasswordPolicyDelegate(CognexPasswordPolicy passwordPolicy, string status);
}
