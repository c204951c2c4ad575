using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Password policy and site certificate settings.
    /// </summary>
    [ServiceContract()]
    public interface ISecurity
    {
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
    }
}
