using System;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A group in the device directory; ParentCognexUID names the enclosing group.
    /// </summary>
    [DataContract]
    public class CognexDeviceGroup : IHasCognexUID
    {
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String ParentCognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }
    }
}
