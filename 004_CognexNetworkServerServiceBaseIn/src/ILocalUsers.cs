using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;

using Cognex.NetworkServer.ServiceBase.Internal.Models;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST contract for local accounts; Begin/End async pairs as required by Silverlight.
    /// </summary>
    [ServiceContract()]
    public interface ILocalUsers
    {
#if SILVERLIGHT
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        /// <summary>
        /// One POST both creates and updates; a failing password rule returns a code such as
        /// PASSWORD_TOO_SHORT.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_AddUpdateLocalUsers(List<LocalUser> localUsers, AsyncCallback callback, object state);
        void End_AddUpdateLocalUsers(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteLocalUser(string id, AsyncCallback callback, object state);
        void End_DeleteLocalUser(IAsyncResult asyncResult);

        /// <summary>
        /// POST form of delete for clients without the DELETE verb.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteLocalUserSL(string id, AsyncCallback callback, object state);
        void End_DeleteLocalUserSL(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLocalUserByID(string id, AsyncCallback callback, object state);
        LocalUser End_GetLocalUserByID(IAsyncResult asyncResult);

        /// <summary>
        /// Look up by login through the query string rather than by UID.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "?login={login}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLocalUserByLogin(string login, AsyncCallback callback, object state);
        LocalUser End_GetLocalUserByLogin(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLocalUsers(AsyncCallback callback, object state);
        List<LocalUser> End_GetLocalUsers(IAsyncResult asyncResult);

        /// <summary>
        /// Password change sends the login and new password together as a UserCredentials body.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/setpassword", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_SetPassword(UserCredentials userCredentials, AsyncCallback callback, object state);
        void End_SetPassword(IAsyncResult asyncResult);

#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void AddUpdateLocalUsers(List<LocalUser> localUsers);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteLocalUser(string id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteLocalUserSL(string id);

        [OperationContract]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        LocalUser GetLocalUserByID(string id);

        [OperationContract]
        [WebGet(UriTemplate = "?login={login}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        LocalUser GetLocalUserByLogin(string login);

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<LocalUser> GetLocalUsers();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/setpassword", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void SetPassword(UserCredentials userCredentials);
#endif
    }
}
