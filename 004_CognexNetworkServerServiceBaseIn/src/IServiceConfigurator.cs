using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Client contract using the Begin/End async pattern that Silverlight requires; each Begin_X
    /// pairs with the End_X that follows it, and End_X must receive the IAsyncResult from its
    /// Begin_X.
    /// </summary>
    [ServiceContract]
    public interface IServiceConfigurator
    {
#if SILVERLIGHT
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ldapconfig")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetLDAPConfig(AsyncCallback callback, object state);

        /// <summary>
        /// Rethrows any fault from the call, so failures surface here rather than in the Begin
        /// call.
        /// </summary>
        LDAPConnectionConfig End_GetLDAPConfig(IAsyncResult asyncResult);

        /// <summary>
        /// The same URI as the GET above; only the HTTP method picks between read and write.
        /// </summary>
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/ldapconfig")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_SetLDAPConfig(LDAPConnectionConfig config, AsyncCallback callback, object state);

        void End_SetLDAPConfig(IAsyncResult asyncResult);


        /// <summary>
        /// Server settings follow the same GET/POST pairing on one URI as the directory connection
        /// settings.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfig")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetServiceConfig(AsyncCallback callback, object state);

        ControlServiceConfig End_GetServiceConfig(IAsyncResult asyncResult);

        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/serviceconfig")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_SetServiceConfig(ControlServiceConfig config, AsyncCallback callback, object state);

        void End_SetServiceConfig(IAsyncResult asyncResult);

        /// <summary>
        /// Backup is exposed as a GET even though it acts on the server.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/backup")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_Backup(AsyncCallback callback, object state);

        void End_Backup(IAsyncResult asyncResult);

        /// <summary>
        /// The backup name is placed in the URI path, so it must be a single path segment.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/restore/{name}")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_Restore(string name, AsyncCallback callback, object state);

        void End_Restore(IAsyncResult asyncResult);

        [WebGet(ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/getbackups")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetBackups(AsyncCallback callback, object state);

        List<String> End_GetBackups(IAsyncResult asyncResult);

        /// <summary>
        /// POST carries the list of names in the body instead of the URI.
        /// </summary>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "/deletebackups")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_DeleteBackups(List<String> names, AsyncCallback callback, object state);

        void End_DeleteBackups(IAsyncResult asyncResult);

        /// <summary>
        /// An empty template maps this call to the service base address.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract(AsyncPattern = true)]
        IAsyncResult Begin_GetServerInfo(AsyncCallback callback, object state);

        ServerInformation End_GetServerInfo(IAsyncResult asyncResult);
#else
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ldapconfig")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        LDAPConnectionConfig GetLDAPConfig();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ldapconfig")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void SetLDAPConfig(LDAPConnectionConfig config);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfig")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        ControlServiceConfig GetServiceConfig();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfig")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void SetServiceConfig(ControlServiceConfig config);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/backup")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void Backup();

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/restore/{name}")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void Restore(string name);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getbackups")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        List<String> GetBackups();

        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/deletebackups")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        void DeleteBackups(List<String> names);

        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "")]
        [OperationContract]
        [FaultContract(typeof(WebFault))]
        ServerInformation GetServerInfo();
#endif
    }
}
