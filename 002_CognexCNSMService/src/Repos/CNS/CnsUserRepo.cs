/*
 * Joins the emergency and classic user endpoints into one user repository. Reads merge both lists,
 * and writes are routed by each user's IsEmergency flag, which the emergency repo sets on
 * everything it returns. Lookups by id or login fetch the full merged list each time.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsUserRepo : IUserRepo
    {
        IUserRepo mEmergencyUsers;
        IUserRepo mClassicUsers;
        public CnsUserRepo(CnsHttpService cnsHttpService)
        {
            mEmergencyUsers = new CnsEmergencyUserRepo(cnsHttpService);
            mClassicUsers = new CnsClassicUserRepo(cnsHttpService);
        }

        public async Task CreateOrUpdateUsers(List<User> users)
        {
            // Splits the batch by flag; each endpoint is called only when its share is non-empty.
            if (users.Any(user=>user.IsEmergency))
            {
                await mEmergencyUsers.CreateOrUpdateUsers(users.Where(user=>user.IsEmergency).ToList());
            }

            if (users.Any(user => !user.IsEmergency))
            {
                await mClassicUsers.CreateOrUpdateUsers(users.Where(user=>!user.IsEmergency).ToList());
            }
        }

        public async Task DeleteUser(string id)
        {
            // Reads the account first to learn which endpoint owns it; an unknown id, or one with
            // an empty UID, does nothing.
            var user = await GetUser(id);
            if(user != null && !string.IsNullOrEmpty(user.CognexUID))
            {
                if (user.IsEmergency)
                {
                    await mEmergencyUsers.DeleteUser(id);
                }
                else
                {
                    await mClassicUsers.DeleteUser(id);
                }
            }
        }

        public async Task<User> GetUser(string id)
        {
            var users = await GetUsers();
            return users.FirstOrDefault(user => user.CognexUID == id);
        }

        public async Task<IEnumerable<User>> GetUsers()
        {
            List<User> users = new List<User>();
            // Order matters: emergency users come first, so GetUser and SetPassword pick them when
            // an id or login appears in both lists.
            users.AddRange(await mEmergencyUsers.GetUsers());
            users.AddRange(await mClassicUsers.GetUsers());
            return users;
        }

        /// <summary>
        /// Finds the account by Login to choose the endpoint. A login found in neither list (or
        /// written in another case) goes to the classic endpoint, which answers for it.
        /// </summary>
        public async Task SetPassword(UserCredentials creds)
        {
            var users = await GetUsers();
            var user = users.FirstOrDefault(user => user.Login == creds.Login);
            if(user != null && user.IsEmergency)
            {
                await mEmergencyUsers.SetPassword(creds);
            }
            else
            {
                await mClassicUsers.SetPassword(creds);
            }
        }
    }
}
