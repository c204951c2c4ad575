/*
 * Manages a local LDAP server and this service's settings: it loads or creates the LDAP connection
 * settings XML, renders slapd.conf from an embedded template, points the server's registry
 * parameters at that file, and starts and stops the Windows service. SetConfig drives the main
 * sequence: fill defaults, stop the server if running, render and write slapd.conf, update the
 * registry, optionally start the server, then persist the XML. It also writes and restores
 * compressed backups through BackupManager and reads and writes the service settings through the
 * LDAP client. Every public operation reports its outcome through an event with status "OK" or the
 * exception message. The constructor configures the shared static LDAPConnectionFactory, so it
 * affects every connection the factory creates afterwards.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using System.Diagnostics;
using Cognex.NetworkServer.Manager;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using System.Security.Cryptography.X509Certificates;
using Cognex.NetworkServer.ControlService.Application.Audit;

namespace Cognex.NetworkServer.ControlService.Application
{
    /// <summary>
    /// Implements IServiceConfigurator. It holds the current LDAP settings in _config and shares
    /// them with LDAPConnectionFactory.
    /// </summary>
    public class ControlServiceConfigurator : IServiceConfigurator
    {
        private const string SlapdConf = "slapd.conf";
        private const string LDAPRegKey32 = @"SOFTWARE\OpenLDAP";
        private const string LDAPRegKey64 = @"SOFTWARE\Wow6432Node\OpenLDAP";
        private const string ParametersKeyName = "Parameters";
        private const string ConfigFileRegValueName = "ConfigFile";
        private const string InstallDirRegValueName = "InstallDir";
        private const string PathRegValueName = "Path";
        private const string UrlsRegValueName = "Urls";

        /// <summary>
        /// Placeholder tokens in the slapd.conf template that ConfigureLDAPService replaces with
        /// plain string replacement. Toggle tokens become "" to activate a template line or "#" to
        /// comment it out.
        /// </summary>
        private const string LDAPInstallDir = "@InstallDir";
        private const string CDSRootDir = "@CDSRootDir";
        private const string CDSDataDir = "@CDSDataDir";
        private const string LDAPSuffix = "@Suffix";
        private const string LDAPRootDN = "@RootDN";
        private const string LDAPTLSEnabled = "@TLSEnabled";
        private const string LDAPRemoteAuthEnabled = "@RemoteAuthEnabled";
        private const string LDAPRemoteAuthBindings = "@RemoteAuthBindings";
        /// <summary>
        /// Format for one remote authentication mapping line. For example, domain "corp", host
        /// "dc1" and port 636 render as "remoteauth_mapping corp dc1:636 " followed by a newline.
        /// </summary>
        private const string LDAPRemoteAuthMapping = "remoteauth_mapping {0} {1}:{2} \n";
        private const string LDAPRemoteAuthDefaultRealm = "@RemoteAuthDefaultRealm";
        private const string LDAPRemoteAuthCacertFile = "@RemoteAuthCacertFile";
        private const string LDAPRemoteAuthCacertDir = "@RemoteAuthCacertDir";
        private const string LDAPRemoteAuthRetries = "@RemoteAuthRetries";
        private const string LDAPRemoteAuthValidateCerts = "@RemoteAuthValidateCerts";

        private const string LDAPReplicationEnable = "@ReplicationEnable";
        private const string LDAPMasterEnable = "@MasterEnable";
        private const string LDAPSlaveEnable = "@SlaveEnable";
        private const string LDAPMasterServerAddress = "@MasterServerAddress";

        private const string LDAPComment = "#";
        private const string OpenLDAPServiceName = "OpenLDAP-slapd";
        /// <summary>
        /// Formats a timestamp with a literal ".zip" extension. The escaped letters are kept out of
        /// the format specifiers, and GetBackups and DeleteBackups find backups by this extension.
        /// </summary>
        private const string BackupFileNameFormat = @"yyyyMMdd-HHmmss.\z\i\p";
        private const string StatusOK = "OK";

        public const string LDAPconfigFileName = "ControlService.LDAP.config.xml";
        public const string DataDir = "data";
        public const string BackupDir = "backup";
        public const string ServiceDir = "service";
        public const string CertDir = "ssl";
        public const string CACertFile = "cacert.cer";

        public const string DefaultSuffix = "o=cognexRoot";

        /// <summary>
        /// Uses the "service" and "backup" subfolders of the application root folder.
        /// </summary>
        public ControlServiceConfigurator()
            : this(Path.Combine(ControlServiceApplication.GetRootFolder(), ServiceDir)
            , Path.Combine(ControlServiceApplication.GetRootFolder(), BackupDir))
        {
        }

        /// <summary>
        /// Builds the folder paths, makes sure both folders exist, and loads the LDAP settings. A
        /// missing or unreadable settings file is replaced with defaults and logged to the event
        /// log. The LDAP connection factory must be configured before the LDAPClient is created.
        /// </summary>
        public ControlServiceConfigurator(string serviceFolderDir, string backupFolderDir)
        {
            _backupFolderPath = backupFolderDir;

            _ldapConfigFilePath = Path.Combine(serviceFolderDir, LDAPconfigFileName);
            _certFolderPath = GetCertFolder();

            //ensure existence of directory structure
            Directory.CreateDirectory(_backupFolderPath);
            // CreateDirectory does nothing when the folder already exists and creates any missing
            // parent folders.
            Directory.CreateDirectory(serviceFolderDir); //creates root also

            _config = null;

            if (!File.Exists(_ldapConfigFilePath))
            {
                _config = CreateNewLdapConnection(_ldapConfigFilePath);
                EventLog.WriteEntry("Cognex Network Service", "LDAP connection configuration file missing, reseting to default");
            }
            else
            {
                // Returns null on any read or XML error, not only for a corrupt file, so every
                // such failure falls back to defaults.
                _config = DeserializeLDAPFromFile(_ldapConfigFilePath);

                if (_config == null)
                {
                    EventLog.WriteEntry("Cognex Network Service", "LDAP connection configuration file corrupted, reseting to default");
                    // Overwrites the unreadable file with a default configuration.
                    _config = CreateNewLdapConnection(_ldapConfigFilePath);
                }
            }

            _config.AltNames = NormalizeConfigAltNamesLineEndings(_config.AltNames);

            _backupManager = new BackupManager();

            // These are static settings, so they replace the values of any earlier instance and
            // apply to all pooled connections. EvaluateCert decides whether a server certificate
            // is accepted.
            LDAPConnectionFactory.Config = _config;
            LDAPConnectionFactory.UsePooling = true;
            LDAPConnectionFactory.VerifyServerCertificate = EvaluateCert;
            _ldapClient = new LDAPClient();
        }

        /// <summary>
        /// Returns the live _config instance rather than a copy, so a caller who changes it changes
        /// this object's state.
        /// </summary>
        public LDAPConnectionConfig GetLDAPConfig()
        {
            return _config ?? new LDAPConnectionConfig();
        }

        public void SetLDAPConfig(LDAPConnectionConfig config)
        {
            SetConfig(config, true);
        }

        /// <summary>
        /// Reads the settings from the directory through the LDAP client's root manager.
        /// </summary>
        public ControlServiceConfig GetServiceConfig()
        {
            return _ldapClient.RootManager.GetServiceConfig();
        }

        /// <summary>
        /// Stores new service settings and keeps the audit sender in step with them. The change
        /// event is raised before storing when auditing is being turned off, so the record can
        /// still reach the audit server. Otherwise it is raised after storing.
        /// </summary>
        public void SetServiceConfig(ControlServiceConfig config)
        {
            ControlServiceConfig oldCfg = null;

            try
            {
                // If this read fails, oldCfg stays null and the catch block reports the failure
                // with a null old config.
                oldCfg = GetServiceConfig();

                // handling disable audit - audit is enabled so should collect log before disabling
                if (oldCfg.AuditClientEnabled && !config.AuditClientEnabled)
                {
                    // changing audit client config - write the log to audit regardless of audit client status
                    DoControlServiceConfigChanged(oldCfg, config, StatusOK);
                }

                // handling audit client configuration change - stop and start sender with new values
                if (oldCfg.AuditClientEnabled != config.AuditClientEnabled ||
                          !string.Equals(oldCfg.AuditServerHost, config.AuditServerHost) ||
                          oldCfg.AuditServerPort != config.AuditServerPort)
                {
                    // Any change to the enabled flag, host or port restarts the sender. Stop runs
                    // first so the sender never runs with stale settings.
                    AuditMsgSender.Stop();

                    // handling enable audit - enable audit if it wasn't already enabled
                    if (config.AuditClientEnabled)
                    {
                        AuditMsgSender.Start(config.AuditServerHost, config.AuditServerPort);
                    }
                }

                // The sender has already been restarted, so if storing fails here the sender
                // already uses the new values.
                _ldapClient.RootManager.SetServiceConfig(config);

                // audit just enabled or unchanged - log the change after it is stored
                if ((!oldCfg.AuditClientEnabled && config.AuditClientEnabled) ||
                    oldCfg.AuditClientEnabled == config.AuditClientEnabled)
                {
                    DoControlServiceConfigChanged(oldCfg, config, StatusOK);
                }
            }
            catch (Exception exc)
            {
                DoControlServiceConfigChanged(oldCfg, config, exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes a compressed snapshot, tagged with the application version, into the backup
        /// folder.
        /// </summary>
        public void Backup()
        {
            try
            {
                var dateString = DateTime.Now.ToString(BackupFileNameFormat);
                var backupFilePath = Path.Combine(_backupFolderPath, dateString);
                // CreateNew throws if a file with the same name already exists, for example two
                // backups within the same second. The GZipStream owns the FileStream and closes it
                // when disposed.
                using (Stream gzipStream = new GZipStream(new FileStream(backupFilePath, FileMode.CreateNew),
                    CompressionMode.Compress))
                {
                    _backupManager.Backup(gzipStream, ControlServiceApplication.Version.ToString());
                }
                DoBackupCalled(StatusOK);
            }
            catch (Exception exc)
            {
                DoBackupCalled(exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Restores the named backup from the backup folder, then reloads the application
        /// configuration.
        /// </summary>
        public void Restore(string name)
        {
            try
            {
                var backupFile = Path.Combine(_backupFolderPath, name);

                // The FileStream is opened before the using body runs, so a missing backup throws
                // before EmptyDirectory clears anything.
                using (Stream gzipStream = new GZipStream(new FileStream(backupFile, FileMode.Open),
                    CompressionMode.Decompress))
                {
                    _backupManager.EmptyDirectory();
                    _backupManager.Restore(gzipStream);
                }

                // Reloads the application settings so they reflect the restored data.
                ControlServiceApplication.InitializeConfig();

                DoRestoreCalled(name, StatusOK);
            }
            catch (Exception exc)
            {
                DoRestoreCalled(name, exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns only the file names, without the folder path, because Restore and DeleteBackups
        /// take names relative to the backup folder.
        /// </summary>
        public List<string> GetBackups()
        {
            var files = Directory.GetFiles(_backupFolderPath, @"*.zip");
            var list = new List<string>();
            foreach (var backupFilePath in files)
            {
                var backupFileName = Path.GetFileName(backupFilePath);
                list.Add(backupFileName);
            }
            return list;
        }

        /// <summary>
        /// Deletes the listed backups. Names are matched case-insensitively against the .zip files
        /// in the backup folder, and names with no matching file are ignored without error.
        /// </summary>
        public void DeleteBackups(List<string> names)
        {
            try
            {
                var files = Directory.GetFiles(_backupFolderPath, @"*.zip");
                //filter by name
                foreach (var backupPath in files)
                {
                    var backup = Path.GetFileName(backupPath);
                    if (names.Contains(backup, StringComparer.InvariantCultureIgnoreCase))
                    {
                        File.Delete(backupPath);
                    }
                }

                DoDeleteBackupsCalled(names, StatusOK);
            }
            catch (Exception exc)
            {
                DoDeleteBackupsCalled(names, exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a status snapshot from the service controller and application values. The role is
        /// always "Primary".
        /// </summary>
        public ServerInformation GetServerInfo()
        {
            // Reading Status throws InvalidOperationException when no service with this name is
            // installed.
            var serviceController = new ServiceController(OpenLDAPServiceName);
            return new ServerInformation
            {
                HostName = LDAPConnectionFactory.Config.Host,
                RunningSince = ControlServiceApplication.StartTime,
                ServerRole = "Primary",
                ServerStatus = serviceController.Status.ToString(),
                ServerVersion = ControlServiceApplication.Version.ToString()
            };
        }

        /// <summary>
        /// Each event below is raised through a matching Do* helper with status "OK" or the
        /// exception message. Handler exceptions are swallowed there so they cannot hide the
        /// operation's own result.
        /// </summary>
        public event ConfigureLDAPServiceDelegate LDAPServiceConfigChange;

        public event SetupLDAPDelegate LDAPSetupChange;

        public event StartLDAPServerDelegate LDAPServerStarted;

        public event StopLDAPServerDelegate LDAPServerStopped;

        public event SetLDAPConfigDelegate LDAPConfigChange;

        public event BackupDelegate BackupCalled;

        public event RestoreDelegate RestoreCalled;

        public event DeleteBackupsDelegate DeleteBackupsCalled;

        public event ControlServiceConfigChangeDelegate ControlServiceConfigChanged;

        /// <summary>
        /// Writes a default configuration to the given path and returns it. It has three remote
        /// authentication retries, certificate validation off, directory services and event logging
        /// on, and the current version.
        /// </summary>
        private LDAPConnectionConfig CreateNewLdapConnection(string ldapConfigFilePath)
        {
            var newConfig = new LDAPConnectionConfig
            {
                RemoteAuthRetries = 3,
                RemoteAuthValidateCerts = false,
                Version = ControlServiceApplication.Version.ToString(),
                EnableDirectoryServices = true,
                EnableWindowEventLog = true
            };

            // File.Create truncates an existing file, which is how an unreadable settings file
            // gets replaced.
            using (var stream = File.Create(ldapConfigFilePath))
            {
                var serializer = new XmlSerializer(typeof(LDAPConnectionConfig));
                serializer.Serialize(stream, newConfig);
            }

            return newConfig;
        }

        public static string GetDefaultDataFolder()
        {
            return Path.Combine(ControlServiceApplication.GetRootFolder(), DataDir);
        }

        public static string GetCertFolder()
        {
            return Path.Combine(ControlServiceApplication.GetRootFolder(), CertDir);
        }

        /// <summary>
        /// Renders slapd.conf text by replacing every placeholder token in the template. Remote
        /// authentication counts as enabled only when at least one mapping exists. Path values have
        /// backslashes turned into forward slashes. Returns the text; it does not write it to disk.
        /// </summary>
        public string ConfigureLDAPService(string rootFolder, LDAPConnectionConfig ldapConfig, string template)
        {
            var remoteAuthEnabled = ldapConfig.RemoteAuthMappings != null && ldapConfig.RemoteAuthMappings.Count > 0;
            try
            {
                // An explicit DataFolderDir wins over root\data. SetConfig always fills it in
                // before calling this method.
                var dataFolder = ldapConfig.DataFolderDir ?? Path.Combine(rootFolder, DataDir);

                var config = template;
                config = config.Replace(LDAPInstallDir, GetLDAPInstallDir().Replace('\\', '/'));
                config = config.Replace(CDSRootDir, rootFolder.Replace('\\', '/'));
                config = config.Replace(CDSDataDir, dataFolder.Replace('\\', '/'));
                // string.Replace with a null replacement removes the token, so a null Suffix,
                // RootDN or MasterServerAddress leaves an empty value in the output.
                config = config.Replace(LDAPSuffix, ldapConfig.Suffix);
                config = config.Replace(LDAPRootDN, ldapConfig.RootDN);
                config = config.Replace(LDAPTLSEnabled, ldapConfig.UseSSL ? String.Empty : LDAPComment);
                config = config.Replace(LDAPRemoteAuthEnabled, remoteAuthEnabled ? String.Empty : LDAPComment);

                // Add Replication config parameters
                config = config.Replace(LDAPReplicationEnable, ldapConfig.EnableReplication ? String.Empty : LDAPComment);
                config = config.Replace(LDAPMasterEnable, ldapConfig.IsMasterServer ? String.Empty : LDAPComment);
                config = config.Replace(LDAPSlaveEnable, ldapConfig.IsSlaveServer ? String.Empty : LDAPComment);
                config = config.Replace(LDAPMasterServerAddress, ldapConfig.MasterServerAddress);

                // Mapping lines are collected into one block that replaces a single token. With no
                // mappings the token becomes empty.
                var remoteAuthMapping = new StringBuilder(); // remoteauth_mapping domain host:port #must be last
                if (remoteAuthEnabled && ldapConfig.RemoteAuthMappings != null)
                {
                    foreach (var binding in ldapConfig.RemoteAuthMappings)
                    {
                        remoteAuthMapping.AppendFormat(LDAPRemoteAuthMapping, binding.Domain, binding.Host, binding.Port);
                    }
                }
                config = config.Replace(LDAPRemoteAuthBindings, remoteAuthMapping.ToString());

                config = config.Replace(LDAPRemoteAuthCacertDir, _certFolderPath);
                config = config.Replace(LDAPRemoteAuthRetries, ldapConfig.RemoteAuthRetries.ToString());
                config = config.Replace(LDAPRemoteAuthValidateCerts, ldapConfig.RemoteAuthValidateCerts ? "on" : "off");

                // The event is raised before returning, so handlers see a successful render even
                // though the caller has not written the file yet.
                DoLDAPServiceConfigChange(rootFolder, ldapConfig, template, StatusOK);

                return config;
            }
            catch (Exception exc)
            {
                DoLDAPServiceConfigChange(rootFolder, ldapConfig, template, exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the slapd.conf template embedded in this assembly. The resource name must match
        /// the embedded file's name exactly.
        /// </summary>
        public string GetLDAPConfigTemplate()
        {
            using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Cognex.NetworkServer.ControlService.Application.slapd.conf.template")))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Points the LDAP service at root\slapd.conf and sets its listen URLs in the registry
        /// "Parameters" subkey, creating that subkey if missing. Failures are logged to the event
        /// log, reported through the event, and rethrown.
        /// </summary>
        public void SetupLDAP(string rootFolder, bool useSSL, int port)
        {
            try
            {
                var configRegKey = GetLdapRegKey();

                //tell ldap service where to read config from
                var parametersKey = configRegKey.OpenSubKey(ParametersKeyName, true);
                if (parametersKey == null)
                {
                    //add upstream key if missing
                    parametersKey = configRegKey.CreateSubKey(ParametersKeyName);
                    parametersKey.Flush();
                }
                var configFilePath = Path.Combine(rootFolder, SlapdConf).Replace('\\', '/');
                parametersKey.SetValue(ConfigFileRegValueName, configFilePath);
                parametersKey.SetValue(UrlsRegValueName, String.Format("ldap://0.0.0.0:{0} ldaps://0.0.0.0:{1}", port, port - 1));
                parametersKey.Flush();
                parametersKey.Close();

                //just in case
                configRegKey.Flush();
                configRegKey.Close();

                DoLDAPSetupChange(rootFolder, useSSL, port, StatusOK);
            }
            catch (Exception exc)
            {
                EventLog.WriteEntry(RootDataCtrl.EvtLogSource, String.Format("Failed to setup LDAP Service:\n{0}", exc), EventLogEntryType.Error);
                DoLDAPSetupChange(rootFolder, useSSL, port, exc.Message);
                throw;
            }
        }

        public static string GetLDAPInstallDir()
        {
            var installDir = GetLdapRegKey().GetValue(InstallDirRegValueName, "").ToString();
            return installDir; // e.g. @"C:\GNU";
        }

        /// <summary>
        /// Opens the LDAP registry key through RootDataCtrl. If the key is missing, it throws a
        /// CDSException with the MissingDependency code.
        /// </summary>
        private static RegistryKey GetLdapRegKey()
        {
            var regKey = RootDataCtrl.GetLdapRegKey(true);
            if (regKey == null)
            {
                //this exception is as expected from original Provisioning handler
                throw new CDSException((int)ErrorCode.MissingDependency);
            }

            return regKey;
        }


        /// <summary>
        /// Starts the service only if it is stopped. For any other state, such as StartPending, it
        /// just waits for Running. Unlike StopLDAPServer, it reports failure by returning false
        /// instead of throwing.
        /// </summary>
        public bool StartLDAPServer()
        {
            try
            {
                var serviceController = new ServiceController(OpenLDAPServiceName);
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    serviceController.Start();
                }

                // WaitForStatus throws a TimeoutException if Running is not reached within 10
                // seconds, which lands in the catch block.
                serviceController.WaitForStatus(ServiceControllerStatus.Running, _maxServiceStatusWait);
                DoLDAPServerStarted(StatusOK);
                return true;
            }
            catch (Exception exc)
            {
                EventLog.WriteEntry(RootDataCtrl.EvtLogSource, String.Format("Failed to start LDAP Service:\n{0}", exc), EventLogEntryType.Error);
                DoLDAPServerStarted(exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Stops the service unless it is already stopped, then waits up to 10 seconds. A timeout
        /// or stop failure is logged, reported and rethrown.
        /// </summary>
        public void StopLDAPServer()
        {
            try
            {
                var serviceController = new ServiceController(OpenLDAPServiceName);
                if (serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    serviceController.Stop();
                }

                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, _maxServiceStatusWait);
                DoLDAPServerStopped(StatusOK);
            }
            catch (Exception exc)
            {
                EventLog.WriteEntry(RootDataCtrl.EvtLogSource, String.Format("Failed to stop LDAP Service:\n{0}", exc), EventLogEntryType.Error);
                DoLDAPServerStopped(exc.Message);
                throw;
            }
        }

        public ServiceControllerStatus GetLDAPServerStatus()
        {
            var serviceController = new ServiceController(OpenLDAPServiceName);
            return serviceController.Status;
        }

        /// <summary>
        /// Applies new LDAP settings end to end. It fills defaults into the caller's object
        /// (root\data for the data folder, DefaultSuffix for both Suffix and RootDN), stops a
        /// running server so the rewritten slapd.conf is read on the next start, renders and writes
        /// the file, updates the registry, and optionally starts the server.
        /// </summary>
        public void SetConfig(LDAPConnectionConfig config, bool startService)
        {
            try
            {
                var rootFolder = ControlServiceApplication.GetRootFolder();

                if (String.IsNullOrEmpty(config.DataFolderDir))
                {
                    config.DataFolderDir = GetDefaultDataFolder();
                }

                config.Suffix = String.IsNullOrEmpty(config.Suffix) ? DefaultSuffix : config.Suffix;
                config.RootDN = String.IsNullOrEmpty(config.RootDN) ? DefaultSuffix : config.RootDN;

                // _config is replaced before any step can fail. The XML file is only rewritten at
                // the end, so after a failure the file still holds the previous settings while
                // _config holds the new ones.
                _config = config;

                if (GetLDAPServerStatus() == ServiceControllerStatus.Running)
                {
                    StopLDAPServer();
                }

                var template = GetLDAPConfigTemplate();
                var newConfig = ConfigureLDAPService(rootFolder, config, template);
                // StreamWriter overwrites any existing slapd.conf.
                using (var sw = new StreamWriter(Path.Combine(rootFolder, SlapdConf)))
                {
                    sw.Write(newConfig);
                    sw.Flush();
                }
                SetupLDAP(rootFolder, config.UseSSL, config.Port);

                if (startService)
                {
                    // The returned bool is ignored. A start failure is reported only through the
                    // LDAPServerStarted event, and the settings are still saved.
                    StartLDAPServer();
                }

                WriteConfigFiles();
                DoLDAPConfigChange(config, StatusOK);
            }
            catch (Exception exc)
            {
                DoLDAPConfigChange(config, exc.Message);
                throw;
            }
        }

        public void ScheduleBackup()
        {
            throw new NotSupportedException();
        }

        public void UnscheduleBackup()
        {
            throw new NotSupportedException();
        }

        private void WriteConfigFiles()
        {
            SerializeConfigToFile(_config, _ldapConfigFilePath, _ldapConfigSerializer);
        }

        /// <summary>
        /// Returns null if the file is missing, unreadable, or holds a different type.
        /// </summary>
        public ControlServiceConfig DeserializeConfigFromFile(string fileName)
        {
            return DeserializeConfigFromFile(fileName, _configSerializer) as ControlServiceConfig;
        }

        public LDAPConnectionConfig DeserializeLDAPFromFile(string fileName)
        {
            return DeserializeConfigFromFile(fileName, _ldapConfigSerializer) as LDAPConnectionConfig;
        }

        /// <summary>
        /// Shared loader. The bare catch turns every error, including a missing file, into null.
        /// </summary>
        private object DeserializeConfigFromFile(string fileName, XmlSerializer serializer)
        {
            try
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    return serializer.Deserialize(stream);
                }
            }
            catch
            {
                return null;
            }
        }

        // Brings the alt names read from the config file to uniform CRLF line endings.
        private string NormalizeConfigAltNamesLineEndings(string altNames)
        {
            if (altNames == null)
            {
                return "";
            }

            // CRLF is collapsed to LF first so existing CRLF pairs are not doubled. For example,
            // "a\r\nb\nc" becomes "a\nb\nc" and then "a", "b", "c" joined by Environment.NewLine.
            return altNames.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file before the new XML is written.
        /// </summary>
        private void SerializeConfigToFile(object configObject, string fileName, XmlSerializer serializer)
        {
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(stream, configObject);
            }
        }

        private X509Certificate _cachedCertificate;

        /// <summary>
        /// Certificate callback for LDAP connections. On every call it reloads cacert.cer from the
        /// ssl folder and accepts the server certificate only if it chains to that CA. An
        /// unreadable CA file leaves the cached certificate null, so the server certificate is
        /// rejected.
        /// </summary>
        private bool EvaluateCert(LdapConnection connection, X509Certificate certificate)
        {
            try
            {
                _cachedCertificate = X509Certificate.CreateFromCertFile(Path.Combine(Path.Combine(ControlServiceApplication.GetRootFolder(), ControlServiceConfigurator.CertDir), CACertFile));
            }
            catch (Exception)
            {
                _cachedCertificate = null;
            }

            // validate cached cert matches received cert
            return _cachedCertificate != null && MatchCerts(_cachedCertificate, certificate);
        }

        /// <summary>
        /// Builds a chain for the server certificate with the configured CA as an extra store. An
        /// unknown root is allowed so a CA outside the Windows trust store can still form the
        /// chain. Revocation is not checked.
        /// </summary>
        private static bool MatchCerts(X509Certificate expectedCert, X509Certificate receivedCert)
        {
            if (receivedCert == null)
            {
                return false;
            }

            using (var caCert = new X509Certificate2(expectedCert))
            using (var serverCert = new X509Certificate2(receivedCert))
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.Add(caCert);

                // An empty chain or a failed build is rejected before the last element is read.
                if (!chain.Build(serverCert) || chain.ChainElements.Count == 0)
                {
                    return false;
                }

                // the chain must end at the configured CA certificate
                var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                // Compares encoded bytes, so only the exact configured CA certificate is accepted
                // as the chain root.
                return root.RawData.SequenceEqual(caCert.RawData);
            }
        }

        /// <summary>
        /// The first parameter receives the root folder passed to ConfigureLDAPService. Handler
        /// exceptions are caught and discarded.
        /// </summary>
        private void DoLDAPServiceConfigChange(string dataFolder, LDAPConnectionConfig ldapConfig, string template, string status)
        {
            try
            {
                var handler = LDAPServiceConfigChange;
                handler?.Invoke(dataFolder, ldapConfig, template, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoLDAPSetupChange(string dataFolder, bool useSSL, int port, string status)
        {
            try
            {
                var handler = LDAPSetupChange;
                handler?.Invoke(dataFolder, useSSL, port, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoLDAPServerStarted(string status)
        {
            try
            {
                var handler = LDAPServerStarted;
                handler?.Invoke(status);
            }
            catch (Exception)
            {
            }
        }

        private void DoLDAPServerStopped(string status)
        {
            try
            {
                var handler = LDAPServerStopped;
                handler?.Invoke(status);
            }
            catch (Exception)
            {
            }
        }

        private void DoLDAPConfigChange(LDAPConnectionConfig config, string status)
        {
            try
            {
                var handler = LDAPConfigChange;
                handler?.Invoke(config, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoBackupCalled(string status)
        {
            try
            {
                var handler = BackupCalled;
                handler?.Invoke(status);
            }
            catch (Exception)
            {
            }
        }

        private void DoRestoreCalled(string name, string status)
        {
            try
            {
                var handler = RestoreCalled;
                handler?.Invoke(name, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoDeleteBackupsCalled(List<string> names, string status)
        {
            try
            {
                var handler = DeleteBackupsCalled;
                handler?.Invoke(names, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Old config may be null when SetServiceConfig failed while reading the current settings.
        /// </summary>
        private void DoControlServiceConfigChanged(ControlServiceConfig oldConfig, ControlServiceConfig newConfig, string status)
        {
            try
            {
                var handler = ControlServiceConfigChanged;
                handler?.Invoke(oldConfig, newConfig, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Created once per instance and reused for every read and write of these two types.
        /// </summary>
        private readonly XmlSerializer _configSerializer = new XmlSerializer(typeof(ControlServiceConfig));
        private readonly XmlSerializer _ldapConfigSerializer = new XmlSerializer(typeof(LDAPConnectionConfig));
        private readonly string _backupFolderPath;
        private readonly string _certFolderPath;
        private readonly string _ldapConfigFilePath;
        /// <summary>
        /// Upper bound for each start and stop wait on the LDAP service.
        /// </summary>
        private readonly TimeSpan _maxServiceStatusWait = TimeSpan.FromSeconds(10);

        private readonly BackupManager _backupManager;
        private readonly LDAPClient _ldapClient;
        /// <summary>
        /// Not readonly because SetConfig replaces it. The constructor sets it and also passes the
        /// same instance to LDAPConnectionFactory.
        /// </summary>
        private LDAPConnectionConfig _config;

    }
}
