/*
 * Hosts a service object as a web service at the node's Uri plus an endpoint name. One constructor
 * can also switch the host to custom user name and password validation and to ASP.NET role-based
 * authorization. AddEndPoints adds the single endpoint; under Mono it also wraps the binding,
 * attaches a security behavior to each operation, and rewrites GET templates. Endpoint behaviors
 * are stored until AddEndPoints runs, while service behaviors go into the host description at
 * once.
 */
using System;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Web.Security;

namespace Cognex.CogNode.Services.CustomService
{
    internal class CustomWebServiceImpl<HostedService> : CogWebServiceHost<HostedService> where HostedService : class
    {
        private readonly Type _serviceInterfaceType;
        private readonly string _endPointName;
        private readonly UserNamePasswordValidator _validator;
        private readonly RoleProvider _roleProvider;

        public CustomWebServiceImpl(HostedService service, Type serviceInterfaceType, Binding binding, string endPointName, UserNamePasswordValidator validator, RoleProvider roleProvider)
            : base(service)
        {
            _serviceInterfaceType = serviceInterfaceType;
            _binding = binding;
            _endPointName = endPointName;
            _validator = validator;
            _roleProvider = roleProvider;

            // With a null validator the host's default validation mode is left unchanged.
            if (validator != null)
            {
                _serviceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                _serviceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = validator;
            }

            // With a null role provider the host's principal permission mode is left unchanged.
            if (roleProvider != null)
            {
                _serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.UseAspNetRoles;
                _serviceHost.Authorization.RoleProvider = roleProvider;
            }
        }

        /// <summary>
        /// This constructor sets neither a validator nor a role provider, so under Mono the
        /// security behavior receives null for both.
        /// </summary>
        public CustomWebServiceImpl(HostedService service, Type serviceInterfaceType, Binding binding, string endPointName)
            : base(service)
        {
            _serviceInterfaceType = serviceInterfaceType;
            _binding = binding;
            _endPointName = endPointName;
        }

        protected override void AddEndPoints()
        {
            // The endpoint uses the wrapped binding, but MonoSecurityBehavior below is given the
            // unwrapped _binding.
            var binding = MonoSecurityBehavior.IsMono ? MonoWebEncodingBindingElement.Wrap(_binding) : _binding;
            var endPoint = _serviceHost.AddServiceEndpoint(_serviceInterfaceType, binding, _cogNodeInfo.Uri + @"/" + _endPointName);
            // Under Mono the validator, the role provider and PrincipalPermission demands only work
            // through this behavior.
            if (MonoSecurityBehavior.IsMono)
            {
                foreach (var operation in endPoint.Contract.Operations)
                {
                    operation.Behaviors.Add(new MonoSecurityBehavior(_binding, _validator, _roleProvider));
                    // Mono matches a template's literal path with the request's escaped path: a
                    // space is matched only as %20.
                    var get = operation.Behaviors.Find<WebGetAttribute>();
                    if (get != null && get.UriTemplate != null)
                    {
                        // For example, a template "items/all files" becomes "items/all%20files".
                        get.UriTemplate = get.UriTemplate.Replace(" ", "%20");
                    }
                }
            }
            if (_customEndPointBehavior != null)
            {
                // Index 0 assumes the endpoint added above is the first one in the description.
                _serviceHost.Description.Endpoints[0].Behaviors.Add(_customEndPointBehavior);
            }
        }

        private IEndpointBehavior _customEndPointBehavior;

        public void AddServiceBehavior(IEndpointBehavior behavior)
        {
            _customEndPointBehavior = behavior;
        }

        public void AddServiceBehavior(IServiceBehavior behavior)
        {
            // Unlike the endpoint overload, this adds the behavior immediately, and every call
            // adds another one.
            _serviceHost.Description.Behaviors.Add(behavior);
        }
    }
}
