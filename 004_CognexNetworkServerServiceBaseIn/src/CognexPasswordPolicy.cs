/*
 * Holds the directory's password policy settings as a data contract, with every property marked
 * for serialization. Clone gives callers a copy they can edit without changing the original. Every
 * member is an int, a bool or a string, so the shallow copy from MemberwiseClone already separates
 * the copy from its source.
 */
using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// The directory's password policies: the default policy for users and, under the Internal
    /// prefix, the internal policy. Ages and durations are in seconds, as the directory keeps them.
    /// </summary>
    [DataContract]
    public class CognexPasswordPolicy : ICloneable<CognexPasswordPolicy>
    {
        [DataMember]
        public String PasswordAttribute { get; set; }

        /// <summary>
        /// No setter checks ranges, so zero or negative ages and counts are stored exactly as
        /// given.
        /// </summary>
        [DataMember]
        public int MaxAge { get; set; }

        [DataMember]
        public int MinAge { get; set; }

        [DataMember]
        public int MinLength { get; set; }

        [DataMember]
        public int ExpireWarning { get; set; }

        [DataMember]
        public int LockoutDuration { get; set; }

        [DataMember]
        public int InHistory { get; set; }

        [DataMember]
        public int MaxFailure { get; set; }

        [DataMember]
        public bool Lockout { get; set; }

        [DataMember]
        public int GraceAuthNLimit { get; set; }

        [DataMember]
        public int FailureCountInterval { get; set; }

        [DataMember]
        public bool SafeModify { get; set; }

        /// <summary>
        /// The Internal members mirror only four of the default policy's settings: the attribute,
        /// maximum age, minimum length and lockout.
        /// </summary>
        [DataMember]
        public String InternalPasswordAttribute { get; set; }

        [DataMember]
        public int InternalMaxAge { get; set; }

        [DataMember]
        public int InternalMinLength { get; set; }

        [DataMember]
        public bool InternalLockout { get; set; }

        #region ICloneable<CognexPasswordPolicy> Members

        public CognexPasswordPolicy Clone()
        {
            // Strings are immutable, so a shared string reference cannot change under either
            // object.
            return (CognexPasswordPolicy)this.MemberwiseClone();
        }

        #endregion
    }
}
