using System;
using System.Runtime.Serialization;

namespace Cognex.CogNode.Data
{
    /// <summary>
    /// Describes a node: the info service returns it and the advertiser registers it.
    /// </summary>
    [DataContract]
    public class CogNodeInfo
    {
        public CogNodeInfo(string name, Version version, string description, string ipAddress, ushort port, bool ssl)
        {
            Name = name;
            Version = version != null ? version.ToString() : null;
            Description = description;
            IPAddress = ipAddress;
            Port = port;
            Ssl = ssl;
            // Services add "/" + their name to this, e.g. http://10.0.0.5:52444/Admin/Devices.
            Uri = (ssl ? "https" : "http") + "://" + ipAddress + ":" + port + "/" + name;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Version { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public string IPAddress { get; private set; }

        [DataMember]
        public int Port { get; private set; }

        /// <summary>
        /// With ssl the node's own web bindings use Transport security and Uri starts with https.
        /// </summary>
        [DataMember]
        public bool Ssl { get; private set; }

        [DataMember]
        public string Uri { get; private set; }
    }
}
