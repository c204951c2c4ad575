using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// The signed-in user as the session service returns it. Privileges holds the names (cn
    /// values) of the privileges the user may modify, for example PrivilegeTree.CDSMANAGE.
    /// </summary>
    [DataContract]
    public class AuthorizedUser
    {
        [DataMember]
        public String UserName { get; set; }

        [DataMember]
        public bool ChangePasswordOnNextLogon { get; set; }

        /// <summary>
        /// Minutes of inactivity before the client signs out; 0 or less means never.
        /// </summary>
        [DataMember]
        public int LoginTimeout { get; set; }

        [DataMember]
        public List<String> Privileges { get; set; }

        public AuthorizedUser()
            : base()
        {
            this.Privileges = new List<String>();
        }

        public bool HasPrivilege(String privilege)
        {
            return this.Privileges != null && this.Privileges.Contains(privilege);
        }
    }
}
