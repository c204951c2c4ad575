/*
 * Holds the host, port, credentials, domain, search base and filter for listing users from a
 * directory server, plus the attribute names read for login, given name and surname.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class AdUserListRequest
    {
        /// <summary>
        /// Defaults the three attribute names so a request only needs connection and search
        /// settings; callers may override any of them.
        /// </summary>
        public AdUserListRequest()
        {
            GivenNameAttribute = "givenName";
            LoginAttribute = "sAMAccountName";
            SurnameAttribute = "sn";
        }

        public string Domain { get; set; }
        public string Filter { get; set; }
        public string GivenNameAttribute { get; set; }
        public string Host { get; set; }
        public string LoginAttribute { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string SearchBase { get; set; }
        public string SurnameAttribute { get; set; }
        public string User { get; set; }
    }
}
