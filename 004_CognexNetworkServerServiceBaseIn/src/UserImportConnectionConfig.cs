using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Where and how to read users from another directory (for example Active Directory) for an
    /// import. The attribute names say which entry attributes hold login, surname and given name.
    /// </summary>
    [DataContract]
    public class UserImportConnectionConfig : ICloneable<UserImportConnectionConfig>
    {
        public UserImportConnectionConfig()
            : base()
        {
            // Active Directory's attribute names.
            this.GivenNameAttribute = "givenName";
            this.LoginAttribute = "sAMAccountName";
            this.SurnameAttribute = "sn";
        }

        [DataMember]
        public String Domain { get; set; }

        [DataMember]
        public String Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public String User { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String SearchBase { get; set; }

        [DataMember]
        public String Filter { get; set; }

        [DataMember]
        public String LoginAttribute { get; set; }

        [DataMember]
        public String SurnameAttribute { get; set; }

        [DataMember]
        public String GivenNameAttribute { get; set; }

        #region ICloneable<UserImportConnectionConfig> Members

        public UserImportConnectionConfig Clone()
        {
            return (UserImportConnectionConfig)this.MemberwiseClone();
        }

        #endregion
    }
}
