using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Text;
#if SILVERLIGHT
using System.Net.Browser;
#endif
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// What both editions of the client send and how they read a failure.
    /// </summary>
    public partial class CDSClient
    {
        /// <summary>
        /// The request of a call of a contract method at the endpoint address, with Session's
        /// Basic credentials. Parameters named in the template go into the URL, the others into
        /// json (null when there are none); args are the method's parameters before any callback.
        /// </summary>
        private static HttpWebRequest CreateRequest(string address, MethodInfo method, object[] args, out string json)
        {
            var get = (WebGetAttribute)method.GetCustomAttributes(typeof(WebGetAttribute), false).FirstOrDefault();
            var invoke = (WebInvokeAttribute)method.GetCustomAttributes(typeof(WebInvokeAttribute), false).FirstOrDefault();
            var url = (get != null ? get.UriTemplate : invoke.UriTemplate) ?? "";
            var parameters = method.GetParameters();
            var body = new List<int>();
            for (var i = 0; i < args.Length; i++)
            {
                var placeholder = "{" + parameters[i].Name + "}";
                var at = url.IndexOf(placeholder, StringComparison.OrdinalIgnoreCase);
                if (at < 0)
                {
                    body.Add(i);
                    continue;
                }

                var value = Convert.ToString(args[i], CultureInfo.InvariantCulture);
                url = url.Substring(0, at) + Uri.EscapeDataString(value) + url.Substring(at + placeholder.Length);
            }

#if SILVERLIGHT
            // The client stack sends DELETE and hands error statuses and headers back.
            var request = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(new Uri(address + url.TrimStart('/')));
#else
            var request = (HttpWebRequest)WebRequest.Create(address + url.TrimStart('/'));
#endif
            request.Method = get != null ? "GET" : invoke.Method ?? "POST";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                Convert.ToBase64String(Encoding.UTF8.GetBytes(Internal.Session.UserName + ":" + Internal.Session.Password));
            request.Headers["From"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Internal.Session.UserName));
            if (Internal.Session.UseCDSException)
            {
                request.Headers["UseCDSException"] = "true";
            }

            var style = get != null ? get.BodyStyle : invoke.BodyStyle;
            var bare = body.Count == 1 && (style == WebMessageBodyStyle.Bare || style == WebMessageBodyStyle.WrappedResponse);
            json = body.Count == 0 ? null
                : bare ? ToJson(args[body[0]], parameters[body[0]].ParameterType)
                : "{" + string.Join(",", body.Select(i => "\"" + parameters[i].Name + "\":" + ToJson(args[i], parameters[i].ParameterType))) + "}";
            return request;
        }

        /// <summary>
        /// The CDSException that the server's status text carries: with 500, or, asked with
        /// UseCDSException, with 200 and the CDSException header. Null otherwise.
        /// </summary>
        private static CDSException CarriedException(HttpWebResponse response)
        {
            CDSException cdsException;
            return response != null && (response.StatusCode == HttpStatusCode.InternalServerError || response.Headers["CDSException"] != null) &&
                CDSException.TryGetCDSExceptionFromMessage(response.StatusDescription, out cdsException) ? cdsException : null;
        }

        private static string ToJson(object value, Type type)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray(), 0, (int)stream.Length);
            }
        }
    }
}
