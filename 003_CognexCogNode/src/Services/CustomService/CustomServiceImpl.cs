/*
 * Hosts a service object through the generic host base and exposes one endpoint for a given
 * contract type and binding. Depending on which constructor was used, the endpoint address is
 * either a name appended to the node's Uri or a complete Uri. An endpoint behavior stored by
 * AddServiceBehavior is attached when AddEndPoints runs, so it only takes effect if it is set
 * before that call.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Cognex.CogNode.Services.CustomService
{
    internal class CustomServiceImpl<HostedService> : CogGenericServiceHost<HostedService> where HostedService : class
    {
        private readonly Type _serviceInterfaceType;
        private readonly Uri _endPointAddress;
        private readonly string _endPointName;

        public CustomServiceImpl(HostedService service, Type serviceInterfaceType, Binding binding, string endPointName)
            : base(service)
        {
            _serviceInterfaceType = serviceInterfaceType;
            _binding = binding;
            _endPointName = endPointName;
        }

        public CustomServiceImpl(HostedService service, Type serviceInterfaceType, Binding binding, Uri endPointAddress)
            : base(service)
        {
            _serviceInterfaceType = serviceInterfaceType;
            _binding = binding;
            _endPointAddress = endPointAddress;
        }

        protected override void AddEndPoints()
        {
            // A non-null name takes precedence; for example, node Uri U and name "Jobs" give U +
            // "/Jobs".
            string endPointLocation = _endPointName != null 
                ? _cogNodeInfo.Uri + @"/" + _endPointName
                : _endPointAddress.ToString();    
    
            _serviceHost.AddServiceEndpoint(_serviceInterfaceType, _binding, endPointLocation);
            if (_customBehavior != null)
            {
                // Index 0 assumes the endpoint just added is the first one in the description.
                _serviceHost.Description.Endpoints[0].Behaviors.Add(_customBehavior);
            }
        }
    
        private IEndpointBehavior _customBehavior;
    
        public void AddServiceBehavior(IEndpointBehavior behavior)
        {
            // Only the last behavior passed in is kept.
            _customBehavior = behavior;
        }
    }
}
