/*
 * Gives every HTTP request a session that lasts for the duration of the call. AfterReceiveRequest
 * creates the session, records who called which address from which host, and returns the session
 * id as the correlation state. WCF hands that id to BeforeSendReply, which may rewrite a 500 reply
 * and then removes the session. The id is also written into the request's SESSIONID header. A
 * message without an HTTP request property gets no session and an empty correlation state.
 */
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
            var operationContext = OperationContext.Current;

            var remoteEndpoint = operationContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            object httpProp;
            var sessionId = string.Empty;

            if (OperationContext.Current.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out httpProp))
            {
                var httpRequestProperty = (HttpRequestMessageProperty)httpProp;
                var useCdsException = httpRequestProperty.Headers["UseCDSException"] == "true";

                var from = httpRequestProperty.Headers["From"];

                // The From header is read as base64 of the UTF-8 user name, and without it the
                // caller is recorded as "browser". A value that is not valid base64 makes
                // Convert.FromBase64String throw.
                var username = from != null ? Encoding.UTF8.GetString(Convert.FromBase64String(from)) : "browser";

                var host = remoteEndpoint != null ? remoteEndpoint.Address : "unknown host";

                var operation = operationContext.IncomingMessageHeaders.To.ToString();

                // Creating the session, stamping the header and storing its audit record happen
                // under one static lock, so concurrent requests cannot interleave these steps.
                lock (LockObject)
                {
                    sessionId = SessionManager.CreateNewSession();
                    httpRequestProperty.Headers["SESSIONID"] = sessionId;
                    SessionManager.SetSessionAudit(sessionId,
                        new SessionRecord(DateTime.Now, username, operation, host, useCdsException));
                }
            }
            else
            {
                return sessionId;
            }

            return sessionId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // An empty id means AfterReceiveRequest found no HTTP request, so there is no session
            // to look up or remove.
            var sessionId = correlationState as string;

            if (!string.IsNullOrEmpty(sessionId))
            {
                if (SessionManager.GetSession(sessionId).UseCDSException)
                {
                    PackException(reply);
                }
                SessionManager.RemoveSession(sessionId);
            }
        }

        private void PackException(Message reply)
        {
            // Only a 500 response is rewritten. Its status becomes 200 and a CDSException header
            // with value CDSException is added, so a caller that sent UseCDSException: true sees
            // 200 plus the marker header instead of 500.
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
