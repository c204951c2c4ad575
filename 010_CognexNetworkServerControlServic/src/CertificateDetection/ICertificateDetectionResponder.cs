/*
 * Declares a WCF web GET operation at the service root that takes a callback query value and
 * returns a stream formatted as JSON.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ControlService.Application.CertificateDetection
{
    [ServiceContract]
    internal interface ICertificateDetectionResponder
    {
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/?callback={callback}")]
        Stream GetDetectionResponse(string callback);
    }
}
