using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST contract for device groups; each call is a Begin/End async pair, since Silverlight
    /// allows only asynchronous service calls.
    /// </summary>
    [ServiceContract()]
    public interface IDeviceGroups
    {
#if SILVERLIGHT
        /// <summary>
        /// A number the server changes on edits, for checking whether a cached list is out of date.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        /// <summary>
        /// Same POST both adds new and updates existing groups, in one batch.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_AddUpdateDeviceGroups(List<CognexDeviceGroup> deviceGroups, AsyncCallback callback, object state);
        void End_AddUpdateDeviceGroups(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteDeviceGroup(string id, AsyncCallback callback, object state);
        void End_DeleteDeviceGroup(IAsyncResult asyncResult);

        /// <summary>
        /// Deletes through POST instead of DELETE, for a browser stack that cannot send the DELETE
        /// verb.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteDeviceGroupSL(string id, AsyncCallback callback, object state);
        void End_DeleteDeviceGroupSL(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/root", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetRootDeviceGroup(AsyncCallback callback, object state);
        CognexDeviceGroup End_GetRootDeviceGroup(IAsyncResult asyncResult);

        /// <summary>
        /// "/root" and "/lastchange" are fixed templates, which take priority over this "{id}"
        /// match.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDeviceGroupByID(string id, AsyncCallback callback, object state);
        CognexDeviceGroup End_GetDeviceGroupByID(IAsyncResult asyncResult);

        /// <summary>
        /// Lookup by name goes through the query string on the base address.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDeviceGroupByName(string name, AsyncCallback callback, object state);
        CognexDeviceGroup End_GetDeviceGroupByName(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDeviceGroups(AsyncCallback callback, object state);	// no page
        List<CognexDeviceGroup> End_GetDeviceGroups(IAsyncResult asyncResult);
#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void AddUpdateDeviceGroups(List<CognexDeviceGroup> deviceGroups);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteDeviceGroup(string id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteDeviceGroupSL(string id);

        [OperationContract]
        [WebGet(UriTemplate = "/root", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexDeviceGroup GetRootDeviceGroup();

        [OperationContract]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexDeviceGroup GetDeviceGroupByID(string id);

        [OperationContract]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexDeviceGroup GetDeviceGroupByName(string name);

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<CognexDeviceGroup> GetDeviceGroups();
#endif
    }
}
