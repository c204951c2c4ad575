/*
 * Serves the certificate installation page and its scripts, images and language files, the CA
 * certificate in .cer and .pem form, and the installer executable over WCF web endpoints. Every
 * method sets a 200 status and content type before opening the file, so a missing file still
 * answers 200 with a null stream. Fixed paths are relative to the process's current directory. The
 * CA certificate paths come from CertificateDataCtrl, using the application root and "ssl".
 * GetScripts_Lib and GetLang take file names from the request and pass a folder to LoadFile.
 */
using System.ServiceModel.Web;
using System.IO;
using System.Net;
using System;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.Manager;

namespace Cognex.NetworkServer.ControlService.Application.CertificateInstallation
{
    public class CertificateInstallationHost : ICertificateInstallationHost
    {
        public Stream GetCertificateInstaller()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/x-msdownload";
            // The download name embeds the configured LDAP host after
            // HexStringHelper.ConvertStringToHex.
            WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition",
                $"attachment;filename=\"Cognex Certificate Authority Installer_{HexStringHelper.ConvertStringToHex(LDAPConnectionFactory.Config.Host)}.exe\"");
            return LoadFile("Cognex Certificate Authority Installer.exe");
        }


        public Stream GetCaCertCer()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/x-msdownload";
            WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition",
                $"attachment;filename=\"cacert.cer\"");
            return LoadFile(
                CertificateDataCtrl.CACerPath(ControlServiceApplication.GetRootFolder(),
                    "ssl"));
        }

        public Stream GetCaCertPem()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/x-msdownload";
            WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition",
                $"attachment;filename=\"cacert.pem\"");
            return LoadFile(
                CertificateDataCtrl.CAPath(ControlServiceApplication.GetRootFolder(),
                    "ssl"));
        }

        public Stream GetCertInstallerPage()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return LoadFile(@".\CertificateInstall\cert-install.html");
        }

        public Stream GetCertInstallScript()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/javascript";
            return LoadFile(@".\CertificateInstall\scripts\cert-install.js");
        }

        public Stream GetScripts_Lib(string lib, string script)
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/javascript";
            // lib and script are joined with a backslash. For example "jquery" and "jquery.min.js"
            // become ".\CertificateInstall\scripts\lib\jquery\jquery.min.js" once LoadFile
            // prefixes the folder.
            return LoadFile(lib + @"\" + script, @".\CertificateInstall\scripts\lib\");
        }

        public Stream GetLogoImage()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "image/png";
            return LoadFile(@".\CertificateInstall\images\cognex-logo.png");
        }

        public Stream GetFavicon()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "image/ico";
            return LoadFile(@".\CertificateInstall\images\favicon.ico");
        }

        public Stream GetLang(string langResource)
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";
            return LoadFile(langResource, @".\CertificateInstall\languages\");
        }

        /// <param name="folder">Where a name taken from the request is served from; fileName is relative to it.</param>
        private Stream LoadFile(string fileName, string folder = null)
        {
            try
            {
                // A name taken from the request is served only from inside its folder.
                if (folder != null)
                {
                    // Path.Combine returns fileName alone when it is rooted, such as "C:\x". The
                    // comparison below then rejects it, because it no longer starts with the
                    // folder.
                    fileName = Path.Combine(folder, fileName);
                    // Both sides are resolved to full paths, so ".." segments collapse before the
                    // comparison. For example "..\..\x.json" under the languages folder resolves
                    // outside it and yields null. The ordinal comparison is case-sensitive.
                    if (!Path.GetFullPath(fileName).StartsWith(Path.GetFullPath(folder), StringComparison.Ordinal))
                    {
                        return null;
                    }
                }
                // Opened read-only with FileShare.Read, so other readers may hold the file at the
                // same time but writers are refused.
                return File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
