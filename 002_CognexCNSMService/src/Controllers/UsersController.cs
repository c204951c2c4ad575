/*
 * Manages user accounts through authorized endpoints under api/Users, each forwarding to the
 * injected IUserRepo. The two writes that change the user set, bulk create-or-update and delete,
 * re-read the full list afterwards and return it. The client therefore sees the stored state
 * rather than echoing its own input. Setting a password returns nothing.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [Authorize]
    [ApiController]
    public class UsersController : ControllerBase
    {
        private IUserRepo mUserRepo { get; set; }

        public UsersController(IUserRepo userRepo)
        {
            mUserRepo = userRepo;
        }

        [HttpGet]
        public async Task<IEnumerable<User>> GetUsers()
        {
            var users = await mUserRepo.GetUsers(); 

            return users; 
        }

        [HttpPost()]
        public async Task<IEnumerable<User>> CreateUsers([FromBody] List<User> users)
        {
            // The list is fetched only after the save completes, so new or changed users appear in
            // the reply.
            await mUserRepo.CreateOrUpdateUsers(users);

            var allUsers = await mUserRepo.GetUsers(); 

            return allUsers;
        }

        [HttpPost("password")]
        public async Task SetPassword([FromBody] UserCredentials userCredentials)
        {
            await mUserRepo.SetPassword(userCredentials);
        }

        // The id comes in the query (?cognexUID=); a client that sends it as the body still may.
        [HttpGet("user")]
        public async Task<User> GetUser([FromQuery] string cognexUID, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] string body = null)
        {
            // The query value wins, and the body is used only when the query parameter is absent.
            // For example, ?cognexUID=abc with body xyz looks up abc.
            var user = await mUserRepo.GetUser(cognexUID ?? body); 

            return user;
        }

        [HttpDelete("{cognexUID}")]
        public async Task<ActionResult<IEnumerable<User>>> DeleteUser(string cognexUID)
        {
            try
            {
                await mUserRepo.DeleteUser(cognexUID);
            }
            catch (HttpRequestException e)
            {
                // The control service refused the delete: the caller gets its answer, not the list.
                return StatusCode(500, e.Message);
            }

            // Reached only when the delete did not throw, and the remaining users come back with
            // status 200.
            var users = await mUserRepo.GetUsers();

            return Ok(users);
        }
    }
}
