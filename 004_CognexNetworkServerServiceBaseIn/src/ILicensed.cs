/*
 * Two licence queries, GetIsLicensed on the base address and GetIsRALicensed on "/ra", each a
 * Begin/End pair whose End returns a bool; unlike the other contracts, only this async form exists
 * in every build.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    [ServiceContract()]
    public interface ILicensed
    {
        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetIsLicensed(AsyncCallback callback, object state);
        bool End_GetIsLicensed(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [WebGet(UriTemplate = "/ra", ResponseFormat = WebMessageFormat.Json)]
        IAsyncResult Begin_GetIsRALicensed(AsyncCallback callback, object state);
        bool End_GetIsRALicensed(IAsyncResult asyncResult);
    }
}
