namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartAddProductAsync(CognexProduct, AddProductDelegate)"/> call.
    /// </summary>
    /// <param name="product">The product be added to LDAP.</param>
    /// <param name="status">Empty string except for error cases when a better understood message is returned instead.</param>
    public delegate void AddProductDelegate(CognexProduct product, string status);
}
