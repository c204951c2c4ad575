namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartSetCAAsync(string, SetCADelegate)"/> call.
    /// </summary>
    /// <param name="ca">Path to the location of the CA file.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the file could not be read. Never null.</param>
    public delegate void SetCADelegate(string ca, string status);
}
