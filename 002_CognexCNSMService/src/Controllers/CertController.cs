/*
 * Serves the certificate installer executable as a download; unlike the other controllers, this
 * one carries no [Authorize] attribute.
 */
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CertController : ControllerBase
    {
        private ICertInstallerRepo _certRepo;

        public CertController(ICertInstallerRepo certInstallerRepo)
        {
            _certRepo = certInstallerRepo;
        }

        [HttpGet]
        public async Task<IActionResult> GetCertInstaller()
        {
            var stream = await _certRepo.GetCertificateInstaller();

            // The download content type and fixed file name make browsers save the file, and the
            // returned result disposes the stream once it is sent.
            return File(stream, "application/x-msdownload", "Cognex Certificate Authority Installer.exe");
        }
    }
}
