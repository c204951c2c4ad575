namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Delegate for returning success or failure of the UpdateProduct request.
    /// </summary>
    /// <param name="oldProduct">The old product.</param>
    /// <param name="newProduct">The new product.</param>
    /// <param name="status">Empty string or if there's an error a better understood message why the product could not be updated.</param>
    public delegate void UpdateProductDelegate(CognexProduct oldProduct, CognexProduct newProduct, string status);
}
