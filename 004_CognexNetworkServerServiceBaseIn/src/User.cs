using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// A directory user; sorts by surname, then given name, then login. RemoteAuthUser is set for
    /// users that authenticate against another directory.
    /// </summary>
    [DataContract]
    public class User : IHasCognexUID, IComparable, ICloneable<User>
    {
        /// <summary>
        /// Format of AccountLockedTime (the directory's pwdAccountLockedTime).
        /// </summary>
        private const string GeneralizedTimeFormat = "yyyyMMddHHmmss'Z'";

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
        public bool RequirePasswordReset { get; set; }

        [DataMember]
        public bool AccountLocked { get; set; }

        [DataMember]
        public String AccountLockedTime { get; set; }

        [DataMember]
        public String RemoteAuthUser { get; set; }

        [DataMember]
        public String RemoteAuthDomain { get; set; }

        [DataMember]
        public List<CognexPermission> Permissions { get; set; }

        #endregion

        #region Constructor

        public User()
            : base()
        {
            this.Permissions = new List<CognexPermission>();
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", this.Surname, this.GivenName, this.Login);
        }

        /// <summary>
        /// A locked account stays disabled until unlocked when lockoutDuration (seconds) is 0 or the
        /// lock time is not a time (an administrator lock); otherwise until the duration has passed.
        /// </summary>
        public bool IsDisabled(int lockoutDuration)
        {
            if (!this.AccountLocked)
            {
                return false;
            }

            DateTime lockedTime;
            if (lockoutDuration == 0 ||
                !DateTime.TryParseExact(this.AccountLockedTime, GeneralizedTimeFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out lockedTime))
            {
                return true;
            }

            return lockedTime.AddSeconds(lockoutDuration) > DateTime.UtcNow;
        }

        /// <summary>
        /// Null sorts before any user. Any object that is not a User throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            User other = (User)obj;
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

        #region ICloneable<User> Members

        public bool IsDirty { get; set; }

        /// <summary>
        /// Deep copy: each permission is cloned into a new list.
        /// </summary>
        public User Clone()
        {
            User returnVal = (User)this.MemberwiseClone();
            returnVal.Permissions = new List<CognexPermission>();
            if (this.Permissions != null)
            {
                foreach (CognexPermission p in this.Permissions)
                {
                    returnVal.Permissions.Add(p.Clone());
                }
            }
            return returnVal;
        }

        #endregion
    }
}
