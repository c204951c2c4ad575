using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Settings of the directory server and of the connection to it; the control service keeps
    /// them in ControlService.LDAP.config.xml (XmlSerializer) and writes slapd.conf from them.
    /// </summary>
    [DataContract]
    public class LDAPConnectionConfig
    {
        public LDAPConnectionConfig()
            : base()
        {
            // The directory server listens on loopback port 52442 (ldaps on 52441) unless configured otherwise.
            this.Host = "localhost";
            this.Port = 52442;
            this.RemoteAuthMappings = new List<RemoteAuthMapping>();
        }

        [DataMember]
        public String Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool UseSSL { get; set; }

        [DataMember]
        public String Suffix { get; set; }

        [DataMember]
        public String RootDN { get; set; }

        [DataMember]
        public String DataFolderDir { get; set; }

        /// <summary>
        /// Further names of the server, one a line (CRLF), for its certificate.
        /// </summary>
        [DataMember]
        public String AltNames { get; set; }

        [DataMember(Name = "version")]
        public String Version { get; set; }

        [DataMember]
        public bool EnableDirectoryServices { get; set; }

        [DataMember]
        public bool EnableCustomUserLevels { get; set; }

        [DataMember]
        public bool EnableDeviceGroups { get; set; }

        [DataMember]
        public bool EnableWindowEventLog { get; set; }

        [DataMember]
        public bool EnableReplication { get; set; }

        [DataMember]
        public bool IsMasterServer { get; set; }

        [DataMember]
        public bool IsSlaveServer { get; set; }

        [DataMember]
        public String MasterServerAddress { get; set; }

        [DataMember]
        public String SlaveServerAddress { get; set; }

        [DataMember]
        public List<RemoteAuthMapping> RemoteAuthMappings { get; set; }

        [DataMember]
        public int RemoteAuthRetries { get; set; }

        [DataMember]
        public bool RemoteAuthValidateCerts { get; set; }
    }
}
