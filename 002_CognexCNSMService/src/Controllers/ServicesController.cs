/*
 * Exposes the service's settings over authorized HTTP endpoints under api/Services, passing each
 * request to the injected IServiceConfigurationRepo and returning what it returns. The combined
 * POST applies up to three updates in a fixed order: service configuration, then LDAP, then
 * password policy. Any part left null is skipped. The remote auth mapping endpoints read or change
 * the mapping list held inside the LDAP configuration and return only that list.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize]
    public class ServicesController : ControllerBase
    {
        readonly IServiceConfigurationRepo mServiceRepo;

        public ServicesController(IServiceConfigurationRepo serviceConfigurationRepo)
        {
            mServiceRepo = serviceConfigurationRepo;
        }

        [HttpPost()]
        public async Task UpdateService([FromBody] ServerUpdateRequest request)
        {
            // The updates are awaited one after another, so if a later one throws, the earlier
            // ones have already been sent to the repository. On success the action has no return
            // value, so the client gets no body.
            if (request.Config != null) 
            {
                // Calls the sibling action methods directly and discards the updated values they
                // return.
                await UpdateServiceConfiguration(request.Config);
            }

            if (request.LdapConfig != null)
            {
                await UpdateLdapConfig(request.LdapConfig);
            }

            if (request.Password != null)
            {
                await UpdatePasswordPolicy(request.Password);
            }
        }

        [HttpGet("status")]
        public async Task<ServiceStatus> GetServiceStatus()
        {
            var status = await mServiceRepo.GetServiceStatus();

            return status; 
        }

        [HttpGet("ldapConfig")]
        public async Task<LdapConfig> GetLdapConfig()
        {
            var config = await mServiceRepo.GetLdapConfig();

            return config; 
        }

        [HttpPost("ldapConfig")]
        public async Task<LdapConfig> UpdateLdapConfig([FromBody] LdapConfig ldapConfig)
        {
            var config = await mServiceRepo.UpdateLdapConfig(ldapConfig);

            return config; 
        }

        [HttpGet("passwordPolicy")]
        public async Task<PasswordPolicy> GetPasswordPolicy()
        {
            var policy = await mServiceRepo.GetPasswordPolicy(); 

            return policy; 
        }

        [HttpPost("passwordPolicy")]
        public async Task<PasswordPolicy> UpdatePasswordPolicy([FromBody] PasswordPolicy passwordPolicy)
        {
            var policy = await mServiceRepo.UpdatePasswordPolicy(passwordPolicy); 

            return policy; 
        }

        [HttpGet("config")]
        public async Task<ServiceConfiguration> GetServiceConfiguration()
        {
            var config = await mServiceRepo.GetServiceConfiguration();

            return config;
        }

        [HttpPost("config")]
        public async Task<ServiceConfiguration> UpdateServiceConfiguration([FromBody] ServiceConfiguration serviceConfiguration)
        {
            var config = await mServiceRepo.UpdateServiceConfiguration(serviceConfiguration);

            return config;
        }

        [HttpGet("ldapConfig/remoteAuthMapping")]
        public async Task<System.Collections.Generic.List<RemoteAuthMap>> GetRemoteAuthMapping()
        {
            // Goes through GetLdapConfig, so it uses the same repository read, and hands back only
            // the mapping list from that config.
            var ldapConfig = await GetLdapConfig(); 

            return ldapConfig.RemoteAuthMappings; 
        }

        [HttpPost("ldapConfig/remoteAuthMapping")]
        public async Task<System.Collections.Generic.List<RemoteAuthMap>> AddRemoteAuthMapping([FromBody] RemoteAuthMap remoteAuthMap)
        {
            // The repository returns the whole LDAP config after the add, so the reply is the
            // mapping list as stored rather than the caller's single entry.
            var ldapConfig = await mServiceRepo.AddRemoteAuthMapping(remoteAuthMap);

            return ldapConfig.RemoteAuthMappings;
        }

        /// <summary>
        /// Deletion is a POST to a /delete path with the map in the body, not an HTTP DELETE.
        /// </summary>
        [HttpPost("ldapConfig/remoteAuthMapping/delete")]
        public async Task<System.Collections.Generic.List<RemoteAuthMap>> DeleteRemoteAuthMapping([FromBody] RemoteAuthMap remoteAuthMap)
        {
            var ldapConfig = await mServiceRepo.RemoveRemoteAuthMapping(remoteAuthMap);

            return ldapConfig.RemoteAuthMappings;
        }
    }
}
