/*
 * Manages control service backups through the shared client. Creating, listing, restoring and
 * deleting are each one request to a ServiceConfigurator path.
 */
using Cognex.CNSM.Service.Services.CNS;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsBackupRepo : IBackupRepo
    {
        private readonly CnsHttpService mCnsService;

        public CnsBackupRepo(CnsHttpService cnsHttpService)
        {
            mCnsService = cnsHttpService;
        }

        public async Task<List<string>> CreateBackup()
        {
            await mCnsService.GetAsync($@"ControlService/ServiceConfigurator/backup");

            // Returns the refreshed list, so callers see the new backup. A failed create throws
            // before the list is fetched.
            return await GetBackups();
        }

        public async Task<List<string>> GetBackups()
        {
            // Returns null rather than throwing when the request fails.
            // The contract's template is "/getbackups"; Mono matches templates case-sensitively.
            var backups = await mCnsService.GetAsync<List<string>>($@"ControlService/ServiceConfigurator/getbackups");

            return backups;
        }

        public async Task RestoreFromBackup(string name)
        {
            await mCnsService.GetAsync($@"ControlService/ServiceConfigurator/restore/{ name }");
        }

        public async Task DeleteBackup(string name)
        {
            // Sends a one-element list of names and throws on a non-success status.
            await mCnsService.PostAsync<List<string>>($@"ControlService/ServiceConfigurator/deletebackups", new List<string> { name });
        }
    }
}
