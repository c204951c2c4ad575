/*
 * Declares two WCF web contracts that map fixed GET paths to operations returning raw streams. One
 * serves a detector page, an animated image and the installer; the other serves an installer page,
 * the installer, the CA certificate in .cer and .pem form, scripts, images and language files. The
 * empty template binds an operation to the base address itself. Both contracts expose the
 * installer at the same relative path, so each host serves it under its own base address.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ControlService
{
    [ServiceContract]
    internal interface ICertificateDetectionHost
    {
        [OperationContract, WebGet(UriTemplate = "")]
        System.IO.Stream GetDetector();

        [OperationContract, WebGet(UriTemplate = "/Cognex Certificate Authority Installer.exe")]
        System.IO.Stream GetCertificateInstaller();

        [OperationContract, WebGet(UriTemplate = "/preloader_anim.gif")]
        System.IO.Stream GetAnimatedPreloader();
    }

    [ServiceContract]
    internal interface ICertificateInstallationHost
    {
        [OperationContract, WebGet(UriTemplate = "")]
        System.IO.Stream GetCertInstallerPage();

        [OperationContract, WebGet(UriTemplate = "/Cognex Certificate Authority Installer.exe")]
        System.IO.Stream GetCertificateInstaller();

        [OperationContract, WebGet(UriTemplate = "/cacert.cer")]
        System.IO.Stream GetCaCertCer();

        [OperationContract, WebGet(UriTemplate = "/cacert.pem")]
        System.IO.Stream GetCaCertPem();

        [OperationContract, WebGet(UriTemplate = "/scripts/cert-install.js")]
        System.IO.Stream GetCertInstallScript();

        /// <summary>
        /// The two path segments after /scripts/lib/ bind to the parameters, so a request for
        /// /scripts/lib/a/b.js calls this with lib "a" and script "b.js".
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "/scripts/lib/{lib}/{script}")]
        System.IO.Stream GetScripts_Lib(string lib, string script);

        [OperationContract, WebGet(UriTemplate = "/images/cognex-logo.png")]
        System.IO.Stream GetLogoImage();

        [OperationContract, WebGet(UriTemplate = "/images/favicon.ico")]
        System.IO.Stream GetFavicon();

        /// <summary>
        /// The last path segment is passed as langResource, so each language file is fetched by its
        /// name under /languages/.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "/languages/{langResource}")]
        System.IO.Stream GetLang(string langResource);
    }

}
