using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A product with its releases and the privileges it installs. Only a product whose
    /// SupportedFeatures holds "Permissions" can be the target of a permission.
    /// </summary>
    [DataContract]
    public class CognexProduct : IHasCognexUID
    {
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public byte[] ProductImage { get; set; }

        [DataMember]
        public List<String> SupportedFeatures { get; set; }

        [DataMember]
        public List<CognexPrivilege> Privileges { get; set; }

        [DataMember]
        public List<CognexProductRelease> Releases { get; set; }

        public CognexProduct()
            : base()
        {
            this.SupportedFeatures = new List<String>();
            this.Privileges = new List<CognexPrivilege>();
            this.Releases = new List<CognexProductRelease>();
        }
    }
}
