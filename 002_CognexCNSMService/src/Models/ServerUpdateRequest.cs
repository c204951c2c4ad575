/*
 * Bundles directory settings, password policy and service configuration into one update payload.
 */
namespace Cognex.CNSM.Service.Models
{
    public class ServerUpdateRequest
    {
        public LdapConfig LdapConfig { get; set; }
        public PasswordPolicy Password { get; set; }
        public ServiceConfiguration Config { get; set; }
    }
}
