/*
 * Runs a hidden form that lives in the system tray and reports on the Cognex Network Server. A
 * five-second timer polls the server service and the OpenLDAP service and sets the tray tooltip.
 * The certificate check compares the server certificate file's subject alternative names with this
 * machine's host names and IPv4 addresses, and shows a Notification toast when the file is missing
 * or some of them are not covered. The check runs on the first status poll, whenever a network
 * address changes, and before the manager program starts. The user settings file is watched and
 * reloaded whenever it is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Cognex.NetworkServer.ControlService.Common;
using Resources = Cognex.NetworkServer.Monitor.Properties.Resources;

namespace Cognex.NetworkServer.Monitor
{
    public partial class SystemTrayView : Form
    {
        public const string Cognex = "Cognex";
        public const string CNS = "Cognex Network Server";
        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread; it is started on Load and stopped
        /// in OnClosing.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        protected static string _evtLogSource = "Cognex Network Service";

        private const string ConfigurationAppName = "Cognex Network Server Manager.exe";
        private const string BulletPrefix = "• ";

        /// <summary>
        /// Set when the event log source does not exist at startup; Log then writes nothing for the
        /// whole run.
        /// </summary>
        private readonly bool _noLogger;
        /// <summary>
        /// Holds the last mismatch message and is cleared at the start of each check that gets past
        /// the early returns.
        /// </summary>
        private string _certErrorMsg;
        /// <summary>
        /// While true, certificate checks return at once; StartManager resets it to false.
        /// </summary>
        private bool _errorShown;
        /// <summary>
        /// Makes SetServerStatus run the certificate check on its first call only.
        /// </summary>
        private bool _firstCheck = true;

        private UserSettings _userSettings = new UserSettings();

        private FileSystemWatcher _watcher = new FileSystemWatcher();

        public SystemTrayView()
        {
            try
            {
                InitializeComponent();

                // Without a settings file, the default UserSettings instance stays in use.
                if (UserSettings.FileExists)
                {
                    _userSettings = UserSettings.Read();
                }

                _watcher.Path = UserSettings.FilePath;
                _watcher.Filter = UserSettings.FileName;
                _watcher.NotifyFilter = NotifyFilters.LastWrite;
                // A read that throws is retried every 50 ms, up to 20 attempts (about one second).
                // If every attempt fails, the previous settings stay in effect.
                _watcher.Changed += (s, e) =>
                {
                    var retries = 20;
                    while (retries-- > 0)
                    {
                        try
                        {
                            _userSettings = UserSettings.Read();
                        }
                        catch
                        {
                            Thread.Sleep(50);
                            continue;
                        }

                        break;
                    }
                };

                _watcher.EnableRaisingEvents = true;

                // Detect if logging is possible
                if (!EventLog.SourceExists(_evtLogSource))
                {
                    _noLogger = true;
                }

                Log(_evtLogSource, "Starting", EventLogEntryType.Information);

                // Five seconds between status polls.
                _timer.Interval = 5000;

                // Sets the tooltip and runs the first certificate check before the form loads.
                // Load polls again and then starts the timer.
                SetServerStatus();

                // Exit launches the manager with -stop before ending the message loop.
                _mnuExit.Click += (object sender, EventArgs args) =>
                {
                    StartManager("-stop");
                    Application.Exit();
                };

                _mnuConfigure.Click += (object sender, EventArgs args) =>
                {
                    StartManager();
                };

                _notifyIcon.DoubleClick += (object sender, EventArgs args) =>
                {
                    StartManager();
                };

                _timer.Tick += (object sender, EventArgs args) => { SetServerStatus(); };

                Load += (object sender, EventArgs args) =>
                {
                    SetServerStatus();
                    _timer.Start();
                };

                // Re-check if the cert is valid whenever the IP (or DHCP lease) changes.
                NetworkChange.NetworkAddressChanged += (_, __) =>
                {
                    CheckCertificate();
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.Failed_to_start__exception__ + ex.Message, Resources.SystemTrayView_StartProcess_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the .url file in the executable's folder through StartProcess, which reports a
        /// failure instead of throwing.
        /// </summary>
        private void RunMgntUI()
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = @"Cognex Directory Management Utility.url";
            info.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            StartProcess(info);
        }

        // https://stackoverflow.com/a/4128528
        protected override CreateParams CreateParams
        {
            get
            {
                // CreateParams is read when the window handle is created, so the extra extended
                // style bit applies from the first handle on.
                CreateParams result = base.CreateParams;
                result.ExStyle |= 0x80;
                return result;
            }
        }

        private void StartManager(string commandLine = "")
        {
            // Clears the block on certificate checks, so the check just below runs unless a toast
            // is still open or notifications are turned off.
            _errorShown = false;
            CheckCertificate();
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ConfigurationAppName;
            info.Arguments = commandLine;
            info.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            StartProcess(info);
        }

        private void Log(string source, string message, EventLogEntryType type)
        {
            if (!_noLogger)
            {
                EventLog.WriteEntry(source, message, type);
            }
        }

        /// <summary>
        /// Failures are shown in a message box and logged, so they do not propagate to the menu or
        /// click handlers that call this method.
        /// </summary>
        private void StartProcess(ProcessStartInfo info)
        {
            try
            {
                Process.Start(info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.SystemTrayView_StartProcess_Failed_to_start_, Resources.SystemTrayView_StartProcess_Error);
                Log(_evtLogSource, "Starting process " + info.FileName + " " + ex.Message, EventLogEntryType.Error);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _timer.Stop();
            base.OnClosing(e);
        }

        private void SetServerStatus()
        {
            try
            {
                if (_firstCheck)
                {
                    _firstCheck = false;

                    CheckCertificate();
                }

                // Both services must report Running for the running text. Any exception, such as
                // one from a service that is not installed, leaves the tooltip unchanged.
                using (var service = new ServiceController(CNS))
                using (var ldap = new ServiceController("OpenLDAP-slapd"))
                {
                    if (service.Status == ServiceControllerStatus.Running &&
                        ldap.Status == ServiceControllerStatus.Running)
                    {
                        _notifyIcon.Text = Resources.Cognex_Directory_Server_Running;
                    }
                    else
                    {
                        _notifyIcon.Text = Resources.Cognex_Directory_Server_Not_Running;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void CheckCertificate()
        {
            try
            {
                // Returns at once when mismatch notifications are turned off in the user settings.
                if (!_userSettings.EnableCertificateMismatchNotifications)
                {
                    return;
                }

                // Only show one notification at a time (let it close before showing another notification).
                // The notifications are automatically closed after some time
                if (Notification.CurrentNotifications.Any() || _errorShown)
                {
                    return;
                }

                _certErrorMsg = null;

                // A missing or unloadable certificate file yields null and its own toast, without
                // an event-log warning.
                var serverCert = GetServerCertificate();
                if (serverCert == null)
                {
                    var toastNotification = new Notification { Title = CNS, Message = Resources.ServerCertIsMissing };
                    // The check can also run from NetworkAddressChanged, possibly off the UI
                    // thread, so Show is marshalled to the form's thread when needed.
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { toastNotification.Show(); }));
                    }
                    else
                    {
                        toastNotification.Show();
                    }
                    return;
                }

                // Each uncovered name or address comes back as one bulleted line. The message is
                // the header, a blank line, then those lines.
                var missingIds = GetMissingServerIds(serverCert, BulletPrefix);
                if (missingIds.Any())
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(Resources.MissingIdMatch);
                    sb.AppendLine("");

                    foreach (var missingId in missingIds)
                    {
                        sb.AppendLine( missingId );
                    }

                    _certErrorMsg = sb.ToString();

                    var toastNotification = new Notification { Title = CNS, Message = _certErrorMsg };
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { toastNotification.Show(); }));
                    }
                    else
                    {
                        toastNotification.Show();
                    }

                    Log(_evtLogSource, _certErrorMsg, EventLogEntryType.Warning);
                }
            }
            catch (Exception ex)
            {
                Log(_evtLogSource, $"Error checking the network\n{ex}", EventLogEntryType.Error);
            }
        }

        private List<string> GetMissingServerIds(X509Certificate2 serverCert, string prefix = "")
        {
            var serverAddresses = GetCertificateSANs(serverCert);

            var certIPs = serverAddresses.Where(san => san.Contains("IP")).Select(ip => ip.Substring( ip.LastIndexOf('=') + 1)).ToList();
            var certHostNames = serverAddresses.Where(san => san.Contains("DNS")).Select(dn => dn.Substring(dn.LastIndexOf('=') + 1)).ToList();

            var missingIds = new List<string>();

            // Each local host name or IPv4 address with no exact, case-insensitive match in the
            // certificate adds one line: the prefix, the localized label and the value.
            missingIds.AddRange(GetHostNames().Where(n => !DoAnyCertHostNamesMatch(n, certHostNames)).Select(n => { return $"{prefix}{Resources.HostName_} {n}"; }));

            missingIds.AddRange(GetAllIPAddresses().Where(ip => !DoAnyCertIPsMatch(ip, certIPs)).Select(ip => { return $"{prefix}{Resources.IP_} {ip}"; }));

            return missingIds;
        }

        /// <summary>
        /// Returns the fully qualified name from a DNS lookup of the local host plus the machine
        /// name, or only the machine name if the lookup throws.
        /// </summary>
        private string[] GetHostNames()
        {
            string computerFqdn = null;
            try
            {
                // By name: Mono answers GetHostEntry(string.Empty) with an empty HostName.
                computerFqdn = Dns.GetHostEntry(Dns.GetHostName()).HostName;
            }
            catch (Exception ex)
            {
                Log(_evtLogSource, $"Error getting host name from {typeof(Dns)}.\n{ex}", EventLogEntryType.Error);
            }

            if (computerFqdn == null)
            {
                return new[] { Environment.MachineName };
            }

            return new[] { computerFqdn, Environment.MachineName };
        }

        /// <summary>
        /// Loads servercert.cer from the ssl folder under common application data, Cognex and the
        /// server's name. Returns null when the file is absent, or after logging the exception when
        /// loading fails.
        /// </summary>
        private static X509Certificate2 GetServerCertificate()
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Cognex, CNS, "ssl", "servercert.cer");
                if (!File.Exists(path))
                {
                    return null;
                }

                // Mono's Import throws PlatformNotSupportedException: the constructor reads the file.
                return new X509Certificate2(path);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(_evtLogSource, $"Exception in {nameof(GetServerCertificate)}\n{ex}", EventLogEntryType.Error);
            }

            return null;
        }

        private static List<string> GetCertificateSANs(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return new List<string>();
            }

            var sanList = new List<string>();
            // Each extension is re-wrapped as AsnEncodedData so Format(true) renders it as text
            // with one entry per line. Only the extension whose OID matches is split into entries.
            var extensions = cert.Extensions.GetEnumerator();
            while (extensions.MoveNext())
            {
                var current = extensions.Current;
                var asnData = new AsnEncodedData(current.Oid, current.RawData);
                if (asnData.Oid.Value.Equals("2.5.29.17"))
                {
                    var sans = asnData.Format(true).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // Mono writes an IP address entry as "Unknown (135)=" and its bytes in hex.
                    sanList.AddRange(sans.Select(san => san.StartsWith("Unknown (135)=") ? "IP Address=" + new IPAddress(SoapHexBinary.Parse(san.Substring(14)).Value) : san));
                }
            }

            return sanList;
        }

        /// <summary>
        /// Exact, case-insensitive string comparison; no wildcard or subnet matching is done.
        /// </summary>
        public bool DoAnyCertIPsMatch(string ip, List<string> certIps)
        {
            return certIps.Any(certId =>
                certId.Equals(ip, StringComparison.OrdinalIgnoreCase));
        }

        public bool DoAnyCertHostNamesMatch(string hostname, List<string> certHostNames)
        {
            return certHostNames.Any(certId =>
                certId.Equals(hostname, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetAllIPAddresses()
        {
            var list = new List<string>();
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.Supports(NetworkInterfaceComponent.IPv4) &&
                    adapter.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                            ip.Address.ToString() != "127.0.0.1")
                        {
                            list.Add(ip.Address.ToString());
                        }
                    }
                }
            }
            return list;
        }
    }
}
