/*
 * Reads and writes the directory settings, password policy, service configuration and status
 * through the CNS HTTP service. Every update posts the object and then reads it back, so callers
 * get what the server stored rather than what they sent. The remote-auth mapping methods fetch the
 * whole directory config, change its list locally and post it all back through UpdateLdapConfig.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsServiceConfigurationRepo : IServiceConfigurationRepo
    {
        private readonly CnsHttpService mCnsService;
        public CnsServiceConfigurationRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        public async Task<LdapConfig> AddRemoteAuthMapping(RemoteAuthMap authMap)
        {
            // Appends without looking for an equal mapping, so a repeated call adds a second copy.
            var config = await GetLdapConfig();
            config.RemoteAuthMappings.Add(authMap);
            var updatedConfig = await UpdateLdapConfig(config);
            return updatedConfig;
        }

        public async Task<LdapConfig> GetLdapConfig()
        {
            var config = await mCnsService.GetAsync<LdapConfig>($"ControlService/ServiceConfigurator/ldapconfig");
            return config;
        }

        public async Task<PasswordPolicy> GetPasswordPolicy()
        {
            var config = await mCnsService.GetAsync<PasswordPolicy>($"ControlService/Security/passwordPolicy");
            return config;
        }

        public async Task<ServiceConfiguration> GetServiceConfiguration()
        {
            // The contract's template is "/serviceconfig"; Mono matches templates case-sensitively.
            var config = await mCnsService.GetAsync<ServiceConfiguration>($"ControlService/ServiceConfigurator/serviceconfig");
            return config;
        }

        public async Task<ServiceStatus> GetServiceStatus()
        {
            var status = await mCnsService.GetAsync<ServiceStatus>($"ControlService/ServiceConfigurator/");
            // Strips the /Date( and )/ wrapper, leaving milliseconds and a signed offset such as
            // 1600000000000+0200.
            string timestamp = status.RunningSince.Replace("/Date(","").Replace(")/","");
            // Replaces the raw value with the full date and long time pattern of the current
            // culture.
            status.RunningSince = FormatUnixTimeStamp(timestamp).ToString("F");
            return status;
        }

        private DateTime FormatUnixTimeStamp(string timestamp)
        {
            // Expects milliseconds followed by a sign and a four-digit hhmm offset. The offset is
            // added to the UTC instant for '+' and subtracted for '-', giving wall-clock time at
            // that offset: 1600000000000+0230 becomes that instant plus 2 hours 30 minutes.
            DateTime dateTime = default(DateTime);
            if(timestamp.Contains("-"))
            {
                string[] arr = timestamp.Split("-");
                string hours = arr[1].Substring(0, 2);
                string mins = arr[1].Substring(2, 2);
                dateTime = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(arr[0])).AddHours(int.Parse(hours) * -1).AddMinutes((int.Parse(mins) * -1)).DateTime;
            }
            else
            {
                string[] arr = timestamp.Split("+");
                string hours = arr[1].Substring(0, 2);
                string mins = arr[1].Substring(2, 2);
                dateTime = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(arr[0])).AddHours(int.Parse(hours)).AddMinutes((int.Parse(mins))).DateTime;
            }

            return dateTime;
        }

        public async Task<LdapConfig> RemoveRemoteAuthMapping(RemoteAuthMap authMap)
        {
            var config = await GetLdapConfig();
            // Matches on domain, host and port together; only the first match is removed.
            var index = config.RemoteAuthMappings.FindIndex(map => map.Domain == authMap.Domain && map.Host == authMap.Host && map.Port == authMap.Port);
            if (index > -1)
            {
                config.RemoteAuthMappings.RemoveAt(index);
                var updatedConfig = await UpdateLdapConfig(config);
                return updatedConfig;
            }

            // With no match, returns the fetched config without posting.
            return config;
        }

        public async Task<LdapConfig> UpdateLdapConfig(LdapConfig ldapConfig)
        {
            await mCnsService.PostAsync($"ControlService/ServiceConfigurator/ldapconfig", ldapConfig);
            var config = await GetLdapConfig();
            return config;
        }

        public async Task<PasswordPolicy> UpdatePasswordPolicy(PasswordPolicy passwordPolicy)
        {
            await mCnsService.PostAsync($"ControlService/Security/passwordPolicy", passwordPolicy);
            PasswordPolicy config = await GetPasswordPolicy();
            return config;
        }

        public async Task<ServiceConfiguration> UpdateServiceConfiguration(ServiceConfiguration serviceConfiguration)
        {
            await mCnsService.PostAsync($"ControlService/ServiceConfigurator/serviceconfig", serviceConfiguration);
            ServiceConfiguration config = await GetServiceConfiguration();
            return config;
        }
    }
}
