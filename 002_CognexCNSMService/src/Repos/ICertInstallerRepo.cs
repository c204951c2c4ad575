/*
 * Declares a single asynchronous call that supplies the certificate installer as a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface ICertInstallerRepo
    {
        Task<Stream> GetCertificateInstaller();
    }
}
