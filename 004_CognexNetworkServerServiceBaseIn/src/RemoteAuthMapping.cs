using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Sends users of Domain to the directory at Host:Port for remote authentication.
    /// </summary>
    [DataContract]
    public class RemoteAuthMapping : ICloneable<RemoteAuthMapping>
    {
        [DataMember]
        public String Domain { get; set; }

        [DataMember]
        public String Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        #region ICloneable<RemoteAuthMapping> Members

        public RemoteAuthMapping Clone()
        {
            return (RemoteAuthMapping)this.MemberwiseClone();
        }

        #endregion
    }
}
