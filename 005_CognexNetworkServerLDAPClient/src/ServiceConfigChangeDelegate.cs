namespace Cognex.NetworkServer.LDAP.Client
{
    using Cognex.NetworkServer.ServiceBase.Internal;

    /// <summary>
    /// Invoked when a change to the LDAP server configuration is made.
    /// </summary>
    /// <remarks>
    /// Either interactively or programmatically.
    /// </remarks>
    /// <param name="config">Control service config information.</param>
    public delegate void ServiceConfigChangeDelegate(ControlServiceConfig config);
}
