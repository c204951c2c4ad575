/*
 * Declares a paged lookup that returns an AdUserListResponse for a given AdUserListRequest and
 * page number.
 */
using Cognex.CNSM.Service.Models;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IAdUserRepo 
    {
        Task<AdUserListResponse> GetAdUsers(AdUserListRequest request, int pageNum);
    }
}
