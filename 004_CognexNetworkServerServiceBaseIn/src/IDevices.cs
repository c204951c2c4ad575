using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST contract for devices; same Begin/End async pattern and paths as device groups.
    /// </summary>
    [ServiceContract()]
    public interface IDevices
    {
#if SILVERLIGHT
        /// <summary>
        /// Changes when devices change; compare with a cached value before fetching the whole list
        /// again.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_AddUpdateDevices(List<CognexDevice> devices, AsyncCallback callback, object state);
        void End_AddUpdateDevices(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteDevice(string id, AsyncCallback callback, object state);
        void End_DeleteDevice(IAsyncResult asyncResult);

        /// <summary>
        /// POST alternative to the DELETE call for clients that cannot send DELETE.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteDeviceSL(string id, AsyncCallback callback, object state);
        void End_DeleteDeviceSL(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDeviceByID(string id, AsyncCallback callback, object state);
        CognexDevice End_GetDeviceByID(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDeviceByName(string name, AsyncCallback callback, object state);
        CognexDevice End_GetDeviceByName(IAsyncResult asyncResult);

        /// <summary>
        /// Returns the full list in one reply.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetDevices(AsyncCallback callback, object state);	// no paged version
        List<CognexDevice> End_GetDevices(IAsyncResult asyncResult);
#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        /// <summary>
        /// A single device; "/update" keeps apart from the POST on the base address that
        /// IDevicesSecure adds for batches.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/update", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void UpdateDevice(CognexDevice device);

        [OperationContract]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexDevice GetDeviceByID(string id);

        [OperationContract]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexDevice GetDeviceByName(string name);

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<CognexDevice> GetDevices();
#endif
    }
}
