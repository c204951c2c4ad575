/*
 * Lists, creates or updates, and deletes user levels through the UserLevels routes of the CNS HTTP
 * service.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsUserLevelRepo : IUserLevelRepo
    {
        CnsHttpService mCnsService;
        public CnsUserLevelRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        public async Task CreateUpdateUserLevels(List<UserLevel> userLevels)
        {
            // Unlike the user repos, posts even when the list is empty.
            await mCnsService.PostAsync("ControlService/UserLevels/", userLevels);
        }

        public async Task DeleteUserLevel(string name)
        {
            // Deletes by name with a POST and no body; the name goes into the path as given.
            await mCnsService.PostAsync($"ControlService/UserLevels/delete/{name}", null);
        }

        public async Task<List<UserLevel>> GetUserLevels()
        {
            var userLevels = await mCnsService.GetAsync<List<UserLevel>>($"ControlService/UserLevels/");
            return userLevels;
        }
    }
}
