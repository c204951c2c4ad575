/*
 * Holds one device's directory attributes as a data contract. Every property is a plain string
 * marked as a data member, so all seven are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A device in the device directory; ParentCognexUID names its device group.
    /// </summary>
    [DataContract]
    public class CognexDevice : IHasCognexUID
    {
        /// <summary>
        /// Other records, such as a permission's EntityRef, refer to this device by this value. No
        /// setter checks or normalizes its input, null included.
        /// </summary>
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String ParentCognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String ProductType { get; set; }

        [DataMember]
        public String PhysicalAddress { get; set; }

        [DataMember]
        public String IpAddress { get; set; }

        [DataMember]
        public String CAThumbprint { get; set; }
    }
}
