/*
 * Exposes the directory-user lookup to signed-in clients: a POST with a filter body is passed
 * straight to the user repo, and that repo's page of results is returned.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class AdUsersController : ControllerBase
    {
        private readonly IAdUserRepo _adUserRepo;
        public AdUsersController(IAdUserRepo adUserRepo)
        {
            _adUserRepo = adUserRepo;
        }


        [HttpPost]
        public async Task<AdUserListResponse> RequestAdUserList([FromBody] AdUserListRequest request, int pageNum = 1)
        {
            var response = await _adUserRepo.GetAdUsers(request, pageNum);

            return response;
        }

    }
}
