using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Password policy and site certificate settings.
    /// </summary>
    [ServiceContract()]
    public interface ISecurity
    {
#if SILVERLIGHT
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state);
        long End_GetLastChange(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/passwordPolicy", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetPasswordPolicy(AsyncCallback callback, object state);
        CognexPasswordPolicy End_GetPasswordPolicy(IAsyncResult asyncResult);

        /// <summary>
        /// The same "/passwordPolicy" path reads with GET and writes with POST.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/passwordPolicy", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_SetPasswordPolicy(CognexPasswordPolicy passwordPolicy, AsyncCallback callback, object state);
        void End_SetPasswordPolicy(IAsyncResult asyncResult);

        /// <summary>
        /// Certificate data travels as a plain string in the POST body.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [WebInvoke(Method = "POST", UriTemplate = "/siteCA", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_SetCA(String data, AsyncCallback callback, object state);
        void End_SetCA(IAsyncResult asyncResult);
#else
        [OperationContract]
        [WebGet(UriTemplate = "/lastchange", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        long GetLastChange();

        [OperationContract]
        [WebGet(UriTemplate = "/passwordPolicy", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        CognexPasswordPolicy GetPasswordPolicy();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/passwordPolicy", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void SetPasswordPolicy(CognexPasswordPolicy passwordPolicy);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/siteCA", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void SetCA(String data);
#endif
    }
}
