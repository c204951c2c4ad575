/*
 * Answers a JSONP-style detection probe by wrapping the request's callback name around a fixed OK
 * result and returning it as JavaScript.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceModel.Web;
using System;

namespace Cognex.NetworkServer.ControlService.Application.CertificateDetection
{
    public class CertificateDetectionResponder : ICertificateDetectionResponder
    {

        public Stream GetDetectionResponse(string callback)
        {
            // Everything except word characters, dollar signs and dots is stripped. For example
            // "cb(1);x" becomes "cb1x", and a null callback yields "({result:'OK'});".
            var safeCallback = Regex.Replace(callback ?? "", @"[^\w$.]", "");
            string responseJS = safeCallback + "({result:'OK'});";
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/javascript";
            return new MemoryStream(Encoding.UTF8.GetBytes(responseJS));
        }
    }
}
