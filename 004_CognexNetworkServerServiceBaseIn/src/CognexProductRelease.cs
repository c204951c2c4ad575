using System;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A released version of a product; ProductDate is stored in UTC.
    /// </summary>
    [DataContract]
    public class CognexProductRelease : IHasCognexUID
    {
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String ProductVersion { get; set; }

        [DataMember]
        public DateTime ProductDate { get; set; }
    }
}
