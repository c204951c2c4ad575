using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Control service settings kept on the directory's suffix entry: the password rule for new
    /// passwords and the audit server the service reports to.
    /// </summary>
    [DataContract]
    public class ControlServiceConfig : ICloneable<ControlServiceConfig>
    {
        [DataMember]
        public PasswordComplexityLevel PasswordRequiredComplexity { get; set; }

        [DataMember]
        public int PasswordRequiredLength { get; set; }

        [DataMember]
        public bool AuditClientEnabled { get; set; }

        [DataMember]
        public String AuditServerHost { get; set; }

        [DataMember]
        public int AuditServerPort { get; set; }

        #region ICloneable<ControlServiceConfig> Members

        public ControlServiceConfig Clone()
        {
            return (ControlServiceConfig)this.MemberwiseClone();
        }

        #endregion
    }
}
