using System;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web.Security;
using Cognex.CogNode.Data;

namespace Cognex.CogNode.Services
{
    /// <summary>
    /// One WCF host for one service object. The node hands over its info before Start; Start adds
    /// the endpoints, which are built from that info, and opens the host.
    /// </summary>
    internal abstract class CogBaseServiceHost<ServiceType> : IService
        where ServiceType : class
    {
        protected readonly ServiceType _service;
        protected ServiceHost _serviceHost;
        protected Binding _binding;
        protected CogNodeInfo _cogNodeInfo;

        protected CogBaseServiceHost(ServiceType service)
        {
            _service = service;
        }

        public CogNodeInfo Info
        {
            set { _cogNodeInfo = value; }
        }

        protected abstract void AddEndPoints();

        public virtual void Start()
        {
            AddEndPoints();
            _serviceHost.Open();
        }

        public void Stop()
        {
            // A host that failed to open is faulted and can only be aborted.
            if (_serviceHost.State == CommunicationState.Faulted)
            {
                _serviceHost.Abort();
            }
            else
            {
                _serviceHost.Close();
            }
        }
    }

    internal abstract class CogWebServiceHost<ServiceType> : CogBaseServiceHost<ServiceType>
        where ServiceType : class
    {
        protected CogWebServiceHost(ServiceType service)
            : base(service)
        {
            _serviceHost = new WebServiceHost(_service);
            // Single instance mode is required to host a given object instance. Without it, WCF
            // rejects the instance-based constructor unless the attribute is set.
            _serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            // Web hosts always use WebHttpBinding.
            _binding = new System.ServiceModel.WebHttpBinding();
            _nodeBinding = (WebHttpBinding)_binding;
        }

        private readonly WebHttpBinding _nodeBinding;

        public override void Start()
        {
            // Only the binding made above follows the node's ssl flag; a binding handed in by the
            // caller keeps its own security. It is made anew, since Mono picks a web binding's
            // transport (http or https) when the binding is constructed.
            if (_binding == _nodeBinding && _cogNodeInfo.Ssl)
            {
                _binding = new WebHttpBinding(WebHttpSecurityMode.Transport);
            }
            base.Start();
        }
    }

    internal abstract class CogGenericServiceHost<ServiceType> : CogBaseServiceHost<ServiceType>
        where ServiceType : class
    {
        protected CogGenericServiceHost(ServiceType service)
            : base(service)
        {
             _serviceHost = new System.ServiceModel.ServiceHost(_service);
            // Same single instance requirement as the web host above.
            _serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
        }
    }
}
