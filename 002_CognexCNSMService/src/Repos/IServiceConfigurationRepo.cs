/*
 * Declares the storage behind the service settings: status, LDAP settings, password policy and
 * service configuration. Each has a getter, and all except status have an update that returns the
 * resulting value. Adding or removing a remote auth map returns the whole LDAP config.
 */
using Cognex.CNSM.Service.Models;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IServiceConfigurationRepo
    {
        Task<ServiceStatus> GetServiceStatus();
        Task<LdapConfig> GetLdapConfig();
        Task<LdapConfig> UpdateLdapConfig(LdapConfig ldapConfig);
        Task<LdapConfig> AddRemoteAuthMapping(RemoteAuthMap authMap); 
        Task<LdapConfig> RemoveRemoteAuthMapping(RemoteAuthMap authMap);
        Task<PasswordPolicy> GetPasswordPolicy();
        Task<PasswordPolicy> UpdatePasswordPolicy(PasswordPolicy passwordPolicy);
        Task<ServiceConfiguration> GetServiceConfiguration();
        Task<ServiceConfiguration> UpdateServiceConfiguration(ServiceConfiguration serviceConfiguration);
    }
}
