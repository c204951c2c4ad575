using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// User level contract; the URI layout matches IUsers.
    /// </summary>
    [ServiceContract]
    public interface IUserLevels
    {
#if SILVERLIGHT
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
#else
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/lastchange")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void AddUpdateUserLevels(List<UserLevel> userLevels);

        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void DeleteUserLevel(string id);

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/delete/{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void DeleteUserLevelSL(string id);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        UserLevel GetUserLevelByID(string id);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "?name={name}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        UserLevel GetUserLevelByName(string name);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<UserLevel> GetUserLevels();
#endif
    }
}
