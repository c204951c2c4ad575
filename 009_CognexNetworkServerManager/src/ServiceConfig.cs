namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// The services settings the manager saves (XmlSerializer, ServicesDataCtrl.ConfigFilePath).
    /// </summary>
    public class ServiceConfig
    {
        public bool AutoStart { get; set; }

        public bool AutoRestartOnFailure { get; set; }
    }
}
