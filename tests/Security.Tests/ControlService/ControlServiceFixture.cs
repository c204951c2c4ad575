/*
 * Starts the control service once for a test collection. The constructor finds the repository by
 * walking up to tools/setup.sh and runs setup and start into a unique temporary folder. It then
 * pins certificate checks to the server certificate that setup wrote, sets the session
 * credentials, creates the client, and loads and starts a second LDAP server for the import tests.
 * Dispose kills that server through its pid file and, even if that fails, runs stop.sh and deletes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Cognex.NetworkServer.ServiceBase.Internal;
using Xunit;

namespace Security.Tests.ControlService
{
    /// <summary>
    /// The control service as a user runs it: tools/setup.sh into a temp folder, then
    /// tools/start.sh (slapd and 007 under mono-service on 127.0.0.1), and a second directory
    /// (import.conf, import.ldif) on 127.0.0.1:52450 for the user import. The client logs in as
    /// adminserver and trusts only the server certificate that setup made.
    /// </summary>
    public class ControlServiceFixture : IDisposable
    {
        public const string Secure = "https://127.0.0.1:52443/ControlService";
        public const string Manage = "http://127.0.0.1:52444/Admin";
        public const int ImportPort = 52450;

        /// <summary>
        /// A full GUID gives every fixture instance its own folder under the temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-tests-service-" + Guid.NewGuid().ToString("N"));
        private readonly string _tools;

        public ControlServiceFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "tools", "setup.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            Repository = dir;
            _tools = Path.Combine(dir, "tools");

            Run("bash", Quote(Path.Combine(_tools, "setup.sh")) + " " + Quote(_folder));
            Run("bash", Quote(Path.Combine(_tools, "start.sh")) + " " + Quote(_folder));

            var serverCertificate = File.ReadAllBytes(Path.Combine(_folder, "root", "ssl", "servercert.cer"));
            // Process-wide callback: any certificate whose raw bytes differ from servercert.cer is
            // refused, even one the site CA signed.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate != null && certificate.GetRawCertData().SequenceEqual(serverCertificate);
            // Session is static, so every test in the process runs as adminserver.
            Session.UserName = "adminserver";
            Session.Password = "adminserver";
            Client = new CDSClient(Secure);

            var import = Path.Combine(_folder, "import");
            Directory.CreateDirectory(Path.Combine(import, "data"));
            var test = Path.Combine(dir, "tests", "Security.Tests", "ControlService");
            // @DIR in the template becomes the import folder, so its data, and the slapd.pid that
            // Dispose reads, live under the temp folder.
            File.WriteAllText(Path.Combine(import, "slapd.conf"), File.ReadAllText(Path.Combine(test, "import.conf")).Replace("@DIR", import));
            // slapadd writes the LDIF into the database offline, so it must run before slapd
            // starts.
            Run("slapadd", "-f " + Quote(Path.Combine(import, "slapd.conf")) + " -l " + Quote(Path.Combine(test, "import.ldif")));
            // Run waits for the command to exit, so this relies on slapd returning once it has
            // forked into the background.
            Run("slapd", "-h ldap://127.0.0.1:" + ImportPort + "/ -f " + Quote(Path.Combine(import, "slapd.conf")));
        }

        public string Repository { get; private set; }

        /// <summary>
        /// The folder the service serves its pages and Help from (007 sets the current folder to it).
        /// </summary>
        public string AdminGui
        {
            get { return Path.Combine(Repository, "007_ControlServiceWindowsService", "bin", "Debug", "AdminGUI"); }
        }

        public IControlServiceClient Client { get; private set; }

        public string ServiceLog
        {
            get { return File.ReadAllText(Path.Combine(_folder, "service.log")); }
        }

        public void Dispose()
        {
            try
            {
                // The single quotes pass $(cat ...) to sh intact, and sh expands it to the pid in
                // the file.
                Run("sh", "-c 'kill $(cat " + Quote(Path.Combine(_folder, "import", "slapd.pid")) + ")'");
            }
            finally
            {
                Run("bash", Quote(Path.Combine(_tools, "stop.sh")) + " " + Quote(_folder));
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Double quotes make the argument splitting of ProcessStartInfo keep a path with spaces as
        /// one argument.
        /// </summary>
        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + " " + arguments + " failed");
            }
        }
    }

    /// <summary>
    /// Test classes in the "ControlService" collection share one fixture instance, so the service
    /// starts once for the whole collection.
    /// </summary>
    [CollectionDefinition("ControlService")]
    public class ControlServiceCollection : ICollectionFixture<ControlServiceFixture>
    {
    }
}
