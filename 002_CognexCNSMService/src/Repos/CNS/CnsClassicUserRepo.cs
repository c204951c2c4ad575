/*
 * Reads and writes classic users through the Users routes of the CNS HTTP service; IsEmergency is
 * left as deserialized.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsClassicUserRepo : IUserRepo
    {
        CnsHttpService mCnsService;
        public CnsClassicUserRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        public async Task CreateOrUpdateUsers(List<User> users)
        {
            // Skips the request for an empty list; a null list throws from Any.
            if(users.Any())
            {
                await mCnsService.PostAsync("ControlService/Users/", users);
            }
        }

        public async Task DeleteUser(string id)
        {
            // Deletes with a POST and no body; the id goes into the path as given.
            await mCnsService.PostAsync($"ControlService/Users/delete/{id}", null);
        }

        public async Task<User> GetUser(string id)
        {
            var user = await mCnsService.GetAsync<User>($"ControlService/Users/{id}");
            return user;
        }

        public async Task<IEnumerable<User>> GetUsers()
        {
            var users = await mCnsService.GetAsync<List<User>>($"ControlService/Users/");
            return users;
        }

        public async Task SetPassword(UserCredentials creds)
        {
           // Sends the credentials in the body; CnsUserRepo decides whether this route or the
           // emergency one is used.
           await mCnsService.PostAsync($"ControlService/Users/setpassword", creds);
        }
    }
}
