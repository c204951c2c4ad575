using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Single lookup of the session held for a user.
    /// </summary>
    [ServiceContract]
    public interface ISession
    {
        /// <summary>
        /// The user name forms the whole relative URI.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{username}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetSession(string username, AsyncCallback callback, object state);

        AuthorizedUser End_GetSession(IAsyncResult asyncResult);
    }
}
