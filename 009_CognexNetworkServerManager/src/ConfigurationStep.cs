namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// The pages of the manager.
    /// </summary>
    public enum ConfigurationStep
    {
        Services
    }
}
