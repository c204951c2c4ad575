namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Server-wide settings kept on the directory's root entry.
    /// </summary>
    public interface IRoot
    {
        ControlServiceConfig GetServiceConfig();
        void SetServiceConfig(ControlServiceConfig serviceConfig);
    }
}
