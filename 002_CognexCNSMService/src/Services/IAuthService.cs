/*
 * Declares one authorization call for a user name and credentials. It yields a Result holding
 * either an AuthenticationResponse or an int and string pair.
 */
using Cognex.CNSM.Models;
using Cognex.CNSM.Models.CNS;
using System;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Services
{
    public interface IAuthService
    {
        Task<Result<AuthenticationResponse, Tuple<int, string>>> Authorize(string user, string credentials);
    }
}
