using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Each call posts the import connection settings in the body, so the server reads the
    /// directory with the caller's settings rather than stored ones.
    /// </summary>
    [ServiceContract]
    public interface IUserImporter
    {
#if SILVERLIGHT
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsers(UserImportConnectionConfig importConnectionConfig, AsyncCallback callback, object state);

        List<User> End_GetUsers(IAsyncResult asyncResult);

        /// <summary>
        /// The page number travels in the query string while the settings travel in the body.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/paged?pagenum={page}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsersPage(UserImportConnectionConfig importConnectionConfig, int page, AsyncCallback callback, object state);

        List<User> End_GetUsersPage(IAsyncResult asyncResult);

        /// <summary>
        /// Call this with the same settings used for the page requests so the count matches the
        /// pages.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/pagecount")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetUsersPageCount(UserImportConnectionConfig importConnectionConfig, AsyncCallback callback, object state);

        int End_GetUsersPageCount(IAsyncResult asyncResult);
#else
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<User> GetUsers(UserImportConnectionConfig importConnectionConfig);

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/paged?pagenum={page}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<User> GetUsersPage(UserImportConnectionConfig importConnectionConfig, int page);

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/pagecount")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        int GetUsersPageCount(UserImportConnectionConfig importConnectionConfig);
#endif
    }
}
