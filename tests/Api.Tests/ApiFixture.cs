/*
 * Builds a throwaway environment for the web API tests. The constructor finds the repository root
 * by walking up from the test binaries and waits until the fixed ports are free. It then runs the
 * setup and start scripts into a fresh temporary folder, copies the API's build output there,
 * launches it under dotnet and polls until port 52447 accepts connections. The HttpClient it
 * exposes trusts the API's certificate only through the CA that setup wrote. Dispose reverses the
 * steps: it kills the API process tree, runs stop.sh and deletes the folder, while a failed start
 * runs the same Stop but keeps the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Api.Tests
{
    /// <summary>
    /// Sets up and starts the control service in a temporary folder (tools/setup.sh, tools/start.sh),
    /// then runs 002's management web API on https://127.0.0.1:52447 from a copy of its output
    /// folder (each start rewrites its appsettings.json). PostgreSQL with the database CognexAudit
    /// must answer on 127.0.0.1:5432 (.ci/run starts it).
    /// </summary>
    public sealed class ApiFixture : IDisposable
    {
        /// <summary>
        /// The ports the started processes listen on, 5753 being the API's audit listener.
        /// WaitForFreePorts waits until none of them has a listener, so a leftover run can't take a
        /// port or answer in place of this one.
        /// </summary>
        static readonly int[] Ports = { 52442, 52443, 52444, 52445, 52447, 5753 };

        readonly string _repo;
        readonly string _dir;
        Process _api;

        public HttpClient Client { get; }

        /// <summary>The folder the API runs from, with the appsettings.json it writes.</summary>
        public string ApiFolder => Path.Combine(_dir, "api");

        public ApiFixture()
        {
            _repo = AppContext.BaseDirectory;
            // Walks up one folder at a time until the solution file appears; if there is none, the
            // walk reaches the root and ends in an exception rather than looping forever.
            while (!File.Exists(Path.Combine(_repo, "Security.sln")))
                _repo = Path.GetDirectoryName(_repo.TrimEnd('/'));
            // Eight hex digits of a new GUID give each run its own short folder, e.g.
            // /tmp/api-tests-3f2a9c1b.
            _dir = Path.Combine(Path.GetTempPath(), "api-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var ssl = Path.Combine(_dir, "root", "ssl");

            // The ports are fixed: another run (the control service tests) must end first.
            WaitForFreePorts();
            try
            {
                Start(ssl);
            }
            catch
            {
                // The folder stays for its logs.
                Stop();
                throw;
            }

            // The test side trusts the API's certificate (the control service's, signed by the site CA).
            var ca = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(ssl, "cacert.pem")));
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
            {
                // Any error other than a chain error (a name mismatch, or no certificate at all)
                // rejects at once.
                if ((errors & ~SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    return false;
                // The chain is rebuilt with the site CA as its only root and no revocation check,
                // so acceptance depends on that CA alone and not on the machine's store.
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(cert);
            };
            // Relative paths such as api/Users resolve against this base address.
            Client = new HttpClient(handler) { BaseAddress = new Uri("https://127.0.0.1:52447/") };
        }

        /// <summary>
        /// The control service is built only when its exe is missing. Setup must run before the API
        /// starts, because setup makes the ssl folder whose cacert.pem the API is given.
        /// </summary>
        void Start(string ssl)
        {
            var service = Path.Combine(_repo, "007_ControlServiceWindowsService");
            if (!File.Exists(Path.Combine(service, "bin", "Debug", "Cognex.NetworkServer.ControlService.exe")))
                Run("dotnet", "build", Path.Combine(service, "007_ControlServiceWindowsService.csproj"));
            Run(Path.Combine(_repo, "tools", "setup.sh"), _dir);
            Run(Path.Combine(_repo, "tools", "start.sh"), _dir);

            var apiDir = Path.Combine(_dir, "api");
            var bin = Path.Combine(_repo, "002_CognexCNSMService", "bin", "Debug");
            // The whole build tree is copied so the API rewrites appsettings.json in the copy and
            // the build output stays the same between runs.
            foreach (var file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(apiDir, Path.GetRelativePath(bin, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // The API trusts the control service's certificate through the site CA (SSL_CERT_FILE).
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = apiDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { "Cognex.CNSM.Service.dll", "--ControlServiceAddress", "127.0.0.1" })
                psi.ArgumentList.Add(arg);
            psi.Environment["ASPNETCORE_ENVIRONMENT"] = "Production";
            psi.Environment["DOTNET_ENVIRONMENT"] = "Production";
            psi.Environment["SSL_CERT_FILE"] = Path.Combine(ssl, "cacert.pem");
            var log = new StreamWriter(Path.Combine(_dir, "api.log")) { AutoFlush = true };
            _api = Process.Start(psi);
            // Both streams feed one log, and the lock keeps lines from the two reader threads
            // apart; AutoFlush keeps the log complete when the start fails.
            _api.OutputDataReceived += (s, e) => { lock (log) log.WriteLine(e.Data); };
            _api.ErrorDataReceived += (s, e) => { lock (log) log.WriteLine(e.Data); };
            _api.BeginOutputReadLine();
            _api.BeginErrorReadLine();
            // Polls every 100 ms, giving up when the process exits or after 601 sleeps, about a
            // minute plus connect time.
            for (int i = 0; !Answers(52447); i++)
            {
                if (_api.HasExited || i > 600)
                    throw new InvalidOperationException("The API did not start: see " + Path.Combine(_dir, "api.log"));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only a SocketException counts as not answering; any other exception propagates.
        /// </summary>
        static bool Answers(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks once per second for up to 601 checks, about ten minutes; the error names the busy
        /// ports, e.g. "Ports in use by another run: 52443, 52447".
        /// </summary>
        static void WaitForFreePorts()
        {
            for (int i = 0; ; i++)
            {
                var busy = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).Intersect(Ports).ToList();
                if (busy.Count == 0)
                    return;
                if (i > 600)
                    throw new InvalidOperationException("Ports in use by another run: " + string.Join(", ", busy));
                Thread.Sleep(1000);
            }
        }

        // Output goes to folder/tools.log: start.sh leaves a process that keeps its output open.
        void Run(string file, params string[] args)
        {
            Directory.CreateDirectory(_dir);
            var psi = new ProcessStartInfo("bash") { WorkingDirectory = _repo, UseShellExecute = false };
            // bash -c receives the script as $0 and the arguments as $@, so each path stays one
            // word even with spaces.
            foreach (var arg in new[] { "-c", "\"$0\" \"$@\" >>\"" + Path.Combine(_dir, "tools.log") + "\" 2>&1", file }.Concat(args))
                psi.ArgumentList.Add(arg);
            using (var process = Process.Start(psi))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{file} failed ({process.ExitCode}): see {Path.Combine(_dir, "tools.log")}");
            }
        }

        /// <summary>
        /// _api is null when the failure came before the API launched. Kill(true) ends the API's
        /// whole process tree before stop.sh stops the services the scripts started.
        /// </summary>
        void Stop()
        {
            if (_api != null && !_api.HasExited)
            {
                _api.Kill(true);
                _api.WaitForExit();
            }
            Run(Path.Combine(_repo, "tools", "stop.sh"), _dir);
        }

        /// <summary>
        /// The client goes first, then the processes are stopped before their folder is deleted.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            Stop();
            Directory.Delete(_dir, true);
        }
    }
}
