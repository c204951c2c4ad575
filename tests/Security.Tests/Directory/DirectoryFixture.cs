/*
 * Starts a private slapd for the Directory test collection. It finds the tools folder by climbing
 * up from the test binaries, runs the start script on a new temp folder and checks that the script
 * wrote a pid file there. It then points the static LDAP connection settings at that server and
 * builds the client shared by the collection's tests. Dispose runs the stop script and deletes the
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Xunit;

namespace Security.Tests.Ldap
{
    /// <summary>
    /// A fresh slapd (tools/slapd-start.sh, seed loaded) in a temp folder on 127.0.0.1:52442,
    /// stopped and removed after the collection.
    /// </summary>
    public class DirectoryFixture : IDisposable
    {
        private readonly string _tools;
        /// <summary>
        /// A new GUID for each fixture, so each run gets its own data folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-tests-slapd-" + Guid.NewGuid().ToString("N"));

        public DirectoryFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent folder at a time from the output folder until it finds the start
            // script.
            while (!File.Exists(Path.Combine(dir, "tools", "slapd-start.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            _tools = Path.Combine(dir, "tools");

            Run("slapd-start.sh");
            // Another slapd on the port would answer the script's probe: ours must have started.
            Assert.True(File.Exists(Path.Combine(_folder, "slapd.pid")), "slapd did not start on 127.0.0.1:52442");

            // The settings are static, so every LDAP connection in the process, including ones the
            // tests open directly, goes to this server.
            LDAPConnectionFactory.Config = new LDAPConnectionConfig { Host = "127.0.0.1", Port = 52442 };
            Client = new LDAPClient();
        }

        public LDAPClient Client { get; private set; }

        public void Dispose()
        {
            Run("slapd-stop.sh");
            Directory.Delete(_folder, true);
        }

        private void Run(string script)
        {
            // Runs the script with bash, passing the script path and the data folder as two quoted
            // arguments.
            using (var process = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(_tools, script) + "\" \"" + _folder + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A nonzero exit code from either script fails the fixture.
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    [CollectionDefinition("Directory")]
    public class DirectoryCollection : ICollectionFixture<DirectoryFixture>
    {
    }
}
