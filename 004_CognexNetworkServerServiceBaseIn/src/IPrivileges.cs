using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST contract for privileges; the only list here with paging as well as a full fetch.
    /// </summary>
    [ServiceContract()]
    public interface IPrivileges
    {
#if SILVERLIGHT
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_AddUpdatePrivileges(List<CognexPrivilege> privileges, AsyncCallback callback, object state);
        void End_AddUpdatePrivileges(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeletePrivileges(string id, AsyncCallback callback, object state);
        void End_DeletePrivileges(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeletePrivilegesSL(string id, AsyncCallback callback, object state);
        void End_DeletePrivilegesSL(IAsyncResult asyncResult);

        /// <summary>
        /// Page number goes in the query string; read the page count first to know the valid range.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/paged?pagenum={page}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPrivilegesPage(int page, AsyncCallback callback, object state);
        List<CognexPrivilege> End_GetPrivilegesPage(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/pagecount", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPrivilegesPageCount(AsyncCallback callback, object state);
        int End_GetPrivilegesPageCount(IAsyncResult asyncResult);

        /// <summary>
        /// Fixed "/root" path, matched before the "{id}" template.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/root", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetRootPrivilege(AsyncCallback callback, object state);
        CognexPrivilege End_GetRootPrivilege(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPrivilegeByID(string id, AsyncCallback callback, object state);
        CognexPrivilege End_GetPrivilegeByID(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPrivilegeByName(string name, AsyncCallback callback, object state);
        CognexPrivilege End_GetPrivilegeByName(IAsyncResult asyncResult);

        /// <summary>
        /// Whole list in one call, unlike the paged form above.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPrivileges(AsyncCallback callback, object state);	// no page
        List<CognexPrivilege> End_GetPrivileges(IAsyncResult asyncResult);


#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void AddUpdatePrivileges(List<CognexPrivilege> privileges);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeletePrivilege(string id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeletePrivilegeSL(string id);

        [OperationContract]
        [WebGet(UriTemplate = "/paged?pagenum={page}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<CognexPrivilege> GetPrivilegesPage(int page);

        [OperationContract]
        [WebGet(UriTemplate = "/pagecount", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        int GetPrivilegesPageCount();

        [OperationContract]
        [WebGet(UriTemplate = "/root", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexPrivilege GetRootPrivilege();

        [OperationContract]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexPrivilege GetPrivilegeByID(string id);

        [OperationContract]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexPrivilege GetPrivilegeByName(string name);

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<CognexPrivilege> GetPrivileges();
#endif
    }
}
