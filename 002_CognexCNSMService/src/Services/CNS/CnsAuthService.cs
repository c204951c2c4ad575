using Cognex.CNSM.Models.CNS;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Services.CNS
{
    /// <summary>
    /// Authenticates users by passing their credentials through to the control service's session
    /// endpoint.
    /// </summary>
    public class CnsAuthService : IAuthService
    {
        /// <summary>
        /// Defines a pass-through REST client from the integration server to the CNS.
        /// </summary>
        CnsHttpService mCnsHttpService { get; set; }

        /// <summary>
        /// Constructor to build the CNS authentication service.
        /// </summary>
        /// <param name="client">Provides access to the HTTP context to access to the pass-through user credentials.</param>
        public CnsAuthService(CnsHttpService client)
        {
            mCnsHttpService = client;
        }

        // accepts username and password in base64 form in original HTTP context to trigger AD authentication request against CNS
        public async Task<Result<AuthenticationResponse, Tuple<int, string>>> Authorize(string user, string credentials)
        {
            // The client's default headers may already carry pass-through credentials from
            // CnsHttpService, so they are removed first; Add would otherwise append a second
            // Authorization value.
            if (mCnsHttpService.Client.DefaultRequestHeaders.Contains("Authorization"))
            {
                mCnsHttpService.Client.DefaultRequestHeaders.Remove("Authorization");
            }

            // The credentials string is sent exactly as received, as the full header value.
            mCnsHttpService.Client.DefaultRequestHeaders.Add("Authorization", credentials);
            
            // The name goes in as one escaped path segment. "." and ".." stay dot segments however
            // escaped (the URI resolves them away from the session endpoint), so they are refused.
            if (user == "." || user == "..")
            {
                return new Result<AuthenticationResponse, Tuple<int, string>>.Failure(new Tuple<int, string>(401, "Incorrect username or password!"));
            }

            try
            {
                // call CNS
                var response = await mCnsHttpService.Client.GetAsync($@"ControlService/Session/{Uri.EscapeDataString(user)}");

                if (response.IsSuccessStatusCode)
                {
                    var userModelResultString = await response.Content.ReadAsStringAsync();

                    // A successful body that is empty or "null" deserializes to null and is still
                    // reported as Success.
                    return new Result<AuthenticationResponse, Tuple<int, string>>.Success(JsonConvert.DeserializeObject<AuthenticationResponse>(userModelResultString));
                }
                else
                {
                    // Every non-success status, including server errors, is reported as 401 bad
                    // credentials.
                    return new Result<AuthenticationResponse, Tuple<int, string>>.Failure(new Tuple<int, string>(401, "Incorrect username or password!"));
                }
            }
            catch
            {
                // Only transport and deserialization exceptions reach here and are reported as
                // 500.
                return new Result<AuthenticationResponse, Tuple<int, string>>.Failure(new Tuple<int, string>(500, "Internal server error: Failure to query the LDAP server. Is it running at the expected IP?"));
            }
        }
    }
}
