using System.Net;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    /// <summary>
    /// The login of the administrator client: the logged-in user with the privileges it holds here.
    /// </summary>
    public class SessionProvider : ISession
    {
        /// <summary>
        /// A user who is not logged in gets 403.
        /// </summary>
        public AuthorizedUser GetSession(string username)
        {
            var context = SessionManager.GetUserContext(username);
            if (context == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Forbidden;
                return null;
            }

            return context.Core;
        }
    }
}
