using Cognex.CNSM.Service.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IUserRepo
    {
        /// <summary>
        /// Fetch All Users
        /// </summary>
        Task<IEnumerable<User>> GetUsers();

        /// <summary>
        /// Get User by id
        /// </summary>
        /// <param name="id"></param>
        Task<User> GetUser(string id);

        /// <summary>
        /// Create or Update Users
        /// </summary>
        /// <param name="users"></param>
        Task CreateOrUpdateUsers(List<User> users);

        /// <summary>
        /// Delete User
        /// </summary>
        /// <param name="id"></param>
        Task DeleteUser(string id);

        /// <summary>
        /// Set User Password
        /// </summary>
        /// <param name="creds"></param>
        Task SetPassword(UserCredentials creds);
    }
}
