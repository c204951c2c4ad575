/*
 * Drives the manager's services page the way a user would: buttons on a real ServicesView are
 * clicked, and the presenter's own state check, the view's enabled flags and the recorded message
 * boxes are then compared with what should follow. Every test works against the same running
 * services from the shared fixture, so each one puts things back before it ends: it restarts the
 * service, restores the config or sets the factory password again. Dispose resets the process-wide
 * certificate callback and the static Session credentials that the presenter and LogIn change.
 * WaitForService polls the control service's port so that later steps find it answering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Cognex.NetworkServer.Configuration.Common;
using Cognex.NetworkServer.ControlService.Application;
using Cognex.NetworkServer.Manager;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Security.Tests.ControlService;
using Xunit;
using ServiceStatus = Cognex.NetworkServer.Manager.ServicesPresenter.ServiceStatus;

namespace Security.Tests.Manager
{
    /// <summary>
    /// The manager's services page (ServicesPresenter with the real ServicesView, its buttons
    /// clicked) against the services ControlServiceFixture runs. Windows Forms under Mono needs an
    /// X display: run under xvfb-run.
    /// </summary>
    [Collection("ControlService")]
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// Captured when the field is initialised, before the presenter's constructor runs, so
        /// Dispose can restore whatever callback the process had before.
        /// </summary>
        private readonly RemoteCertificateValidationCallback _validation = ServicePointManager.ServerCertificateValidationCallback;
        private readonly ControlServiceFixture _fixture;
        private readonly Main _main;
        private readonly ServicesView _view = new ServicesView();
        private readonly ServicesPresenter _presenter;

        public ServicesTests(ControlServiceFixture fixture)
        {
            // The stand-in's services table lies beside the data folder that setup links the
            // program's data folder to.
            string link = ReadLink(CommonConfig.RootFolder);
            // The value is the "services" file next to the resolved data folder. If the data
            // folder resolves to /x/data, the value is /x/services. It is set before Main and the
            // presenter are created.
            Environment.SetEnvironmentVariable("SECURITY_SERVICES", Path.Combine(Path.GetDirectoryName(link), "services"));
            _fixture = fixture;
            // Main records message boxes instead of showing them, so tests can assert on
            // _main.Messages.
            _main = new Main();
            _presenter = new ServicesPresenter(_main, _view);
            // Brings the view's flags in line with the current service state before any test
            // clicks.
            _presenter.UpdateControls();
        }

        public void Dispose()
        {
            // The presenter installs its own certificate check and logs the session in.
            ServicePointManager.ServerCertificateValidationCallback = _validation;
            // Session is static, so credentials set by LogIn would otherwise carry over into the
            // next test.
            Session.UserName = "adminserver";
            Session.Password = "adminserver";
        }

        [Fact]
        public void StopThenStart_TheStateFollows()
        {
            // The click goes through the view's real button handler, and GetServiceState then asks
            // for the actual state rather than reading the view.
            Click("_stopButton");
            Assert.Equal(ServiceStatus.Stopped, _presenter.GetServiceState());
            _presenter.UpdateControls();
            // The tuple is ordered running, Start enabled, Stop enabled, Set admin enabled. When
            // stopped, only Start is enabled.
            Assert.Equal((false, true, false, false), (_view.AreServicesRunning, _view.IsStartEnabled, _view.IsStopEnabled, _view.IsSetAdminEnabled));

            Click("_startButton");
            Assert.Equal(ServiceStatus.Running, _presenter.GetServiceState());
            // The view's flags are read only after UpdateControls refreshes them from the new
            // state.
            _presenter.UpdateControls();
            Assert.Equal((true, false, true, true), (_view.AreServicesRunning, _view.IsStartEnabled, _view.IsStopEnabled, _view.IsSetAdminEnabled));
            // Neither click raised a message box. A failed start would have recorded one.
            Assert.Empty(_main.Messages);
            // Lets the next test find the control service answering.
            WaitForService();
        }

        [Fact]
        public void StopProgram_WithAuditOn_EndsTheServiceAndSlapdWithinTheWait()
        {
            // Port 0 lets the OS choose a free loopback port. The listener only gives the audit
            // client somewhere that accepts connections, and nothing is read from it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var original = _fixture.Client.ServiceConfigurator.GetServiceConfig();
            // Works on a clone so that original stays unchanged for the restore in finally.
            var config = original.Clone();
            config.AuditClientEnabled = true;
            config.AuditServerHost = "127.0.0.1";
            config.AuditServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            _fixture.Client.ServiceConfigurator.SetServiceConfig(config);
            try
            {
                // As the monitor's Exit runs it; the manager waits up to 30 s for the service.
                var manager = Path.Combine(_fixture.Repository, "008_CognexNetworkServerMonitor", "bin", "Debug", "Cognex Network Server Manager.exe");
                var watch = Stopwatch.StartNew();
                // Runs the built manager under mono with -stop as a separate process, with its bin
                // folder as the working directory.
                using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + manager + "\" -stop") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(manager) }))
                {
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }
                // The 20 s bound is tighter than the manager's own 30 s wait, so passing shows the
                // stop finished well inside it.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "stopped in " + watch.Elapsed);
                Assert.Equal(ServiceStatus.Stopped, _presenter.GetServiceState());
                // The connection must be refused, which shows nothing listens on that port any
                // more.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 52442).Dispose());
            }
            finally
            {
                listener.Stop();
                // Refreshes the view from the stopped state before clicking Start, whether or not
                // the assertions passed.
                _presenter.UpdateControls();
                Click("_startButton");
                WaitForService();
                // The original config is restored last, once the service answers again.
                _fixture.Client.ServiceConfigurator.SetServiceConfig(original);
            }
        }

        [Fact]
        public void SetPassword_LogsInWithIt_AndAWrongCurrentPasswordOrAMismatchIsRefused()
        {
            // A wrong current password is refused, and the exact message names the user.
            SetPassword("wrong", "changed1", "changed1");
            Assert.Equal("Error: Invalid password for user adminserver.", _main.Messages.Last());

            SetPassword("adminserver", "changed1", "other1");
            Assert.StartsWith("Error: ", _main.Messages.Last());
            // The view shows the error, and the direct presenter call throws with the
            // PasswordsDidntMatch code.
            Assert.Equal((int)ErrorCodes.PasswordsDidntMatch,
                Assert.Throws<CDSException>(() => _presenter.SetAdminUserPassword("adminserver", "changed1", "other1")).MessageCDSID);

            SetPassword("adminserver", "changed1", "changed1");
            Assert.Equal("Success: The password has been set.", _main.Messages.Last());
            try
            {
                // Logging in with the new password shows the service accepted it.
                Assert.Equal("adminserver", LogIn("changed1").UserName);
            }
            finally
            {
                // Sets the factory password again so later tests and Dispose's credentials still
                // work.
                _presenter.SetAdminUserPassword("changed1", "adminserver", "adminserver");
            }
        }

        [Fact]
        public void ResetAdminserver_GivesTheFactoryPasswordBack()
        {
            // The password is changed first, so the reset has something to undo.
            _presenter.SetAdminUserPassword("adminserver", "changed2", "changed2");

            Click("_resetButton");
            // Exactly one message is recorded, so no error came before the success.
            Assert.Equal(new[] { "Success: User adminserver has been reset to the factory default." }, _main.Messages);
            // Waits for the control service to answer before logging in.
            WaitForService();
            Assert.Equal("adminserver", LogIn("adminserver").UserName);
        }

        /// <summary>
        /// Find with true searches nested controls, and Single throws if the name is missing or
        /// used twice.
        /// </summary>
        private void Click(string button)
        {
            ((Button)_view.Controls.Find(button, true).Single()).PerformClick();
        }

        private void SetPassword(string current, string newPassword, string verify)
        {
            _view.CurrentPassword = current;
            _view.NewPassword = newPassword;
            _view.VerifyPassword = verify;
            Click("_setPasswordButton");
        }

        private static AuthorizedUser LogIn(string password)
        {
            Session.UserName = "adminserver";
            Session.Password = password;
            // The static Session credentials set above are used by the secure client for this
            // call.
            return new CDSClient(ControlServiceFixture.Secure).Session.GetSession("adminserver");
        }

        /// <summary>
        /// The control service answers some seconds after its process runs.
        /// </summary>
        private static void WaitForService()
        {
            // Makes at most 300 tries with 200 ms between them, which is about 60 s, and returns
            // at the first connection that succeeds. If every try fails it returns quietly, and
            // the next step then fails.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 52443))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        private static string ReadLink(string path)
        {
            // readlink -f gives the canonical absolute path with symlinks resolved, and Trim drops
            // its trailing newline.
            using (var process = Process.Start(new ProcessStartInfo("readlink", "-f \"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                return process.StandardOutput.ReadToEnd().Trim();
            }
        }

        /// <summary>
        /// Records the message boxes; Cancel stops the presenter's retry of a failed start.
        /// </summary>
        private class Main : MainPresenter
        {
            public Main()
                : base(new Form { Text = "Manager" }, new ControlServiceConfigurator())
            {
            }

            public List<string> Messages { get; } = new List<string>();

            public override DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                // Entries come out as caption then text, for example "Error: ...", which is the
                // form the tests match.
                Messages.Add(caption + ": " + text);
                // Returning Cancel stops the presenter retrying a failed start, so a failure
                // records one message and returns.
                return DialogResult.Cancel;
            }
        }
    }
}
