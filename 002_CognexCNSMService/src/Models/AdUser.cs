/*
 * Carries one directory user account: lock state and time, UID, names, login, password,
 * remote-auth identity and reset flag. Unlike User, it keeps permissions as plain strings and has
 * no emergency flag.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class AdUser
    {
        public bool AccountLocked { get; set; }
        public string AccountLockedTime { get; set; }
        public string CognexUID { get; set; }
        public string GivenName { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string[] Permissions { get; set; }
        public string RemoteAuthDomain { get; set; }
        public string RemoteAuthUser { get; set; }
        public bool RequirePasswordReset { get; set; }
        public string Surname { get; set; }
    }
}
