/*
 * Manages a SQL Server LocalDB instance by running the sqllocaldb command-line tool as a child
 * process. Each public check or action builds an argument string and passes it to ExecuteProcess.
 * ExecuteProcess captures standard output and judges success by a timely exit and the absence of
 * error words. Initialize chains these steps: availability, then existence and creation, then
 * running state and start. It then records the result in AuditServiceConfig and writes that
 * section back through AppsettingsRepo.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Timers;

namespace Cognex.CNSM.Service.Services.LocalDb
{
    public class localDbService2019 : ILocalDbService
    {
        private const string ExecutableName = "sqllocaldb";
        /// <summary>
        /// Milliseconds that WaitForExit allows once output has been read.
        /// </summary>
        private const int ProcessTimeout = 5000;
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;
        public localDbService2019(ILoggerFactory loggerFactory, IConfiguration configuration)
        {
            _logger = loggerFactory.CreateLogger<localDbService2019>();
            _configuration = configuration;
        }

        public bool CreateInstance(string name)
        {
            string output;

            return ExecuteProcess(ExecutableName, $" create {QuoteArgument(name)}", out output);
        }

        public void Initialize(string name)
        {

            
            // The AuditServiceConfig section must exist; Get returns null for a missing section.
            var auditServerConfig = _configuration.GetSection("AuditServiceConfig").Get<Models.AuditServiceConfig>();
            
            if (IsAvailable())
            {
                // The results of CreateInstance and Start are not checked, so LocalAvailable
                // becomes true whenever the tool itself runs.
                if (!InstanceExists(name))
                    CreateInstance(name);
                if (!IsRunning(name))
                    Start(name);

                auditServerConfig.LocalAvailable = true;
                
            }
            else
            {
                // With no LocalDB, UseLocal is forced off, so Startup uses the Database connection
                // string on later reads.
                auditServerConfig.LocalAvailable = false;
                auditServerConfig.UseLocal = false;
                
            }
            Repos.AppsettingsRepo.AddOrUpdateAppSetting("AuditServiceConfig", auditServerConfig);
        }

        public bool InstanceExists(string name)
        {
            string output;

            var result = ExecuteProcess(ExecutableName, " info", out output);

            // This is a substring match on the full instance list, so a name like Cognex also
            // matches an instance called CognexTest.
            return result && output.Contains(name, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsAvailable()
        {

            string output;

            // Running the tool with no arguments counts as available when it starts and prints
            // neither error nor failed. A missing executable throws inside ExecuteProcess and
            // yields false.
            if (ExecuteProcess(ExecutableName, string.Empty, out output))
            {
                return true;
            }

            return false;
        }

        public bool IsRunning(string name)
        {
            string output;

            var result = ExecuteProcess(ExecutableName, $" info {QuoteArgument(name)}", out output);

            // The state is read from the info text; any output containing running, in any case,
            // counts.
            return result && output.Contains("running", StringComparison.InvariantCultureIgnoreCase);
        }

        public bool Start(string name)
        {
            string output;

            var result = ExecuteProcess(ExecutableName, $" start {QuoteArgument(name)}", out output);

            return result && output.Contains("started", StringComparison.InvariantCultureIgnoreCase);
        }

        private static string QuoteArgument(string value)
        {
            // Wraps the value in double quotes after removing any inner quotes: a"b becomes "ab",
            // and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private bool ExecuteProcess(string executableName, string args, out string output)
        {
            var psi = new ProcessStartInfo
            {
                FileName = executableName,
                Arguments = args,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            output = String.Empty;
            using (var p = new Process())
            {
                p.StartInfo = psi;

                try
                {
                    p.Start();
                    // Output is read fully before waiting, so the pipe cannot fill while the
                    // process is waited on. ReadToEnd has no timeout of its own, so the 5 second
                    // limit starts only once stdout closes.
                    output = p.StandardOutput.ReadToEnd();

                    // Don't wait for process to finish indefinitely 
                    var exitedBeforeTimeout = p.WaitForExit(ProcessTimeout);
                    // The exit code is never read. Failure means a timeout, or the words error or
                    // failed anywhere in the output, ignoring case.
                    if (!exitedBeforeTimeout || output.Contains("error", StringComparison.OrdinalIgnoreCase) || output.Contains("failed", StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.LogError($"Error executing process: {executableName} {args}");
                        _logger.LogError(output);
                        return false;
                    }

                    _logger.LogInformation(output);
                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions, such as the executable not being found, are logged and reported
                    // as false rather than rethrown.
                    _logger.LogError(ex.Message);
                    return false;
                }
            }
        }
    }
}
