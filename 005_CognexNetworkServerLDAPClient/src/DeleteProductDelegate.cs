namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the <see cref="LDAPClient.StartDeleteProductAsync(CognexProduct, DeleteProductDelegate)"/> call.
    /// </summary>
    /// <param name="product">Product to be deleted.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the product could not be deleted.</param>
    public delegate void DeleteProductDelegate(CognexProduct product, string status);
}
