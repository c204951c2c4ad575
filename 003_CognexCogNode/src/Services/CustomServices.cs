/*
 * Public wrappers let callers host their own service objects on a node without touching the
 * internal host classes. Each wrapper builds its internal implementation in the constructor,
 * forwards behavior registration to it, and hands it to the node through RegisterTo, which the
 * node's + operator calls. The plain variant takes an endpoint name or a full address. The web
 * variant takes an endpoint name and, optionally, a user-name validator and a role provider.
 */
using System;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Web.Security;

namespace Cognex.CogNode.Services
{
    /// <summary>
    /// User-callable wrapper classes for hosting user-defined services.
    /// </summary>
    /// <typeparam name="HostedServiceType">User-defined service</typeparam>
    public class CustomService<HostedServiceType> : IRegisterable
        where HostedServiceType : class
    {
        public CustomService(HostedServiceType serviceImpl, 
                             Type serviceInterfaceType,
                             Binding binding, 
                             string endPointName)
        {
            // The binding and interface type pass through unchanged to the implementation, which
            // the node starts later.
            _service = new CustomService.CustomServiceImpl<HostedServiceType>(serviceImpl, serviceInterfaceType, binding, endPointName);
        }

        public CustomService(HostedServiceType serviceImpl, 
                             Type serviceInterfaceType,
                             Binding binding, 
                             Uri endPointAddress)
        {
            _service = new CustomService.CustomServiceImpl<HostedServiceType>(serviceImpl, serviceInterfaceType, binding, endPointAddress);
        }

        public void RegisterTo(CogNode node)
        {
            // AddService sets the node info on the implementation before listing it; the node's
            // Start only opens services already listed, so registration must come first.
            node.AddService(_service);
        }

        public void AddServiceBehavior(IEndpointBehavior behavior)
        {
            // Forwarded to the implementation held since construction, so calling this before or
            // after RegisterTo reaches the same object.
            _service.AddServiceBehavior(behavior);
        }

        private readonly CustomService.CustomServiceImpl<HostedServiceType> _service;
    }

    public class CustomWebService<HostedServiceType> : IRegisterable
        where HostedServiceType : class
    {
        public CustomWebService(HostedServiceType serviceImpl, 
                                Type serviceInterfaceType,
                                Binding binding, 
                                string endPointName, 
                                UserNamePasswordValidator validator,
                                RoleProvider roleProvider)
        {
            // This overload hands a credential validator and role provider to the implementation;
            // the four-argument overload below passes neither.
            _service = new CustomService.CustomWebServiceImpl<HostedServiceType>(serviceImpl,
                                                                                      serviceInterfaceType,
                                                                                      binding, endPointName, validator, roleProvider);
        }

        public CustomWebService(HostedServiceType serviceImpl, 
                                Type serviceInterfaceType,
                                Binding binding, 
                                string endPointName)
        {
            _service = new CustomService.CustomWebServiceImpl<HostedServiceType>(serviceImpl, 
                                                                                      serviceInterfaceType, 
                                                                                      binding, endPointName);
        }

        public void RegisterTo(CogNode node)
        {
            node.AddService(_service);
        }

        public void AddServiceBehavior(IEndpointBehavior behavior)
        {
            _service.AddServiceBehavior(behavior);
        }

        /// <summary>
        /// Only the web wrapper accepts service-level behaviors; the plain wrapper forwards
        /// endpoint behaviors alone.
        /// </summary>
        public void AddServiceBehavior(IServiceBehavior behavior)
        {
            _service.AddServiceBehavior(behavior);
        }

        private readonly CustomService.CustomWebServiceImpl<HostedServiceType> _service;
    }
    
}
