using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// User level contract; the URI layout matches IUsers.
    /// </summary>
    [ServiceContract]
    public interface IUserLevels
    {
        /// <summary>
        /// Returns a long change marker, so a client can check this before fetching the full list
        /// again.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/lastchange")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);

        long End_GetLastChange(IAsyncResult asyncResult);

        /// <summary>
        /// One POST both adds and updates, so sending an existing level overwrites it.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_AddUpdateUserLevels(List<UserLevel> userLevels, AsyncCallback callback, object state);

        void End_AddUpdateUserLevels(IAsyncResult asyncResult);

        /// <summary>
        /// Delete through the HTTP DELETE verb.
        /// </summary>
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_DeleteUserLevel(string id, AsyncCallback callback, object state);

        void End_DeleteUserLevel(IAsyncResult asyncResult);

        /// <summary>
        /// Same delete routed through POST, for clients that cannot send DELETE.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/delete/{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_DeleteUserLevelSL(string id, AsyncCallback callback, object state);

        void End_DeleteUserLevelSL(IAsyncResult asyncResult);

        /// <summary>
        /// The ID is matched as a single path segment, so "/lastchange" and "/delete/..." are
        /// distinct routes.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUserLevelByID(string id, AsyncCallback callback, object state);

        UserLevel End_GetUserLevelByID(IAsyncResult asyncResult);

        /// <summary>
        /// Lookup by name uses the query string on the base address, so it does not clash with the
        /// ID route.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "?name={name}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUserLevelByName(string name, AsyncCallback callback, object state);

        UserLevel End_GetUserLevelByName(IAsyncResult asyncResult);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUserLevels(AsyncCallback callback, object state);

        List<UserLevel> End_GetUserLevels(IAsyncResult asyncResult);
    }
}
