/*
 * Streams the certificate authority installer from a path relative to the certificate service's
 * base address.
 */
using Cognex.CNSM.Service.Services.CNS;
using System.IO;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsCertInstallerRepo : ICertInstallerRepo
    {
        private CertHttpService _certService;

        public CnsCertInstallerRepo(CertHttpService certHttpService)
        {
            _certService = certHttpService;
        }

        public async Task<Stream> GetCertificateInstaller()
        {
            var response = await _certService.Client.GetStreamAsync("cert-install/Cognex%20Certificate%20Authority%20Installer.exe");
            return response;
        }
    }
}
