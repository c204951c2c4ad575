#if !SILVERLIGHT
namespace ServiceBase.ConnectionLayer
{
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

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
    }
}
#endif
