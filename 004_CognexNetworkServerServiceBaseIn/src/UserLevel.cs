using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A named set of privileges. The privilege lists hold privilege DNs, for example
    /// "cn=ALL,ou=PrivilegeDirectory,o=cognexRoot"; LoginTimeout is in minutes.
    /// </summary>
    [DataContract]
    public class UserLevel : IHasCognexUID, ICloneable<UserLevel>
    {
        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int LoginTimeout { get; set; }

        [DataMember]
        public List<String> PrivilegesVisible { get; set; }

        [DataMember]
        public List<String> PrivilegesModify { get; set; }

        public UserLevel()
            : base()
        {
            this.PrivilegesVisible = new List<String>();
            this.PrivilegesModify = new List<String>();
        }

        public UserLevel DeepCopy()
        {
            return Clone();
        }

        #region ICloneable<UserLevel> Members

        public bool IsDirty { get; set; }

        /// <summary>
        /// Deep copy: the privilege lists are copied, so editing the copy never touches the original.
        /// </summary>
        public UserLevel Clone()
        {
            UserLevel returnVal = (UserLevel)this.MemberwiseClone();
            returnVal.PrivilegesVisible = this.PrivilegesVisible == null ? null : new List<String>(this.PrivilegesVisible);
            returnVal.PrivilegesModify = this.PrivilegesModify == null ? null : new List<String>(this.PrivilegesModify);
            return returnVal;
        }

        #endregion
    }
}
