// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController):
// Mono's ServiceController throws NotImplementedException. Only the members that folders 008, 009
// and 010 use. The services are listed in a text file named by the environment variable
// SECURITY_SERVICES (default /tmp/security-run/services), one line per service:
//     name|display name|pid file|start command
// A controller matches a line by name or display name (as Windows accepts both); an unknown name
// throws InvalidOperationException, as Windows does for a service that is not installed.
// Status is Running while the pid file names a live process, else Stopped. Start runs the start
// command with /bin/sh -c without waiting for it; Stop sends SIGTERM to the pid.
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Automatic = 2,
        Manual = 3
    }

    public class ServiceController : IDisposable
    {
        private const int SIGTERM = 15;
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        public ServiceControllerStatus Status
        {
            get { return IsAlive(ReadPid()) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Start()
        {
            // Mono splits Arguments as a shell would: the command goes in double quotes, escaped.
            var command = Find()[3].Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
            using (Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false }))
            {
            }
        }

        public void Stop()
        {
            var pid = ReadPid();
            if (!IsAlive(pid))
            {
                throw new InvalidOperationException("Cannot stop " + _name + " service: it is not running.");
            }

            kill(pid, SIGTERM);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }

                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The table line of this service: name, display name, pid file, start command.
        /// </summary>
        private string[] Find()
        {
            var table = Environment.GetEnvironmentVariable("SECURITY_SERVICES") ?? "/tmp/security-run/services";
            var line = File.Exists(table)
                ? File.ReadAllLines(table).Select(l => l.Split(new[] { '|' }, 4)).FirstOrDefault(f => f.Length == 4 &&
                    (f[0].Equals(_name, StringComparison.OrdinalIgnoreCase) || f[1].Equals(_name, StringComparison.OrdinalIgnoreCase)))
                : null;
            if (line == null)
            {
                throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
            }

            return line;
        }

        private int ReadPid()
        {
            var pidFile = Find()[2];
            int pid;
            return File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile).Trim(), out pid) ? pid : 0;
        }

        /// <summary>
        /// A zombie (state Z in /proc/pid/stat) counts as ended.
        /// </summary>
        private static bool IsAlive(int pid)
        {
            try
            {
                var stat = File.ReadAllText("/proc/" + pid + "/stat");
                return pid > 0 && stat[stat.LastIndexOf(')') + 2] != 'Z';
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);
    }
}
