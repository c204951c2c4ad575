/*
 * Installer found by installation tools through RunInstaller(true). It registers the service under
 * the same ServiceName that ControlService sets, running as LocalSystem with no username or
 * password.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ControlService.WindowsService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;

        private ServiceProcessInstaller ControlServiceProcessInstaller;
        private ServiceInstaller ControlServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
            // Sets the LocalSystem account again, after InitializeComponent has already set it.
            ControlServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
        }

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
            ControlServiceProcessInstaller = new ServiceProcessInstaller();
            ControlServiceInstaller = new ServiceInstaller();
            // 
            // ControlServiceProcessInstaller
            // 
            ControlServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            ControlServiceProcessInstaller.Password = null;
            ControlServiceProcessInstaller.Username = null;
            // 
            // ControlServiceInstaller
            // 
            ControlServiceInstaller.Description = "Cognex Network Server Service";
            ControlServiceInstaller.DisplayName = "Cognex Network Server";
            ControlServiceInstaller.ServiceName = "Cognex Network Server Service";
            // 
            // ProjectInstaller
            // 
            Installers.AddRange(new Installer[]
            {
                ControlServiceProcessInstaller,
                ControlServiceInstaller
            });
        }
    }
}
