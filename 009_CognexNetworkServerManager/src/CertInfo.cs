using System.Security.Cryptography.X509Certificates;

namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// The server certificate the control service uses, read again by UpdateCertInfo.
    /// </summary>
    public class CertInfo
    {
        /// <summary>
        /// Null while the control service has no server certificate.
        /// </summary>
        public X509Certificate2 ServerCertificate { get; private set; }

        public void UpdateCertInfo()
        {
            ServerCertificate = CertificateDataCtrl.GetServerCertificate();
        }
    }
}
