/*
 * Lets signed-in clients list, create, restore and delete backups through the backup repo. Create
 * and delete answer with the backup list as it stands after the change, so a client need not fetch
 * it again.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class BackupsController : ControllerBase
    {
        private readonly IBackupRepo mBackupRepo;

        public BackupsController(IBackupRepo backupRepo)
        {
            mBackupRepo = backupRepo;
        }


        [HttpGet]
        public async Task<IEnumerable<string>> GetBackups()
        {
            var backups = await mBackupRepo.GetBackups();

            return backups;
        }

        [HttpPost]
        public async Task<IEnumerable<string>> CreateBackup()
        {
            await mBackupRepo.CreateBackup();

            // The repo call is awaited before this, so the returned list already includes the new
            // backup.
            var backups = await GetBackups();
            
            return backups;
        }

        /// <summary>
        /// The name comes from the route segment and is passed on unchanged; a restore answers with
        /// no body.
        /// </summary>
        [HttpPut("{name}")]
        public async Task RestoreBackup([FromRoute] string name)
        {
            await mBackupRepo.RestoreFromBackup(name);
        }

        [HttpDelete("{name}")]
        public async Task<IEnumerable<string>> DeleteBackup([FromRoute] string name)
        {
            // Deletion finishes before the list is read, so the removed backup is absent from the
            // reply.
            await mBackupRepo.DeleteBackup(name);

            var backups = await GetBackups();

            return backups;
        }
    }
}
