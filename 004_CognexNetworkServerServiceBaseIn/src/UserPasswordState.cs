using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// The password policy state the directory keeps on a user; times are UTC, and a time the
    /// directory does not hold reads as 1900-01-01. FailureTime is null when no failure is stored.
    /// </summary>
    [DataContract]
    public class UserPasswordState
    {
        [DataMember]
        public DateTime ChangedTime { get; set; }

        [DataMember]
        public DateTime LockedTime { get; set; }

        [DataMember]
        public DateTime ExpirationWarnedTime { get; set; }

        [DataMember]
        public List<DateTime> FailureTime { get; set; }

        [DataMember]
        public DateTime GraceUseTime { get; set; }

        [DataMember]
        public bool Reset { get; set; }
    }
}
