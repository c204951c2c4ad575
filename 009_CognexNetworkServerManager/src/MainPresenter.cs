using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Cognex.NetworkServer.ControlService.Application;

namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// What the pages share: the main window, the control service configurator and the UI thread.
    /// </summary>
    public class MainPresenter
    {
        private readonly Form _view;
        private readonly string _title;

        /// <summary>
        /// Create it on the view's UI thread after the view: InvokeToMain is that thread's context.
        /// </summary>
        public MainPresenter(Form view, ControlServiceConfigurator configurator)
        {
            // The data controls register themselves with RootDataCtrl in their static constructors.
            CertificateDataCtrl.Init();
            ServicesDataCtrl.Init();
            LdapDataCtrl.Init();

            _view = view;
            _title = view.Text;
            Configurator = configurator;
            InvokeToMain = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        /// <summary>
        /// No page runs work in the background here, so the pages are never locked.
        /// </summary>
        public bool IsWorking
        {
            get { return false; }
        }

        public ControlServiceConfigurator Configurator { get; private set; }

        public SynchronizationContext InvokeToMain { get; private set; }

        /// <summary>
        /// The window title names the server certificate that BasePresenter.Cert last read.
        /// </summary>
        public void UpdateViewsWithCertDetails()
        {
            X509Certificate2 cert = BasePresenter.Cert.ServerCertificate;
            _view.Text = cert == null ? _title : string.Format("{0} - {1}", _title, cert.Subject);
        }

        public virtual DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(_view, text, caption, buttons, icon, defaultButton);
        }
    }
}
