using Cognex.NetworkServer.ControlService.Application.ExceptionHandling;
using Cognex.NetworkServer.ControlService.Application.Security;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;

namespace Cognex.NetworkServer.ControlService.Application.ConnectionLayer
{
    public class ServerMessageInspector : IDispatchMessageInspector
    {
        private static readonly object LockObject = new object();
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            var oCtx = OperationContext.Current;

            var reqProp = oCtx.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            object httpProp;
            var mid = string.Empty;

            if (OperationContext.Current.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out httpProp))
            {
                var httpRequestProperty = (HttpRequestMessageProperty)httpProp;
                var useCdsException = httpRequestProperty.Headers["UseCDSException"] == "true";

                var from = httpRequestProperty.Headers["From"];

                var username = from != null ? Encoding.UTF8.GetString(Convert.FromBase64String(from)) : "browser";

                var host = reqProp != null ? reqProp.Address : "unknown host";

                var operation = oCtx.IncomingMessageHeaders.To.ToString();

                lock (LockObject)
                {
                    mid = SessionManager.CreateNewSession();
                    httpRequestProperty.Headers["SESSIONID"] = mid;
                    SessionManager.SetSessionAudit(mid,
                        new SessionRecord(DateTime.Now, username, operation, host, useCdsException));
                }
            }
            else
            {
                return mid;
            }

            return mid;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var mid = correlationState as string;

            if (!string.IsNullOrEmpty(mid))
            {
                if (SessionManager.GetSession(mid).UseCDSException)
                {
                    PackException(reply);
                }
                SessionManager.RemoveSession(mid);
            }
        }

        private void PackException(Message reply)
        {
            foreach (var property in reply.Properties.Values)
            {
                if ((property is HttpResponseMessageProperty) &&
                     ((HttpResponseMessageProperty)property).StatusCode == HttpStatusCode.InternalServerError)
                {
                    ((HttpResponseMessageProperty)property).StatusCode = HttpStatusCode.OK;
                    ((HttpResponseMessageProperty)property).Headers.Add("CDSException:CDSException");
                }
            }
        }
    }
}
