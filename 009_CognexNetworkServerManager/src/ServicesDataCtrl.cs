namespace Cognex.NetworkServer.Manager
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Xml.Serialization;
    using Cognex.NetworkServer.Configuration.Common;

    // The data control of the program's two services: the control service and OpenLDAP.
    // The service control here (stubs/System.ServiceProcess.ServiceController) has no start
    // mode, so ChangeStartMode keeps the start mode of each service in a file of its own.
    public class ServicesDataCtrl : RootDataCtrl
    {
        public const string CNSServiceName = "Cognex Network Server Service";
        public const string OpenLDAPServiceName = "OpenLDAP-slapd";

        private const string ConfigFileName = "ControlService.Services.config.xml";
        private const string StartModeFileName = "ControlService.Services.startmode";

        private static readonly TimeSpan MaxServiceStatusWait = TimeSpan.FromSeconds(30);

        static ServicesDataCtrl()
        {
            RegisterDataCtrl(typeof(ServicesDataCtrl), Create);
        }

        /// <summary>
        /// Empty on purpose. Calling it forces the static constructor and thus the registration.
        /// </summary>
        public static void Init()
        {
        }

        private static RootDataCtrl Create()
        {
            return new ServicesDataCtrl();
        }

        public string ConfigFilePath
        {
            get { return Path.Combine(CommonConfig.RootFolder, "service", ConfigFileName); }
        }

        /// <summary>
        /// Lines "service name|start mode".
        /// </summary>
        private string StartModeFilePath
        {
            get { return Path.Combine(CommonConfig.RootFolder, "service", StartModeFileName); }
        }

        /// <summary>
        /// Null when the file can't be read.
        /// </summary>
        public ServiceConfig DeserializeConfigFromFile(string configFile)
        {
            try
            {
                using (var stream = File.OpenRead(configFile))
                {
                    return (ServiceConfig)new XmlSerializer(typeof(ServiceConfig)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void WriteConfigFiles(ServiceConfig config, string configFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            using (var stream = File.Create(configFile))
            {
                new XmlSerializer(typeof(ServiceConfig)).Serialize(stream, config);
            }
        }

        public bool IsCNSServiceInstalled()
        {
            return IsInstalled(CNSServiceName);
        }

        public bool IsLdapServiceInstalled()
        {
            return IsInstalled(OpenLDAPServiceName);
        }

        public bool IsCNSServiceRunning()
        {
            return IsRunning(CNSServiceName);
        }

        public bool IsOpenLDAPServiceRunning()
        {
            return IsRunning(OpenLDAPServiceName);
        }

        /// <summary>
        /// False when the service did not reach Running.
        /// </summary>
        public bool StartCNSServer()
        {
            try
            {
                using (var service = new ServiceController(CNSServiceName))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                    }

                    service.WaitForStatus(ServiceControllerStatus.Running, MaxServiceStatusWait);
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry(EvtLogSource, string.Format("Failed to start the {0}:\n{1}", CNSServiceName, ex), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        public void StopCNSServer()
        {
            using (var service = new ServiceController(CNSServiceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }

                service.WaitForStatus(ServiceControllerStatus.Stopped, MaxServiceStatusWait);
            }
        }

        /// <summary>
        /// True when both services start automatically.
        /// </summary>
        public bool AreServicesSetToAuto()
        {
            string[] lines = File.Exists(StartModeFilePath) ? File.ReadAllLines(StartModeFilePath) : new string[0];
            return new[] { CNSServiceName, OpenLDAPServiceName }.All(name => lines.Contains(name + "|" + ServiceStartMode.Automatic));
        }

        /// <summary>
        /// A secondary (standby) server runs only OpenLDAP: its control service stays manual.
        /// </summary>
        public void ChangeStartMode(ServiceStartMode mode, bool isSecondary)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StartModeFilePath));
            File.WriteAllLines(StartModeFilePath, new[]
            {
                CNSServiceName + "|" + (isSecondary ? ServiceStartMode.Manual : mode),
                OpenLDAPServiceName + "|" + mode
            });
        }

        /// <summary>
        /// A service that isn't installed throws InvalidOperationException on Status.
        /// </summary>
        private static bool IsInstalled(string name)
        {
            try
            {
                using (var service = new ServiceController(name))
                {
                    return service.Status != 0;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private static bool IsRunning(string name)
        {
            using (var service = new ServiceController(name))
            {
                return service.Status == ServiceControllerStatus.Running;
            }
        }
    }
}
