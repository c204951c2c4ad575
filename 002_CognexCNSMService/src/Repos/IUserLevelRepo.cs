/*
 * Declares reading all user levels, creating or updating several at once, and deleting one by
 * name.
 */
using Cognex.CNSM.Service.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Cognex.CNSM.Service.Repos
{
    public interface IUserLevelRepo
    {
        Task<List<UserLevel>> GetUserLevels();
        Task CreateUpdateUserLevels(List<UserLevel> userLevels);
        Task DeleteUserLevel(string name);
    }
}
