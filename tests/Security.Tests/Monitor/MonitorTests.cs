using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using Cognex.NetworkServer.Configuration.Common;
using Cognex.NetworkServer.Manager;
using Cognex.NetworkServer.Monitor;
using Security.Tests.ControlService;
using Xunit;

namespace Security.Tests.Monitor
{
    /// <summary>
    /// The monitor's real SystemTrayView against the services ControlServiceFixture runs: its
    /// private status and certificate checks are called by reflection. Windows Forms under Mono
    /// needs an X display: run under xvfb-run.
    /// </summary>
    [Collection("ControlService")]
    public class MonitorTests : IDisposable
    {
        private readonly SystemTrayView _view;

        public MonitorTests(ControlServiceFixture fixture)
        {
            // The stand-in's services table and Mono's registry (006 finds openssl through it) lie
            // beside the data folder that setup links the program's data folder to.
            string folder = Path.GetDirectoryName(ReadLink(CommonConfig.RootFolder));
            Environment.SetEnvironmentVariable("SECURITY_SERVICES", Path.Combine(folder, "services"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            _view = new SystemTrayView();
            // The constructor's first status update checks the certificate and may show a notice;
            // while one is open, the check does nothing.
            CloseNotifications();
        }

        public void Dispose()
        {
            CloseNotifications();
            _view.Dispose();
        }

        [Fact]
        public void Status_RunningWhileBothServicesRun_NotRunningWhenSlapdStops()
        {
            Call("SetServerStatus");
            Assert.Equal("Cognex Directory Server is running", NotifyIconText);

            using (var slapd = new ServiceController("OpenLDAP-slapd"))
            {
                slapd.Stop();
                try
                {
                    slapd.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    Call("SetServerStatus");
                    Assert.Equal("Cognex Directory Server is not running", NotifyIconText);
                }
                finally
                {
                    slapd.Start();
                    slapd.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
        }

        [Fact]
        public void Certificate_NoticeWhenTheAlternativeNamesMissThisHost_QuietWhenTheyHaveThem()
        {
            string serverCert = Path.Combine(CommonConfig.RootFolder, "ssl", "servercert.cer");
            byte[] original = File.ReadAllBytes(serverCert);
            int filters = MessageFilters.Count;
            try
            {
                MakeServerCertificate(serverCert, "localhost", new List<string> { "localhost" }, new List<string> { "127.0.0.1" });
                Call("CheckCertificate");
                string notice = CertErrorMsg;
                Assert.StartsWith("The server certificate does not match these names of this computer:", notice);
                Assert.Contains("• Host name: " + Environment.MachineName, notice);
                Assert.NotEmpty(Notification.CurrentNotifications);
                CloseNotifications();
                Assert.Equal(filters, MessageFilters.Count);

                var hostNames = new List<string> { Dns.GetHostEntry(Dns.GetHostName()).HostName, Environment.MachineName };
                MakeServerCertificate(serverCert, Dns.GetHostName(), hostNames, _view.GetAllIPAddresses());
                Call("CheckCertificate");
                Assert.Null(CertErrorMsg);
                Assert.Empty(Notification.CurrentNotifications);

                // A server certificate for these names signed by the site CA, its key taken from a
                // combined key and certificate file, into a folder of its own while ssl holds the CA.
                string root = Path.Combine(Path.GetTempPath(), "security-tests-monitor-" + Guid.NewGuid().ToString("N"));
                try
                {
                    var ctrl = new CertificateDataCtrl();
                    var sslConfig = CertificateDataCtrl.CreateSslConfig(Dns.GetHostName(), CertificateDataCtrl.GetSubjectAlternativeNames(hostNames, null));
                    ctrl.ConfigureDefaultCertificates(root, sslConfig, CertificateDataCtrl.GetSSLCACertTemplate(), CertificateDataCtrl.GetSSLServerCertTemplate());
                    string combined = Path.Combine(root, "ca.pem"), key = Path.Combine(root, "cakey.pem");
                    File.WriteAllText(combined, File.ReadAllText(CertificateDataCtrl.CAPath(root)) + File.ReadAllText(CertificateDataCtrl.CAKeyPath(root)));
                    Assert.True(ctrl.GetKeyFromCert(combined, key));
                    Assert.True(ctrl.CreateServerKeyFromCA(root, key, CertificateDataCtrl.CAPath(root), sslConfig, "server", true, CertificateDataCtrl.GetSSLServerCertTemplate()));
                    Assert.True(File.Exists(CertificateDataCtrl.CACerPath(root)) && File.Exists(CertificateDataCtrl.ServerCerCertPath(root, "server")));
                }
                finally
                {
                    Directory.Delete(root, true);
                }
            }
            finally
            {
                File.WriteAllBytes(serverCert, original);
            }
        }

        private string NotifyIconText
        {
            get { return ((NotifyIcon)Field("_notifyIcon")).Text; }
        }

        /// <summary>
        /// Mono's list of the application's message filters.
        /// </summary>
        private static System.Collections.ArrayList MessageFilters
        {
            get { return (System.Collections.ArrayList)typeof(Application).GetField("message_filters", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
        }

        private string CertErrorMsg
        {
            get { return (string)Field("_certErrorMsg"); }
        }

        private void Call(string method)
        {
            typeof(SystemTrayView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, null);
        }

        private object Field(string name)
        {
            return typeof(SystemTrayView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view);
        }

        private static void CloseNotifications()
        {
            foreach (var notification in Notification.CurrentNotifications.ToList())
            {
                notification.Close();
            }
        }

        /// <summary>
        /// A site CA and a server certificate with these alternative names, made by 006 in a
        /// folder of their own; the server certificate (.cer) is copied to target.
        /// </summary>
        private static void MakeServerCertificate(string target, string server, List<string> hostNames, List<string> ips)
        {
            string root = Path.Combine(Path.GetTempPath(), "security-tests-monitor-" + Guid.NewGuid().ToString("N"));
            try
            {
                var sslConfig = CertificateDataCtrl.CreateSslConfig(server, CertificateDataCtrl.GetSubjectAlternativeNames(hostNames, ips));
                new CertificateDataCtrl().ConfigureDefaultCertificates(root, sslConfig,
                    CertificateDataCtrl.GetSSLCACertTemplate(), CertificateDataCtrl.GetSSLServerCertTemplate());
                File.Copy(CertificateDataCtrl.ServerCerCertPath(root), target, true);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static string ReadLink(string path)
        {
            using (var process = Process.Start(new ProcessStartInfo("readlink", "-f \"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                return process.StandardOutput.ReadToEnd().Trim();
            }
        }
    }
}
