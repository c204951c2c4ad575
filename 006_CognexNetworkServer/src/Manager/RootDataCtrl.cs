namespace Cognex.NetworkServer.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Security.Principal;
    using System.Threading;
    using Microsoft.Win32;

    // This is the base class for all the Cognex Network Server  configurator data control
    // It keeps a collection of registered data controls that it can create when asked
    // It also stores things that are consistant across the different data controls
    public class RootDataCtrl
    {
        // Provides a way to create instances of a data controller without knowing the specifics
        protected delegate RootDataCtrl CreateDataCtrl();
        private static readonly Dictionary<Type, CreateDataCtrl> DataCtrlContructors = new Dictionary<Type, CreateDataCtrl>();

        // A list of available data control so that each is only created once
        private static readonly List<RootDataCtrl> AvailableDataCtrls = new List<RootDataCtrl>();

        // The event source name in Windows Event Log
        protected static string _evtLogSource = "Cognex Network Service";

        // The Windows Event Log
        protected static string _log = "Application";

        // The name suffix for the Naming Context (partition)
        protected static string _suffix = "o=cognexRoot";

        // The registry key name for the OpenLDAP installation directory
        protected static string InstallDirRegValueName = "InstallDir";

        // The registry key names for the OpenLDAP instance
        protected static string RegistryKey_OpenLDAP = @"SOFTWARE\OpenLDAP";
        protected static string RegistryKey_OpenLDAP_6432 = @"SOFTWARE\Wow6432Node\OpenLDAP";

        protected static object _syncRoot = new object();

        // The install dir is read from the OpenLDAP install registry key
        // All the OpenLDAP binaries are installed in the bin folder under this dir
        // Changing this dir programmatically would have very limited impact
        protected static string _openLDAPInstallFolder = null;
        
        static RootDataCtrl()
        {
        }
        public static string OpenLDAPInstallFolder
        {
            get
            {
                // The lock covers the lazy registry lookup so that concurrent callers do not read
                // the registry and write the cache at the same time.
                lock (_syncRoot)
                {
                    // Empty counts as unset, so an empty InstallDir value makes every call read
                    // the registry again; with no key the result stays null.
                    if (string.IsNullOrEmpty(_openLDAPInstallFolder))
                    {
                        RegistryKey key = GetLdapRegKey();
                        if (key != null)
                        {
                            _openLDAPInstallFolder = GetLDAPInstallDir(key);
                        }
                    }

                    return _openLDAPInstallFolder;
                }
            }
        }

        public static string EvtLogSource
        {
            get { return _evtLogSource; }
        }
        public static string WindowsEventLog
        {
            get { return _log; }
        }
        public static string LdapSuffix
        {
            get { return _suffix; }
        }

        protected static void RegisterDataCtrl(Type type, CreateDataCtrl cstr)
        {
            // Dictionary.Add throws if the same type is registered twice.
            DataCtrlContructors.Add(type, cstr);
        }

        /// <summary>
        /// The created instance is not cached here, so each call for an uncached type builds a new
        /// one; an unregistered type throws KeyNotFoundException.
        /// </summary>
        public static RootDataCtrl GetDataCtrl(Type type)
        {
            // If instance of the control object is available, just return it
            // otherwise create one
            return AvailableDataCtrls.Find(new Predicate<RootDataCtrl>((RootDataCtrl r) => { return r.GetType() == type; })) ??
                 DataCtrlContructors[type]();
        }

        public static bool TryGetDataCtrl<T>(out T ctrl) where T : RootDataCtrl
        {
            ctrl = AvailableDataCtrls.Find(new Predicate<RootDataCtrl>((RootDataCtrl r) => { return r.GetType() == typeof(T); })) as T;

            if (ctrl == null)
            {
                // An unregistered T throws KeyNotFoundException instead of returning false.
                ctrl = DataCtrlContructors[typeof(T)]() as T;
                AvailableDataCtrls.Add(ctrl);
                if (ctrl == null)
                {
                    EventLog.WriteEntry(EvtLogSource, string.Format("Error getting {0} from {1}.", typeof(T), typeof(RootDataCtrl)), EventLogEntryType.Error);
                }
            }
            return (ctrl != null);
        }

        public static string GetHostName(string fallbackName = "")
        {
            try
            {
                // By name: Mono answers GetHostEntry(string.Empty) with an empty HostName.
                IPHostEntry hEntry = Dns.GetHostEntry(Dns.GetHostName());
                return hEntry.HostName;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(EvtLogSource, string.Format("Error getting host name from {0}.\n{1}", typeof(Dns), ex), EventLogEntryType.Error);
            }

            // Any DNS failure is logged and the fallback is returned, which is empty by default.
            return fallbackName;
        }

        /// Check the registry for OpenLDAP installation
        /// Usually, the system creates OpenLDAP registry instance under SOFTWARE/OpenLDAP on the main system 
        /// BUT if the Cognex Network Server is installed as 64bit process on the 64bit OS
        /// It will create the OpenLDAP registry instance under SOFTWARE/Wow6432Node/OpenLDAP 
        public static bool IsOpenLdapInstalled()
        {
            RegistryKey key = GetLdapRegKey();
            if (key != null)
            {
                // Also fills the cache read by OpenLDAPInstallFolder.
                _openLDAPInstallFolder = GetLDAPInstallDir(key);
                return true;
            }
            return false;
        }

        private static string GetLDAPInstallDir(RegistryKey key)
        {
            if (key == null)
                throw new ArgumentNullException();

            // A missing InstallDir value gives an empty string, not null.
            return key.GetValue(InstallDirRegValueName, string.Empty).ToString();
        }

        /// <summary>
        /// The caller owns the returned key. The process's own registry view is tried first, then
        /// the other view on a 64-bit OS.
        /// </summary>
        public static RegistryKey GetLdapRegKey(bool writeable = false)
        {
            RegistryKey key = null;
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Default))
            {
                key = localKey.OpenSubKey(RegistryKey_OpenLDAP,writeable);
            }
            if (key != null)
                return key;

            bool is64bProcess = Environment.Is64BitProcess; 
            bool is64bOS = Environment.Is64BitOperatingSystem;

            // not possible OpenLDAP exist in registry for wrong config
            if (is64bProcess && !is64bOS || (!is64bProcess && !is64bOS))
                throw new Exception("OpenLDAP registry keys could not be found on the system");

            // check registry hive in 32bit view of a 64bit OS. 
            if (is64bProcess && is64bOS)
            { 
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    key = localKey.OpenSubKey(RegistryKey_OpenLDAP,writeable);

                } 
            } 
            else
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    key = localKey.OpenSubKey(RegistryKey_OpenLDAP,writeable);
                } 
            }

            return key;
        }

        public static bool IsAdmin()
        {
            // Must come before reading CurrentPrincipal, or the principal is not a
            // WindowsPrincipal and the cast fails; it has no effect once the thread's principal is
            // set.
            Thread.GetDomain().SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            return ((WindowsPrincipal)Thread.CurrentPrincipal).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsVistaOrGreater()
        {
            var os = System.Environment.OSVersion;
            // Only the NT family with major version 6 or above passes.
            return ((os.Platform == PlatformID.Win32NT) &&
                    (os.Version.Major >= 6));
        }

        protected bool RunProcess(ProcessStartInfo startInfo, out string result, out string error)
        {
            // Redirecting the streams requires UseShellExecute to be false; CreateNoWindow keeps a
            // console from appearing.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;

            result = null;
            error = null;
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // Both pipes are read before the wait: a child that fills one would wait on it for ever.
                    System.Threading.Tasks.Task<string> errorRead = process.StandardError.ReadToEndAsync();
                    using (StreamReader reader = process.StandardOutput)
                    {
                        result = reader.ReadToEnd();
                    }
                    using (StreamReader errorReader = process.StandardError)
                    {
                        // Blocks until standard error reaches end of stream, which normally
                        // happens when the child closes it or exits.
                        error = errorRead.Result;
                    }
                    process.WaitForExit();

                    // A non-zero exit returns false, with result and error still filled in.
                    if (process.ExitCode != 0)
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry(_evtLogSource, string.Format("RunProcess Exception\n{0}", ex), System.Diagnostics.EventLogEntryType.Error);
                // When the process cannot be started, error holds the exception message and result
                // stays null.
                error = ex.Message;
                return false;
            }

            return true;
        }

        public static Uri StringToUri(string address, string defaultScheme)
        {
            try
            {
                int aux = address.IndexOf("://");
                string scheme = (aux < 0 ? defaultScheme : address.Substring(0, aux));
                string actualAddress = (aux < 0 ? address : address.Substring(aux + 3));
                aux = actualAddress.IndexOf(":");
                string hostName = (aux < 0 ? actualAddress : actualAddress.Substring(0, aux));
                // Port parsing is left to UriBuilder, and -1 marks that no port was given.
                int port = (aux < 0 ? -1 : new UriBuilder(scheme + "://" + actualAddress).Port);

                UriBuilder uriBuilder = new UriBuilder(scheme, hostName, port);
                if (port <= 0)
                {
                    if (string.Compare(scheme, "ldap", true) == 0)
                    {
                        uriBuilder.Port = 52442;
                    }
                    else if (string.Compare(scheme, "ldaps", true) == 0)
                    {
                        uriBuilder.Port = 52441;
                    }
                    else if (string.Compare(scheme, "https", true) == 0)
                    {
                        uriBuilder.Port = 52443;
                    }
                    else if (string.Compare(scheme, "http", true) == 0)
                    {
                        uriBuilder.Port = 52444;
                    }
                    else
                    {
                        // Unknown schemes get -1, leaving the port out of the built URI.
                        uriBuilder.Port = -1;
                    }
                }

                return uriBuilder.Uri;
            }
            catch
            {
                // Any parse failure, including a null address, yields null instead of an
                // exception.
                return null;
            }
        }
    }
}
