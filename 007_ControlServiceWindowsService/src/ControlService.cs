/*
 * Runs the control application as a Windows service. OnStart stops any running instance of the
 * static ControlServiceApplication, then starts it with a ControlServiceFactory built from a new
 * LDAPClient and a new ControlServiceConfigurator. OnStop stops it again. Each start, stop and
 * failure is written to the Windows event log under the Product source.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using Cognex.NetworkServer.ControlService.Application;
using Cognex.NetworkServer.LDAP.Client;

namespace ControlService.WindowsService
{
    public class ControlService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Used as the event log source name for every entry this class writes.
        /// </summary>
        public const string Product = "Cognex Network Server";
        private IContainer components = null;

        public ControlService()
        {
            InitializeComponent();

            EventLog.WriteEntry(Product, "Cognex Network Server has been Initialized!",
                EventLogEntryType.Information);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Stop is called before Start, so a new start begins from a stopped application
                // even if an earlier run was left going.
                ControlServiceApplication.Stop();

                var configurator = new ControlServiceConfigurator();
                ControlServiceApplication.Start(new ControlServiceFactory(new LDAPClient(), configurator));
            }
            catch (Exception exc)
            {
                EventLog.WriteEntry(Product, exc.Message + Environment.NewLine + exc.StackTrace,
                    EventLogEntryType.Error);

                // If startup throws, the exception is logged and the service controller is asked
                // to stop the service. The return skips the started message.
                Stop();
                return;
            }

            EventLog.WriteEntry(Product, "Cognex Network Server has been Started!",
                EventLogEntryType.Information);
        }

        protected override void OnStop()
        {
            try
            {
                ControlServiceApplication.Stop();
            }
            catch (Exception exc)
            {
                // A failure while stopping is logged but not rethrown, so the stopped message
                // below is still written.
                EventLog.WriteEntry(Product, exc.Message + Environment.NewLine + exc.StackTrace,
                    EventLogEntryType.Error);
            }

            EventLog.WriteEntry(Product, "Cognex Network Server has been Stopped!",
                EventLogEntryType.Information);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Cognex Network Server Service";
        }

        #endregion
    }
}
