/*
 * Hosts the control service's web endpoints. Start takes a factory whose proxies implement each
 * service contract and configures the shared bindings. It then creates three nodes (a main node on
 * the secure port, a management node on the unsecure port and a certificate-installation node on
 * its own port), mounts the services onto them and starts them. The factory must be stored before
 * anything else, because Config, ServiceConfig and InitializeConfig all read through it. The
 * bindings, error handler, web behavior, validator and role provider are single static instances
 * shared by every service that is given them. Stop stops and clears the nodes and the audit
 * sender, and InitializeConfig restarts the audit sender from the current configuration.
 */
using Cognex.CogNode.Configuration;
using Cognex.CogNode;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.CertificateDetection;
using Cognex.NetworkServer.ControlService.Application.CertificateInstallation;
using Cognex.NetworkServer.ControlService.Application.ConnectionLayer;
using Cognex.NetworkServer.ControlService.Application.ExceptionHandling;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.Configuration.Common;
using Cognex.NetworkServer.ServiceBase.Internal;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using ControlServiceConfig = Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig;
using ControlServicePasswords = Cognex.NetworkServer.ServiceBase.Internal.ControlServicePasswords;
using LDAPConnectionConfig = Cognex.NetworkServer.ServiceBase.Internal.LDAPConnectionConfig;
using SessionManager = Cognex.NetworkServer.ControlService.Application.Security.SessionManager;
using SolutionConfiguration = Cognex.NetworkServer.ServiceBase.Internal.SolutionConfiguration;
using CommonConfig = Cognex.NetworkServer.Configuration.Common.CommonConfig;
using ServerMessageInspector = Cognex.NetworkServer.ControlService.Application.ConnectionLayer.ServerMessageInspector;
using Services = Cognex.CogNode.Services;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Cognex.NetworkServer.ControlService.Application
{
    /// <summary>
    /// All state here is static, so Start and Stop act on one shared set of nodes and services per
    /// application domain.
    /// </summary>
    public static class ControlServiceApplication
    {
        /// <summary>
        /// The company of the service.
        /// </summary>
        public const string Company = "Cognex";

        /// <summary>
        /// The product of the service.
        /// </summary>
        public const string Product = "Cognex Network Server";

        /// <summary>
        /// The description of the service.
        /// </summary>
        public const string ServiceDescription = "Cognex Network Server Control Service";

        /// <summary>
        /// The event log name of the service.
        /// </summary>
        public const string EventLogName = "Cognex Network Service";

        /// <summary>
        /// Web Http binding selected for Secure HTTPS communications (Mono takes the scheme from
        /// the security mode the binding is constructed with).
        /// </summary>
        private static readonly WebHttpBinding SecureBinding = SolutionConfiguration.HTTPS ? new WebHttpBinding(WebHttpSecurityMode.Transport) : new WebHttpBinding();

        /// <summary>
        /// Web Http binding selected for unSecure communications
        /// </summary>
        private static readonly WebHttpBinding LicenseBinding = SolutionConfiguration.HTTPS ? new WebHttpBinding(WebHttpSecurityMode.Transport) : new WebHttpBinding();

        /// <summary>
        /// The service handler that translates exceptions from strongly typed service faults.
        /// </summary>
        private static readonly IServiceBehavior ErrorHandler = new CDSErrorHandler();

        /// <summary>
        /// This one inspector instance is handed to CustomWebHttpBehavior, so every service that
        /// receives that behavior in Start shares it.
        /// </summary>
        private static readonly IDispatchMessageInspector SessionCreator = new ServerMessageInspector();
        private static readonly IEndpointBehavior CustomWebHttpBehavior = new global::ServiceBase.ConnectionLayer.CustomWebHttpBehavior(SessionCreator);

        /// <summary>
        /// Basic Http binding selected for Cross Domain communications
        /// </summary>
        private static readonly BasicHttpBinding CrossDomainBinding = new BasicHttpBinding();

        /// <summary>
        /// Role provider
        /// </summary>
        private static readonly RoleProvider RoleProvider = new RoleProvider();

        /// <summary>
        /// Validator provider
        /// </summary>
        private static readonly Validator Validator = new Validator();

        /// <summary>
        /// Assigned only by Start; Config and ServiceConfig dereference it, so reading them, or
        /// calling InitializeConfig or CheckPassword, before Start throws a NullReferenceException.
        /// </summary>
        private static IControlServiceFactory _serviceFactory;
        /// <summary>
        /// The three node fields are created in Start and reset to null by Stop, which is how Stop
        /// decides whether a node still needs stopping.
        /// </summary>
        private static Cognex.CogNode.CogNode _mainNode;
        private static Cognex.CogNode.CogNode _manageNode;
        private static Cognex.CogNode.CogNode _certInstallNode;
        /// <summary>
        /// These fields hold the services that Start mounts; each call to Start reassigns them with
        /// new instances.
        /// </summary>
        private static Services.SilverlightService _silverlightService;
        private static Services.CustomWebService<ISession> _sessionProvider;
        private static Services.CustomWebService<IUsers> _usersService;
        private static Services.CustomWebService<ILocalUsers> _localUsersService;
        private static Services.CustomWebService<IPrivileges> _privilegesService;
        private static Services.CustomWebService<IUserLevels> _userLevelsService;
        private static Services.CustomWebService<IProducts> _productsService;
        private static Services.CustomWebService<IDeviceGroups> _deviceGroupsService;
        private static Services.CustomWebService<IDevicesSecure> _devicesService;
        private static Services.CustomWebService<IDevices> _devicesUnSecureService;
        private static Services.CustomWebService<IServiceConfigurator> _configuratorService;
        private static Services.CustomWebService<ISecurity> _securityService;
        private static Services.CustomWebService<IUserImporter> _userImporter;
        private static Services.FileService _help;
        private static Services.CustomWebService<ICertificateDetectionResponder> _certificateResponder;
        /// <summary>
        /// The version of the solution
        /// </summary>
        public static Version Version
        {
            get
            {
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Revision);
            }
        }

        /// <summary>
        /// The start time of the manager.
        /// </summary>
        public static DateTime StartTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// The LDAP configuration; a default one if there is no configuration.
        /// </summary>
        public static LDAPConnectionConfig Config => _serviceFactory.Configurator.GetLDAPConfig();

        /// <summary>
        /// It retrieves the ServiceConfig
        /// </summary>
        public static ControlServiceConfig ServiceConfig => _serviceFactory.DirectoryRoot.GetServiceConfig();

        /// <summary>
        /// Starts the control service by mounting its services on the nodes and starting the nodes.
        /// </summary>
        public static void Start(IControlServiceFactory factory)
        {
            // Must come first: InitializeConfig, Config and ServiceConfig below all go through the
            // stored factory.
            _serviceFactory = factory;
            // Each Start adds the handler and Stop removes it, so calling Start twice without Stop
            // would log every unhandled exception twice.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The session manager is given the users and user levels before any service is mounted
            // on a node.
            SessionManager.Initialize(_serviceFactory.Users, _serviceFactory.UserLevels, "CognexNetworkServer");

            // Reads ServiceConfig through the factory just stored, then stops the audit sender and
            // restarts it if auditing is enabled.
            InitializeConfig();

            // set Security context
            SecureBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            // TransportCredentialOnly sends Basic credentials over plain HTTP without transport
            // protection; the HTTPS branch below replaces it with Transport.
            SecureBinding.Security.Mode = WebHttpSecurityMode.TransportCredentialOnly;

            // Only the secure, license and cross-domain bindings change here; the fresh
            // WebHttpBinding instances created later for other services keep their default
            // security.
            if (SolutionConfiguration.HTTPS)
            {
                SecureBinding.Security.Mode = WebHttpSecurityMode.Transport;
                LicenseBinding.Security.Mode = WebHttpSecurityMode.Transport;
                CrossDomainBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            }

            // The nodes take the machine's first IPv4 address unless SECURITY_NODE_ADDRESS names
            // one: Mono's HttpListener listens on that one address only.
            var nodeAddress = Environment.GetEnvironmentVariable("SECURITY_NODE_ADDRESS");

            // Only the main node receives the HTTPS flag; the other two are always created with
            // false. Convert.ToUInt16 throws if a configured port falls outside 0 to 65535.
            _mainNode = new Cognex.CogNode.CogNode(SolutionConfiguration.ServiceName, Version, ServiceDescription, Convert.ToUInt16(SolutionConfiguration.SecurePort), nodeAddress, SolutionConfiguration.HTTPS, true);
            _manageNode = new Cognex.CogNode.CogNode(SolutionConfiguration.UnSecureServiceName, Version, ServiceDescription, Convert.ToUInt16(SolutionConfiguration.UnSecurePort), nodeAddress, false, true);
            // The certificate-installation node has its own port, so it can be reached while the
            // other two nodes are running.
            _certInstallNode = new Cognex.CogNode.CogNode("cert-install", Version, ServiceDescription, Convert.ToUInt16(SolutionConfiguration.UnSecurePortForCertInstall), nodeAddress, false, true);

            // mount Certificate Installation Host
            var certService = new Services.CustomWebService<ICertificateInstallationHost>(new CertificateInstallationHost(), typeof(ICertificateInstallationHost), new WebHttpBinding(), string.Empty);
            // Mounted with an empty name, a plain binding and no validator or role provider, so it
            // has no Basic credential check.
            _certInstallNode += certService;

            // The responder sits on the main node under the name "CertificateResponder", uses
            // LicenseBinding and has no validator or role provider.
            _certificateResponder = new Services.CustomWebService<ICertificateDetectionResponder>(new CertificateDetectionResponder(), typeof(ICertificateDetectionResponder), LicenseBinding, "CertificateResponder");
            _mainNode += _certificateResponder;

            // create and Mount the session service
            _sessionProvider = new Services.CustomWebService<ISession>(
                new SessionProvider(),
                typeof(ISession),
                SecureBinding, "Session", Validator, RoleProvider);


            // Unlike the proxy services below, the session service is mounted without the error
            // handler and the web behavior.
            _mainNode += _sessionProvider;

            // Config calls GetLDAPConfig on the configurator here; the certificate detection host
            // exists on the management node only when directory services are enabled.
            if (Config.EnableDirectoryServices)
            {
                // mount Certificate Detection Host
                var certDetectService = new Services.CustomWebService<ICertificateDetectionHost>(new CertificateDetectionHost(), typeof(ICertificateDetectionHost), new WebHttpBinding(), string.Empty);
                _manageNode += certDetectService;
            }
            // mount the Users service.
            _usersService = new Services.CustomWebService<IUsers>(
                                        factory.UsersProxy,
                                        typeof(IUsers),
                                        SecureBinding, "Users",
                                        Validator, RoleProvider);
            // Every proxy-backed service below gets the same two behaviors in this order: the
            // shared ErrorHandler, then the shared CustomWebHttpBehavior that carries
            // SessionCreator.
            _usersService.AddServiceBehavior(ErrorHandler);
            _usersService.AddServiceBehavior(CustomWebHttpBehavior);

            // Mounted on the main node with SecureBinding, Validator and RoleProvider, like the
            // other proxy services except the unsecure Devices service.
            _mainNode += _usersService;

            // mount the LocalUsers service.
            _localUsersService = new Services.CustomWebService<ILocalUsers>(
                                        factory.LocalUsersProxy,
                                        typeof(ILocalUsers),
                                        SecureBinding, "LocalUsers",
                                        Validator, RoleProvider);
            _localUsersService.AddServiceBehavior(ErrorHandler);
            _localUsersService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _localUsersService;

            // mount the Privileges service.
            _privilegesService = new Services.CustomWebService<IPrivileges>(
                                        factory.PrivilegesProxy,
                                        typeof(IPrivileges),
                                        SecureBinding, "Privileges",
                                        Validator, RoleProvider);
            _privilegesService.AddServiceBehavior(ErrorHandler);
            _privilegesService.AddServiceBehavior(CustomWebHttpBehavior);

            // The privileges, user levels, products, device groups and devices services repeat the
            // same pattern, each under its own name on the main node.
            _mainNode += _privilegesService;

            // mount the UserLevels service.
            _userLevelsService = new Services.CustomWebService<IUserLevels>(
                                        factory.UserLevelsProxy,
                                        typeof(IUserLevels),
                                        SecureBinding, "UserLevels",
                                        Validator, RoleProvider);
            _userLevelsService.AddServiceBehavior(ErrorHandler);
            _userLevelsService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _userLevelsService;

            // mount the Products service.
            _productsService = new Services.CustomWebService<IProducts>(
                                        factory.ProductsProxy,
                                        typeof(IProducts),
                                        SecureBinding, "Products",
                                        Validator, RoleProvider);
            _productsService.AddServiceBehavior(ErrorHandler);
            _productsService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _productsService;

            // mount the DeviceGroups service.
            _deviceGroupsService = new Services.CustomWebService<IDeviceGroups>(
                                        factory.DeviceGroupsProxy,
                                        typeof(IDeviceGroups),
                                        SecureBinding, "DeviceGroups",
                                        Validator, RoleProvider);
            _deviceGroupsService.AddServiceBehavior(ErrorHandler);
            _deviceGroupsService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _deviceGroupsService;

            // mount the Devices service.
            _devicesService = new Services.CustomWebService<IDevicesSecure>(
                                        factory.DevicesProxy,
                                        typeof(IDevicesSecure),
                                        SecureBinding, "Devices",
                                        Validator, RoleProvider);
            _devicesService.AddServiceBehavior(ErrorHandler);
            _devicesService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _devicesService;

            // mount the Device Manager unsecure service.
            _devicesUnSecureService = new Services.CustomWebService<IDevices>(
                                        factory.DeviceManagerProxy,
                                        typeof(IDevices),
                                        new WebHttpBinding(), "Devices",
                                        Validator, RoleProvider);
            // This second "Devices" service uses a new default WebHttpBinding and goes onto the
            // management node, so the name does not clash with the secure one on the main node's
            // port.
            _devicesUnSecureService.AddServiceBehavior(ErrorHandler);
            _devicesUnSecureService.AddServiceBehavior(CustomWebHttpBehavior);

            // The factory's DeviceManagerProxy, not DevicesProxy, backs this endpoint.
            _manageNode += _devicesUnSecureService;

            // mount the Device Configurator service.
            _configuratorService = new Services.CustomWebService<IServiceConfigurator>(
                                        factory.ServiceConfiguratorProxy,
                                        typeof(IServiceConfigurator),
                                        SecureBinding, "ServiceConfigurator",
                                        Validator, RoleProvider);
            _configuratorService.AddServiceBehavior(ErrorHandler);
            _configuratorService.AddServiceBehavior(CustomWebHttpBehavior);

            _mainNode += _configuratorService;

            // mount the Security service.
            _securityService = new Services.CustomWebService<ISecurity>(
                                        factory.SecurityProxy,
                                        typeof(ISecurity),
                                        SecureBinding, "Security",
                                        Validator, RoleProvider);
            _securityService.AddServiceBehavior(ErrorHandler);
            _securityService.AddServiceBehavior(CustomWebHttpBehavior);

            // The security service follows the same secure pattern as the users service, under the
            // name "Security".
            _mainNode += _securityService;

            // mount the User Import service.
            _userImporter = new Services.CustomWebService<IUserImporter>(
                                        factory.UserImporterProxy,
                                        typeof(IUserImporter),
                                        SecureBinding, "UserImport",
                                        Validator, RoleProvider);
            _userImporter.AddServiceBehavior(ErrorHandler);
            _userImporter.AddServiceBehavior(CustomWebHttpBehavior);

            // This is the last contract service on the main node; only the client application and
            // the help files follow.
            _mainNode += _userImporter;

            //add additional ContentTypes
            ConfigurationManager.FileHost.UserContentTypes.Add("css", "text/css");
            // Registers extensions with their MIME types on the shared file host; png is mapped to
            // image/x-png.
            ConfigurationManager.FileHost.UserContentTypes.Add("xml", "application/xml");
            ConfigurationManager.FileHost.UserContentTypes.Add("bmp", "image/x-ms-bmp");
            ConfigurationManager.FileHost.UserContentTypes.Add("gif", "image/gif");
            ConfigurationManager.FileHost.UserContentTypes.Add("jpg", "image/jpeg");
            ConfigurationManager.FileHost.UserContentTypes.Add("png", "image/x-png");

            // The administrator client: index.html of the current folder loads its .xap from there.
            _silverlightService = new Services.SilverlightService("Administrator", "Administrator.Client.App", "Cognex.NetworkServer.Administrator.Client", ".");
            // Mounted on the main node, so the client application is served on the secure port
            // together with the services.
            _mainNode += _silverlightService;

            _help = new Services.FileService();
            try
            {
                // If Mount throws, the following += is skipped, so the main node starts without
                // Help while the failure is logged and startup continues.
                _help.Mount("Help");

                _mainNode += _help;
            }
            catch (Exception e)
            {
                // EventLogName is passed as the event source of the entry, and the full exception
                // text is included.
                EventLog.WriteEntry(EventLogName, string.Format("Error mounting Help during Service startup:\n{0}", e), EventLogEntryType.Error);
            }

            // StartTime is only set while it still holds MinValue, so after Stop and a new Start
            // it keeps the time of the first start.
            if (StartTime.Equals(DateTime.MinValue))
            {
                StartTime = DateTime.Now;
            }

            // The nodes are started only after every service has been mounted, main node first,
            // then the management and certificate-installation nodes.
            _mainNode.Start();
            _manageNode.Start();
            _certInstallNode.Start();
        }

        /// <summary>
        /// The root folder.
        /// </summary>
        /// <returns>Path as a string</returns>
        public static string GetRootFolder()
        {
            // Returns the common configuration's root folder directly; nothing here depends on
            // Start.
            return CommonConfig.RootFolder;
        }

        /// <summary>
        /// Checks the password against the configured password policy.
        /// </summary>
        /// <param name="password">admin password</param>
        public static void CheckPassword(string password)
        {
            // ServiceConfig is read fresh on every call, so a changed complexity level or required
            // length applies to the next check.
            ControlServiceConfig controlServiceConfig = ControlServiceApplication.ServiceConfig;
            ControlServicePasswords.PasswordMeetsComplexityLevel(password, controlServiceConfig.PasswordRequiredComplexity, controlServiceConfig.PasswordRequiredLength);
        }

        /// <summary>
        /// Stops the control service by stopping the nodes and the audit message sender.
        /// </summary>
        public static void Stop()
        {
            // Unsubscribes the handler that Start added, keeping the two calls paired.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            // The null checks let Stop run before Start or twice in a row without touching a
            // missing node.
            if (_mainNode != null)
            {
                _mainNode.Stop();
                _mainNode = null;
            }

            if (_manageNode != null)
            {
                _manageNode.Stop();
                _manageNode = null;
            }

            if (_certInstallNode != null)
            {
                _certInstallNode.Stop();
                _certInstallNode = null;
            }

            // The audit sender is stopped unconditionally, even when auditing was never enabled.
            AuditMsgSender.Stop();
        }

        /// <summary>
        /// Public so it can be called again after the configuration changes; each call applies the
        /// current audit settings.
        /// </summary>
        public static void InitializeConfig()
        {
            ControlServiceConfig controlServiceConfig = ControlServiceApplication.ServiceConfig;

            // Stopping first means a call with auditing switched off leaves the sender stopped,
            // and a call with it on restarts it with the current host and port.
            AuditMsgSender.Stop();
            if (controlServiceConfig.AuditClientEnabled)
            {
                AuditMsgSender.Start(controlServiceConfig.AuditServerHost, controlServiceConfig.AuditServerPort);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, and ToString still works when it is not an
            // Exception.
            EventLog.WriteEntry(EventLogName, e.ExceptionObject.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Check if any instance of service is currently running
        /// </summary>
        /// <returns>True if a console process of the service is running.</returns>
        public static bool IsRunning()
        {
            // Matches by process name without the file extension; it returns true when any such
            // process exists, including the calling process if it carries that name.
            return Process.GetProcessesByName("Cognex.NetworkService.ControlService.Console").Any();
        }
    }
}
