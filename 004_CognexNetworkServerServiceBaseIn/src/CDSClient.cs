#if !SILVERLIGHT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST client of the control service at address (e.g. https://host:52443/ControlService):
    /// each contract is a proxy of the endpoint address/name that sends the contract's URI
    /// templates with JSON bodies, and Session.UserName/Password as Basic credentials. A server
    /// error whose status text is a CDSException's ("code;params") comes back as that
    /// CDSException; any other failure as the WebException.
    /// </summary>
    public class CDSClient : IControlServiceClient
    {
        public CDSClient(string address)
        {
            Session = Create<ISession>(address, "Session");
            ServiceConfigurator = Create<IServiceConfigurator>(address, "ServiceConfigurator");
            Users = Create<IUsers>(address, "Users");
            LocalUsers = Create<ILocalUsers>(address, "LocalUsers");
            Privileges = Create<IPrivileges>(address, "Privileges");
            UserLevels = Create<IUserLevels>(address, "UserLevels");
            Products = Create<IProducts>(address, "Products");
            DeviceGroups = Create<IDeviceGroups>(address, "DeviceGroups");
            // The secure node's devices take batches too: cast to IDevicesSecure.
            Devices = Create<IDevicesSecure>(address, "Devices");
            UserImporter = Create<IUserImporter>(address, "UserImport");
            Security = Create<ISecurity>(address, "Security");
            Licensed = Create<ILicensed>(address, "Licensed");
        }

        public ISession Session { get; private set; }
        public IServiceConfigurator ServiceConfigurator { get; private set; }
        public IUsers Users { get; private set; }
        public ILocalUsers LocalUsers { get; private set; }
        public IPrivileges Privileges { get; private set; }
        public IUserLevels UserLevels { get; private set; }
        public IProducts Products { get; private set; }
        public IDeviceGroups DeviceGroups { get; private set; }
        public IDevices Devices { get; private set; }
        public IUserImporter UserImporter { get; private set; }
        public ISecurity Security { get; private set; }

        /// <summary>
        /// Its contract has only the asynchronous form, which this client does not send.
        /// </summary>
        public ILicensed Licensed { get; private set; }

        private static T Create<T>(string address, string endpoint)
        {
            // Under Mono an endpoint's own address is matched with its trailing slash.
            return (T)new RestProxy(typeof(T), address.TrimEnd('/') + "/" + endpoint + "/").GetTransparentProxy();
        }

        private class RestProxy : RealProxy
        {
            private readonly string _address;

            public RestProxy(Type contract, string address)
                : base(contract)
            {
                _address = address;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                try
                {
                    return new ReturnMessage(Send((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            private object Send(MethodInfo method, object[] args)
            {
                var contract = (OperationContractAttribute)Attribute.GetCustomAttribute(method, typeof(OperationContractAttribute));
                var get = (WebGetAttribute)Attribute.GetCustomAttribute(method, typeof(WebGetAttribute));
                var invoke = (WebInvokeAttribute)Attribute.GetCustomAttribute(method, typeof(WebInvokeAttribute));
                if (contract == null || contract.AsyncPattern || (get == null && invoke == null))
                {
                    throw new NotSupportedException(method.Name + " has no synchronous REST form.");
                }

                // Parameters named in the template go into the URL, the others into the body.
                var url = (get != null ? get.UriTemplate : invoke.UriTemplate) ?? "";
                var converter = new QueryStringConverter();
                var parameters = method.GetParameters();
                var body = new List<int>();
                for (var i = 0; i < parameters.Length; i++)
                {
                    var placeholder = "{" + parameters[i].Name + "}";
                    var at = url.IndexOf(placeholder, StringComparison.OrdinalIgnoreCase);
                    if (at < 0)
                    {
                        body.Add(i);
                        continue;
                    }

                    var value = converter.ConvertValueToString(args[i], parameters[i].ParameterType) ?? "";
                    url = url.Substring(0, at) + Uri.EscapeDataString(value) + url.Substring(at + placeholder.Length);
                }

                var request = (HttpWebRequest)WebRequest.Create(_address + url.TrimStart('/'));
                request.Method = get != null ? "GET" : invoke.Method ?? "POST";
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Internal.Session.UserName + ":" + Internal.Session.Password));
                request.Headers["From"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Internal.Session.UserName));
                if (Internal.Session.UseCDSException)
                {
                    request.Headers["UseCDSException"] = "true";
                }

                if (request.Method != "GET")
                {
                    var style = get != null ? get.BodyStyle : invoke.BodyStyle;
                    var bare = body.Count == 1 && (style == WebMessageBodyStyle.Bare || style == WebMessageBodyStyle.WrappedResponse);
                    var json = bare ? ToJson(args[body[0]], parameters[body[0]].ParameterType)
                        : "{" + string.Join(",", body.Select(i => "\"" + parameters[i].Name + "\":" + ToJson(args[i], parameters[i].ParameterType))) + "}";
                    var bytes = Encoding.UTF8.GetBytes(body.Count == 0 ? "" : json);
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        var content = new MemoryStream();
                        stream.CopyTo(content);
                        CDSException cdsException;
                        // Asked with UseCDSException, the server answers an error with 200 and this header.
                        if (response.Headers["CDSException"] != null && CDSException.TryGetCDSExceptionFromMessage(response.StatusDescription, out cdsException))
                        {
                            throw cdsException;
                        }

                        if (method.ReturnType == typeof(void) || content.Length == 0)
                        {
                            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                        }

                        content.Position = 0;
                        return new DataContractJsonSerializer(method.ReturnType).ReadObject(content);
                    }
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;
                    CDSException cdsException;
                    if (response != null && response.StatusCode == HttpStatusCode.InternalServerError &&
                        CDSException.TryGetCDSExceptionFromMessage(response.StatusDescription, out cdsException))
                    {
                        throw cdsException;
                    }

                    throw;
                }
            }

            private static string ToJson(object value, Type type)
            {
                using (var stream = new MemoryStream())
                {
                    new DataContractJsonSerializer(type).WriteObject(stream, value);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }
    }
}
#endif
