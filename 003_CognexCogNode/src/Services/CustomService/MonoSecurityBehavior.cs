using System;
using System.IdentityModel.Selectors;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Web.Security;

namespace Cognex.CogNode.Services.CustomService
{
    /// <summary>
    /// Does under Mono what .NET does for a web service and Mono does not: Mono's WCF ignores HTTP
    /// Basic transport security (it neither asks for credentials nor calls the validator or the
    /// role provider), and Mono does not enforce declarative [PrincipalPermission] demands.
    /// With a validator, a call without valid Basic credentials is answered 401 and the operation
    /// does not run; otherwise it runs with Thread.CurrentPrincipal set to the user, whose roles the
    /// role provider answers, as PrincipalPermissionMode.UseAspNetRoles does on .NET. The
    /// PrincipalPermission demands declared on the implementing method are then made.
    /// </summary>
    internal class MonoSecurityBehavior : IOperationBehavior
    {
        private readonly UserNamePasswordValidator _validator;
        private readonly RoleProvider _roleProvider;

        public static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The validator is only used when the binding asks for Basic credentials.
        /// </summary>
        public MonoSecurityBehavior(Binding binding, UserNamePasswordValidator validator, RoleProvider roleProvider)
        {
            var webBinding = binding as WebHttpBinding;
            if (webBinding != null && webBinding.Security.Mode != WebHttpSecurityMode.None
                && webBinding.Security.Transport.ClientCredentialType == HttpClientCredentialType.Basic)
            {
                _validator = validator;
            }
            _roleProvider = roleProvider;
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = new Invoker(dispatchOperation.Invoker, this, operationDescription);
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void Validate(OperationDescription operationDescription)
        {
        }

        /// <summary>
        /// Returns the user of the request's Basic credentials when the validator accepts them, else
        /// null. The credentials are decoded as ISO-8859-1, as HTTP.sys hands them to the validator.
        /// </summary>
        private string Authenticate()
        {
            var header = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            try
            {
                var credentials = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                var index = credentials.IndexOf(':');
                if (index < 0)
                {
                    return null;
                }
                var user = credentials.Substring(0, index);
                var password = credentials.Substring(index + 1);
                _validator.Validate(user, password);
                // A password the validator lets through blank is an anonymous call: it runs as
                // nobody, so the role provider gives it no user's roles.
                return string.IsNullOrWhiteSpace(password) ? string.Empty : user;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The union of the method's declared PrincipalPermission demands, or null when it has
        /// none. The declarations are read from the assembly's metadata, since reflection does not
        /// return security attributes.
        /// </summary>
        private static IPermission ReadDemand(MethodInfo method)
        {
            if ((method.Attributes & MethodAttributes.HasSecurity) == 0)
            {
                return null;
            }

            IPermission demand = null;
            using (var stream = File.OpenRead(method.Module.Assembly.Location))
            using (var peReader = new PEReader(stream))
            {
                var reader = peReader.GetMetadataReader();
                var handle = (MethodDefinitionHandle)MetadataTokens.EntityHandle(method.MetadataToken);
                foreach (var attributeHandle in reader.GetMethodDefinition(handle).GetDeclarativeSecurityAttributes())
                {
                    var attribute = reader.GetDeclarativeSecurityAttribute(attributeHandle);
                    if (attribute.Action != DeclarativeSecurityAction.Demand)
                    {
                        continue;
                    }

                    // Permission set blob (ECMA-335 II.23.1.3): '.', count, then per attribute its
                    // type name and its named properties.
                    var blob = reader.GetBlobReader(attribute.PermissionSet);
                    if (blob.ReadByte() != '.')
                    {
                        throw new SecurityException("Unsupported permission set on " + method.Name);
                    }
                    var count = blob.ReadCompressedInteger();
                    for (var i = 0; i < count; i++)
                    {
                        var typeName = blob.ReadSerializedString();
                        var length = blob.ReadCompressedInteger();
                        var next = blob.Offset + length;
                        if (!typeName.StartsWith(typeof(PrincipalPermissionAttribute).FullName + ","))
                        {
                            blob.Offset = next;
                            continue;
                        }

                        var permissionAttribute = new PrincipalPermissionAttribute(SecurityAction.Demand);
                        var properties = blob.ReadCompressedInteger();
                        for (var j = 0; j < properties; j++)
                        {
                            blob.ReadByte();
                            var type = (SerializationTypeCode)blob.ReadByte();
                            var name = blob.ReadSerializedString();
                            object value;
                            if (type == SerializationTypeCode.String)
                            {
                                value = blob.ReadSerializedString();
                            }
                            else if (type == SerializationTypeCode.Boolean)
                            {
                                value = blob.ReadBoolean();
                            }
                            else
                            {
                                throw new SecurityException("Unsupported PrincipalPermission value on " + method.Name);
                            }
                            typeof(PrincipalPermissionAttribute).GetProperty(name).SetValue(permissionAttribute, value, null);
                        }

                        // Several PrincipalPermission demands on one method pass when any one does.
                        var permission = permissionAttribute.CreatePermission();
                        demand = demand == null ? permission : demand.Union(permission);
                    }
                }
            }
            return demand;
        }

        private class Invoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;
            private readonly MonoSecurityBehavior _owner;
            private readonly OperationDescription _operation;
            private readonly object _demandLock = new object();
            private bool _demandRead;
            private IPermission _demand;

            public Invoker(IOperationInvoker inner, MonoSecurityBehavior owner, OperationDescription operation)
            {
                _inner = inner;
                _owner = owner;
                _operation = operation;
            }

            public bool IsSynchronous
            {
                get { return _inner.IsSynchronous; }
            }

            public object[] AllocateInputs()
            {
                return _inner.AllocateInputs();
            }

            /// <summary>
            /// The demand of the service object's method that implements this operation.
            /// </summary>
            private IPermission GetDemand(object instance)
            {
                lock (_demandLock)
                {
                    if (!_demandRead)
                    {
                        var map = instance.GetType().GetInterfaceMap(_operation.SyncMethod.DeclaringType);
                        var index = Array.IndexOf(map.InterfaceMethods, _operation.SyncMethod);
                        _demand = ReadDemand(map.TargetMethods[index]);
                        _demandRead = true;
                    }
                    return _demand;
                }
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var previous = Thread.CurrentPrincipal;
                if (_owner._validator != null)
                {
                    var user = _owner.Authenticate();
                    if (user == null)
                    {
                        var response = WebOperationContext.Current.OutgoingResponse;
                        response.StatusCode = HttpStatusCode.Unauthorized;
                        response.Headers[HttpResponseHeader.WwwAuthenticate] = "Basic realm=\"\"";
                        outputs = new object[0];
                        return null;
                    }
                    Thread.CurrentPrincipal = new RoleProviderPrincipal(new GenericIdentity(user, "Basic"), _owner._roleProvider);
                }

                // The principal is the invoking thread's only for this call; pool threads are reused.
                try
                {
                    var demand = GetDemand(instance);
                    if (demand != null)
                    {
                        try
                        {
                            demand.Demand();
                        }
                        catch (SecurityException)
                        {
                            // Answered here: Mono turns a SecurityException or FaultException thrown
                            // from an invoker into a fault that kills the process when it is written.
                            var response = WebOperationContext.Current.OutgoingResponse;
                            response.StatusCode = HttpStatusCode.Forbidden;
                            response.StatusDescription = "Access is denied.";
                            outputs = new object[0];
                            return null;
                        }
                    }
                    return _inner.Invoke(instance, inputs, out outputs);
                }
                finally
                {
                    Thread.CurrentPrincipal = previous;
                }
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                return _inner.InvokeBegin(instance, inputs, callback, state);
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                return _inner.InvokeEnd(instance, out outputs, result);
            }
        }

        private class RoleProviderPrincipal : IPrincipal
        {
            private readonly RoleProvider _roleProvider;

            public RoleProviderPrincipal(IIdentity identity, RoleProvider roleProvider)
            {
                Identity = identity;
                _roleProvider = roleProvider;
            }

            public IIdentity Identity { get; private set; }

            public bool IsInRole(string role)
            {
                return _roleProvider != null && _roleProvider.IsUserInRole(Identity.Name, role);
            }
        }
    }
}
