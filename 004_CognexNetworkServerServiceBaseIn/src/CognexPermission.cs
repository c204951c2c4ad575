using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Grants the user level named by UserLevelRef on the device or product named by EntityRef;
    /// both refs are CognexUIDs.
    /// </summary>
    [DataContract]
    public class CognexPermission : IHasCognexUID, ICloneable<CognexPermission>
    {
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String EntityRef { get; set; }

        [DataMember]
        public String UserLevelRef { get; set; }

        #region ICloneable<CognexPermission> Members

        public CognexPermission Clone()
        {
            return (CognexPermission)this.MemberwiseClone();
        }

        #endregion
    }
}
