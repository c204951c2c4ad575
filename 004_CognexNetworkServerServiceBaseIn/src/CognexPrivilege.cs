using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A node of the privilege tree under cn=ALL. The root has an empty ParentCognexUID; FullName is
    /// the entry's DN. PrivilegeNames and PrivilegeDescriptions hold the display texts.
    /// </summary>
    [DataContract]
    public class CognexPrivilege : IHasCognexUID
    {
        /// <summary>
        /// Flags value of a privilege added by a user rather than installed with a product.
        /// </summary>
        public const int CustomFlag = 1;

        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String ParentCognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String FullName { get; set; }

        [DataMember]
        public int Flags { get; set; }

        [DataMember]
        public List<String> PrivilegeNames { get; set; }

        [DataMember]
        public List<String> PrivilegeDescriptions { get; set; }

        public CognexPrivilege()
            : base()
        {
            this.PrivilegeNames = new List<String>();
            this.PrivilegeDescriptions = new List<String>();
        }
    }
}
