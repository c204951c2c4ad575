using System;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Read-only status of the server: host, role, the directory server's status and the control
    /// service's version and start time.
    /// </summary>
    [DataContract]
    public class ServerInformation
    {
        [DataMember]
        public String HostName { get; set; }

        [DataMember]
        public DateTime RunningSince { get; set; }

        [DataMember]
        public String ServerRole { get; set; }

        [DataMember]
        public String ServerStatus { get; set; }

        [DataMember]
        public String ServerVersion { get; set; }
    }
}
