/*
 * Fetches one page of directory users from the control service through the shared client. It asks
 * for the page count first, fetches the page only when it exists, and maps each entry to a User.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsAdUserRepo : IAdUserRepo
    {
        private readonly CnsHttpService _cnsService;

        public CnsAdUserRepo(CnsHttpService cnsHttpService)
        {
            _cnsService = cnsHttpService;
        }

        public async Task<AdUserListResponse> GetAdUsers(AdUserListRequest request, int pageNum = 1)
        {
            // Get the total number of pages and ad users on this page number
            AdUserListResponse response = new AdUserListResponse { Page = pageNum, Pages = await _cnsService.PostAsync<int, AdUserListRequest>($@"ControlService/UserImport/pagecount", request) };

            // if there are no more pages or the user has specified a page that does not exist
            if (!(response.Pages <= 0 || pageNum > response.Pages))
            {
                // Page numbers are 1-based here but 0-based at the service, so pageNum 1 sends
                // pagenum=0.
                var adUsers = await _cnsService.PostAsync<System.Collections.Generic.List<AdUser>, AdUserListRequest>($@"ControlService/UserImport/paged?pagenum={pageNum - 1}", request);

                adUsers?.ForEach(adUser =>
                {
                    // Mapped users get an empty CognexUID, no password, no permissions, and are
                    // never emergency accounts.
                    response.Users.Add(new User { AccountLocked = adUser.AccountLocked, AccountLockedTime = adUser.AccountLockedTime, CognexUID = "", GivenName = adUser.GivenName, Login = adUser.Login, Password = null, Permissions = new System.Collections.Generic.List<Permission>(), RemoteAuthDomain = adUser.RemoteAuthDomain, RemoteAuthUser = adUser.RemoteAuthUser, RequirePasswordReset = adUser.RequirePasswordReset, Surname = adUser.Surname, IsEmergency = false });
                });
            }
            // A failed count request yields 0 pages. That case, a count of zero, or a pageNum
            // beyond the count all return with no users added.
            return response;
        }
    }
}
