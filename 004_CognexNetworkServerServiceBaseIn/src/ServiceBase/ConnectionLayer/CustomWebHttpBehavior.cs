#if !SILVERLIGHT
namespace ServiceBase.ConnectionLayer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;

    /// <summary>
    /// WebHttpBehavior that also runs the given message inspector on every request of the
    /// endpoint.
    /// </summary>
    public class CustomWebHttpBehavior : WebHttpBehavior
    {
        private readonly IDispatchMessageInspector _inspector;

        public CustomWebHttpBehavior(IDispatchMessageInspector inspector)
        {
            _inspector = inspector;
        }

        public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(_inspector);
        }

        protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
        {
            return new OperationSelector(endpoint);
        }

        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            var invoke = operationDescription.Behaviors.Find<WebInvokeAttribute>();
            return invoke != null && (invoke.BodyStyle == WebMessageBodyStyle.Wrapped || invoke.BodyStyle == WebMessageBodyStyle.WrappedRequest)
                ? new WrappedRequestFormatter(operationDescription.Messages[0])
                : base.GetRequestDispatchFormatter(operationDescription, endpoint);
        }

        /// <summary>
        /// Reads a wrapped request's members by parameter name, JSON or XML as the request came.
        /// Mono's formatter reads the body once per parameter and fails on the second. The
        /// contracts' wrapped requests take every parameter from the body.
        /// </summary>
        private class WrappedRequestFormatter : IDispatchMessageFormatter
        {
            private readonly MessageDescription _request;

            public WrappedRequestFormatter(MessageDescription request)
            {
                _request = request;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                object format;
                var json = message.Properties.TryGetValue(WebBodyFormatMessageProperty.Name, out format) && ((WebBodyFormatMessageProperty)format).Format == WebContentFormat.Json;
                using (var reader = message.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement();
                    while (reader.IsStartElement())
                    {
                        var part = _request.Body.Parts.FirstOrDefault(p => p.Name == reader.LocalName);
                        if (part == null)
                        {
                            reader.Skip();
                            continue;
                        }
                        parameters[part.Index] = (json ? new DataContractJsonSerializer(part.Type) : (XmlObjectSerializer)new DataContractSerializer(part.Type)).ReadObject(reader, false);
                    }
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Mono's selector takes the first operation whose template matches, whatever the HTTP
        /// method, and the empty template also matches a URL with a query. This one takes, among
        /// the operations of the request's method, the most specific match: all the template's
        /// query parameters present, then the fewest path variables, then the most query parameters.
        /// </summary>
        private class OperationSelector : WebHttpDispatchOperationSelector
        {
            private readonly Uri _baseAddress;
            private readonly List<Tuple<UriTemplate, string, string, string[]>> _operations = new List<Tuple<UriTemplate, string, string, string[]>>();

            public OperationSelector(ServiceEndpoint endpoint)
                : base(endpoint)
            {
                _baseAddress = endpoint.Address.Uri;
                foreach (var operation in endpoint.Contract.Operations)
                {
                    var get = operation.Behaviors.Find<WebGetAttribute>();
                    var invoke = operation.Behaviors.Find<WebInvokeAttribute>();
                    var template = (get != null ? get.UriTemplate : invoke != null ? invoke.UriTemplate : null) ?? operation.Name;
                    var method = get != null ? "GET" : invoke != null && invoke.Method != null ? invoke.Method : "POST";
                    var query = template.IndexOf('?') < 0 ? new string[0]
                        : template.Substring(template.IndexOf('?') + 1).Split('&').Select(p => p.Split('=')[0]).ToArray();
                    _operations.Add(Tuple.Create(new UriTemplate(template), method, operation.Name, query));
                }
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                uriMatched = false;
                object property;
                if (message.Headers.To == null || !message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
                {
                    return base.SelectOperation(ref message, out uriMatched);
                }

                // .NET takes the base address without its trailing slash too; Mono's templates and
                // formatters match it only with the slash.
                var to = message.Headers.To;
                if (to.AbsolutePath == _baseAddress.AbsolutePath.TrimEnd('/'))
                {
                    message.Headers.To = new UriBuilder(to) { Path = to.AbsolutePath + "/" }.Uri;
                }

                var method = ((HttpRequestMessageProperty)property).Method;
                var selected = string.Empty;
                var best = int.MinValue;
                foreach (var operation in _operations)
                {
                    UriTemplateMatch match;
                    try
                    {
                        match = operation.Item1.Match(_baseAddress, message.Headers.To);
                    }
                    catch (Exception)
                    {
                        match = null;
                    }

                    if (match == null)
                    {
                        continue;
                    }

                    uriMatched = true;
                    var score = (operation.Item4.All(name => match.QueryParameters[name] != null) ? 10000 : 0)
                                - 100 * operation.Item1.PathSegmentVariableNames.Count + operation.Item4.Length;
                    if (string.Equals(method, operation.Item2, StringComparison.OrdinalIgnoreCase) && score > best)
                    {
                        best = score;
                        selected = operation.Item3;
                    }
                }

                return selected;
            }
        }
    }
}
#endif
