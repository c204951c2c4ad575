/*
 * Local account record exchanged through its DataMember properties, with a user level derived from
 * its permissions. Sorting orders by surname, then given name, then login; Clone builds an
 * independent copy with new permission objects, while ShallowCopy shares the Permissions list with
 * the original.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal.Models
{
    [DataContract]
    public class LocalUser : IHasCognexUID, IComparable, ICloneable<LocalUser>
    {

        #region Instance Properties

        [DataMember]
        public String Surname { get; set; }

        [DataMember]
        public String GivenName { get; set; }

        [DataMember]
        public String Login { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String CognexUID { get; set; }

        [DataMember]
        public List<CognexPermission> Permissions { get; set; }

        /// <summary>
        /// Gives a level only when exactly one permission exists; zero or several permissions give
        /// an empty string.
        /// </summary>
        public String UserLevelRef
        {
            get
            {
                if (Permissions.Count != 1)
                {
                    return string.Empty;
                }
                return Permissions[0].UserLevelRef;
            }
        }


        #endregion

        #region Constructor

        public LocalUser()
            : base()
        {
            // Starts non-null so UserLevelRef and Clone can read Count and iterate on a newly
            // built object.
            this.Permissions = new List<CognexPermission>();
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", this.Surname, this.GivenName, this.Login);
        }

        /// <summary>
        /// MemberwiseClone copies references, so both objects hold the same Permissions list and
        /// edits to it show in each.
        /// </summary>
        public LocalUser ShallowCopy()
        {

            return (LocalUser)this.MemberwiseClone();
        }

        /// <summary>
        /// A null argument sorts this object after it, and any object that is not a LocalUser
        /// throws InvalidCastException; String.Compare ranks a null name below any non-null text.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            LocalUser other = (LocalUser)obj;
            int compareResult = String.Compare(this.Surname, other.Surname);
            if (compareResult == 0)
            {
                compareResult = String.Compare(this.GivenName, other.GivenName);
            }
            if (compareResult == 0)
            {
                compareResult = String.Compare(this.Login, other.Login);
            }

            return compareResult;
        }

        #endregion

        #region ICloneable<LocalUser> Members


        /// <summary>
        /// Not a DataMember, so serialization skips it; Clone still carries it over.
        /// </summary>
        public bool IsDirty { get; set; }

        public LocalUser Clone()
        {
            LocalUser returnVal = new LocalUser();
            returnVal.CognexUID = this.CognexUID;
            returnVal.GivenName = this.GivenName;
            returnVal.IsDirty = this.IsDirty;
            returnVal.Login = this.Login;
            returnVal.Password = this.Password;
            returnVal.Permissions = new List<CognexPermission>();
            foreach (CognexPermission p in this.Permissions)
            {
                returnVal.Permissions.Add(p.Clone());
            }
            returnVal.Surname = this.Surname;
            return returnVal;
        }

        #endregion

    }

}
