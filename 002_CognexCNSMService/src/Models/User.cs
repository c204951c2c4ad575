/*
 * Carries one user account: identity, names, login and password, lock and reset state, remote-auth
 * identity and a list of Permission entries.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class User
    {
        public bool AccountLocked { get; set; }
        public string AccountLockedTime { get; set; }
        public string CognexUID { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// CnsUserRepo routes writes by this flag, and the emergency repo sets it on every user it
        /// reads.
        /// </summary>
        public bool IsEmergency { get; set; }
        public string RemoteAuthDomain { get; set; }
        public string RemoteAuthUser { get; set; }
        public bool RequirePasswordReset { get; set; }
        public List<Permission> Permissions { get; set; }
    }
}
