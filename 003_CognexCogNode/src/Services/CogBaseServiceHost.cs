using System;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web.Security;

namespace Cognex.CogNode.Services
{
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
