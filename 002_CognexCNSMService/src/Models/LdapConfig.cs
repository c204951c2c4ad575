/*
 * Holds the directory server settings: host, port, SSL, root DN and suffix, master and slave roles
 * and addresses, feature switches, and remote-auth mappings with retries and certificate checks.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class LdapConfig
    {
        public string AltNames { get; set; }
        public string DataFolderDir { get; set; }
        public bool EnableCustomUserLevels { get; set; }
        public bool EnableDeviceGroups { get; set; }
        public bool EnableDirectoryServices { get; set; }
        public bool EnableReplication { get; set; }
        public string Host { get; set; }
        public bool IsMasterServer { get; set; }
        public bool IsSlaveServer { get; set; }
        public string MasterServerAddress { get; set; }
        public int Port { get; set; }
        public List<RemoteAuthMap> RemoteAuthMappings { get; set; }
        public int RemoteAuthRetries { get; set; }
        public bool RemoteAuthValidateCerts { get; set; }
        public string RootDN { get; set; }
        public string SlaveServerAddress { get; set; }
        public string Suffix { get; set; }
        public bool UseSSL { get; set; }
        public string version { get; set; }

        /// <summary>
        /// Starts RemoteAuthMappings as an empty list so the mapping add and remove code can change
        /// it without a null check; a payload may still replace it.
        /// </summary>
        public LdapConfig()
        {
            RemoteAuthMappings = new List<RemoteAuthMap>();
        }
    }
}
