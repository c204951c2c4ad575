/*
 * Reads and writes emergency users through the LocalUsers routes of the CNS HTTP service, marking
 * every user it reads as emergency.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsEmergencyUserRepo : IUserRepo
    {
        CnsHttpService mCnsService;
        public CnsEmergencyUserRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        public async Task CreateOrUpdateUsers(List<User> users)
        {
            // An empty list makes no request.
            if (users.Any())
            {
                await mCnsService.PostAsync("ControlService/LocalUsers/", users);
            }
        }

        public async Task DeleteUser(string id)
        {
            // Deletion is a POST to a path carrying the id, with no body.
            await mCnsService.PostAsync($"ControlService/LocalUsers/delete/{id}", null);
        }

        public async Task<User> GetUser(string id)
        {
            var user = await mCnsService.GetAsync<User>($"ControlService/LocalUsers/{id}");
            // CnsUserRepo routes deletes and password changes by this flag, so it must be set on
            // every read.
            user.IsEmergency = true;
            return user;
        }

        public async Task<IEnumerable<User>> GetUsers()
        {
            var users = await mCnsService.GetAsync<List<User>>($"ControlService/LocalUsers/");
            users.ForEach(user => user.IsEmergency = true);
            return users;
        }

        public async Task SetPassword(UserCredentials creds)
        {
            await mCnsService.PostAsync($"ControlService/LocalUsers/setpassword", creds);
        }
    }
}
