using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// User contract; paging and last-change calls let a client avoid loading every user.
    /// </summary>
    [ServiceContract]
    public interface IUsers
    {
#if SILVERLIGHT
        /// <summary>
        /// Returns a long change marker that can be compared before fetching users again.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/lastchange")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);

        long End_GetLastChange(IAsyncResult asyncResult);

        /// <summary>
        /// Adds and updates in one POST, so an existing user is overwritten.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_AddUpdateUsers(List<User> users, AsyncCallback callback, object state);

        void End_AddUpdateUsers(IAsyncResult asyncResult);

        /// <summary>
        /// Delete through the HTTP DELETE verb.
        /// </summary>
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_DeleteUser(string id, AsyncCallback callback, object state);

        void End_DeleteUser(IAsyncResult asyncResult);

        /// <summary>
        /// POST variant of the delete for clients without DELETE support.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/delete/{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_DeleteUserSL(string id, AsyncCallback callback, object state);

        void End_DeleteUserSL(IAsyncResult asyncResult);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUserByID(string id, AsyncCallback callback, object state);

        User End_GetUserByID(IAsyncResult asyncResult);

        /// <summary>
        /// A query on the base address keeps the login lookup apart from the ID route.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "?login={login}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUserByLogin(string login, AsyncCallback callback, object state);

        User End_GetUserByLogin(IAsyncResult asyncResult);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsers(AsyncCallback callback, object state);

        List<User> End_GetUsers(IAsyncResult asyncResult);

        /// <summary>
        /// The page number goes in the query string; use the page count call to find the valid
        /// range.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/paged?pagenum={page}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsersPage(int page, AsyncCallback callback, object state);

        List<User> End_GetUsersPage(IAsyncResult asyncResult);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/pagecount")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsersPageCount(AsyncCallback callback, object state);

        int End_GetUsersPageCount(IAsyncResult asyncResult);

        /// <summary>
        /// The body is the bare credentials object, not wrapped.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/setpassword")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_SetPassword(UserCredentials userCredentials, AsyncCallback callback, object state);

        void End_SetPassword(IAsyncResult asyncResult);

        /// <summary>
        /// WrappedRequest is needed because two body parameters cannot be sent bare; the JSON must
        /// wrap them under names matching userCredentials and newPassword.
        /// </summary>
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/setuserpassword")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_SetUserPassword(UserCredentials userCredentials, string newPassword,
            AsyncCallback callback,
            object state);

        void End_SetUserPassword(IAsyncResult asyncResult);

        /// <summary>
        /// Password state is looked up by login in the query string.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/passwordstate?login={login}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetPasswordState(string login,
            AsyncCallback callback,
            object state);

        UserPasswordState End_GetPasswordState(IAsyncResult asyncResult);
#else
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/lastchange")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void AddUpdateUsers(List<User> users);

        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void DeleteUser(string id);

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/delete/{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void DeleteUserSL(string id);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "{id}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        User GetUserByID(string id);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "?login={login}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        User GetUserByLogin(string login);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<User> GetUsers();

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/paged?pagenum={page}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<User> GetUsersPage(int page);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/pagecount")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        int GetUsersPageCount();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/setpassword")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void SetPassword(UserCredentials userCredentials);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/setuserpassword")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void SetUserPassword(UserCredentials userCredentials, string newPassword);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/passwordstate?login={login}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        UserPasswordState GetPasswordState(string login);
#endif
    }
}
