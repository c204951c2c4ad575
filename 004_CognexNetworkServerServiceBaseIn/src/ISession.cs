using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Single lookup of the session held for a user.
    /// </summary>
    [ServiceContract]
    public interface ISession
    {
#if SILVERLIGHT
        /// <summary>
        /// The user name forms the whole relative URI.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{username}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetSession(string username, AsyncCallback callback, object state);

        AuthorizedUser End_GetSession(IAsyncResult asyncResult);
#else
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{username}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        AuthorizedUser GetSession(string username);
#endif
    }
}
