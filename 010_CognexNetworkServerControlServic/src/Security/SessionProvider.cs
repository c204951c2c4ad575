using System;
using System.Net;
using System.ServiceModel.Web;
using System.Threading;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    /// <summary>
    /// The login of the administrator client: the logged-in user with the privileges it holds here.
    /// </summary>
    public class SessionProvider : ISession
    {
        /// <summary>
        /// Only the user who logged in for this request is answered; anyone else gets 403.
        /// </summary>
        public AuthorizedUser GetSession(string username)
        {
            var context = SessionManager.GetUserContext(username);
            if (context == null || !string.Equals(username, Thread.CurrentPrincipal?.Identity?.Name, StringComparison.OrdinalIgnoreCase))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Forbidden;
                return null;
            }

            return context.Core;
        }
    }
}
