/*
 * Serves the user level list to authorized callers at GET api/UserLevels. It returns whatever the
 * injected IUserLevelRepo yields and exposes none of the repo's create or delete calls.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class UserLevelsController : ControllerBase
    {
        private readonly IUserLevelRepo mUserLevelRepo;

        public UserLevelsController(IUserLevelRepo userLevelRepo)
        {
            mUserLevelRepo = userLevelRepo;
        }

        [HttpGet]
        public async Task<IEnumerable<UserLevel>> GetUserLevels()
        {
            // The repo's List is returned as IEnumerable and serialized as an array.
            var list = await mUserLevelRepo.GetUserLevels();

            return list;
        }
    }
}
