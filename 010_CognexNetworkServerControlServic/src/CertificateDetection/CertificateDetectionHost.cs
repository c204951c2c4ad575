/*
 * Serves the static files of the certificate detection pages over WCF web endpoints. Each public
 * method sets a 200 status and a content type on the current web response, then returns a
 * read-only stream on a fixed path relative to the process's current directory. The installer
 * download also gets a content-disposition header whose file name embeds the configured LDAP host
 * passed through HexStringHelper.ConvertStringToHex.
 */
using System.ServiceModel.Web;
using System.IO;
using System.Net;
using System;
using Cognex.NetworkServer.LDAP.Client;

namespace Cognex.NetworkServer.ControlService.Application.CertificateDetection
{
    public class CertificateDetectionHost : ICertificateDetectionHost
    {

        public Stream GetDetector()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return LoadFile(@".\CertificateDetection\detector.html");
        }

        public Stream GetCertificateInstaller()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/x-msdownload";
            WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition",
                $"attachment;filename=\"Cognex Certificate Authority Installer_{HexStringHelper.ConvertStringToHex(LDAPConnectionFactory.Config.Host)}.exe\"");
            return LoadFile("Cognex Certificate Authority Installer.exe");
        }

        public Stream GetAnimatedPreloader()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "image/gif";
            return LoadFile(@".\CertificateDetection\preloader_anim.gif");
        }

        /// <summary>
        /// Any exception from File.Open, such as a missing file or a sharing conflict, is swallowed
        /// and reported as a null stream. The 200 status set by the caller stays in place.
        /// </summary>
        private Stream LoadFile(string fileName)
        {
            try
            {
                return File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
            }

            return null;
        }

        public Stream GetCertInstallerPage()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return LoadFile(@".\CertificateDetection\cert-install.html");
        }
    }
}
