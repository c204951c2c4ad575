/*
 * Carries the password policy read from and written to the security route: age limits, minimum
 * length, history, failure counts, lockout switches and duration, grace logins, expiry warning and
 * password attribute names.
 */
namespace Cognex.CNSM.Service.Models
{
    public class PasswordPolicy
    {
        public int ExpireWarning { get; set; }
        public int FailureCountInterval { get; set; }
        public int GraceAuthNLimit { get; set; }
        public int InHistory { get; set; }
        public bool InternalLockout { get; set; }
        public int InternalMaxAge { get; set; }
        public string InternalPasswordAttribute { get; set; }
        public bool Lockout { get; set; }
        public int LockoutDuration { get; set; }
        public int MaxAge { get; set; }
        public int MaxFailure { get; set; }
        public int MinAge { get; set; }
        public int MinLength { get; set; }
        public string PasswordAttribute { get; set; }
        public bool SafeModify { get; set; }
    }
}
