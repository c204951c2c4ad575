/*
 * Declares listing, creating, restoring and deleting backups, each identified by a string name.
 * Creating one also returns a list of names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IBackupRepo
    {
        Task<List<string>> GetBackups();
        Task<List<string>> CreateBackup();
        Task RestoreFromBackup(string name);
        Task DeleteBackup(string name);
    }
}
