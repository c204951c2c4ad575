#if !SILVERLIGHT
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Devices on the secure node: everything in IDevices plus adding and deleting, which the
    /// plain manage node does not offer.
    /// </summary>
    [ServiceContract()]
    public interface IDevicesSecure : IDevices
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void AddUpdateDevices(List<CognexDevice> devices);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}", ResponseFormat = WebMessageFormat.Json)]
        [FaultContract(typeof(WebFault))]
        void DeleteDevice(string id);
    }
}
#endif
