using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST contract for products; same async pattern as the other entity services.
    /// </summary>
    [ServiceContract()]
    public interface IProducts
    {
#if SILVERLIGHT
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_AddUpdateProducts(List<CognexProduct> products, AsyncCallback callback, object state);
        void End_AddUpdateProducts(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteProduct(string id, AsyncCallback callback, object state);
        void End_DeleteProduct(IAsyncResult asyncResult);

        /// <summary>
        /// POST form of delete for clients that cannot send DELETE.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_DeleteProductSL(string id, AsyncCallback callback, object state);
        void End_DeleteProductSL(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetProductByID(string id, AsyncCallback callback, object state);
        CognexProduct End_GetProductByID(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetProductByName(string name, AsyncCallback callback, object state);
        CognexProduct End_GetProductByName(IAsyncResult asyncResult);

        /// <summary>
        /// Full product list in one reply.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetProducts(AsyncCallback callback, object state);	// no paged version
        List<CognexProduct> End_GetProducts(IAsyncResult asyncResult);
#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void AddUpdateProducts(List<CognexProduct> products);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteProduct(string id);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/delete/{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteProductSL(string id);

        [OperationContract]
        [WebGet(UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexProduct GetProductByID(string id);

        [OperationContract]
        [WebGet(UriTemplate = "?name={name}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexProduct GetProductByName(string name);

        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        List<CognexProduct> GetProducts();
#endif
    }
}
