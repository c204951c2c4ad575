using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Cognex.CNSM.Service.Services.CNS
{
    /// <summary>
    /// Client for the control service that carries the calling user's identity on every request.
    /// </summary>
    public class CnsHttpService
    {
        public HttpClient Client { get; }

        /// <summary>
        /// Generic HTTP client to query CNS with pass-through user credentials from sent HTTP context.
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="httpContextAccessor"></param>
        /// <param name="configuration"></param>
        /// <param name="dataProtection">Decrypts the credentials that AccountController put into the token.</param>
        public CnsHttpService(HttpClient httpClient, IHttpContextAccessor httpContextAccessor, IConfiguration configuration, IDataProtectionProvider dataProtection)
        {
            Client = httpClient;
            // Resolved on each construction, so every instance does a DNS lookup of its own host.
            Client.BaseAddress = GetUri(configuration["ControlServiceAddress"]);

            // pass-through user credentials to CNS
            if (httpContextAccessor.HttpContext.User.Claims.Any(claim => claim.Type == "cns")) 
            {
                // The decrypted "cns" claim value becomes the Authorization header, so it must
                // already include its scheme.
                Client.DefaultRequestHeaders.Add("Authorization", dataProtection.CreateProtector("cns").Unprotect(httpContextAccessor.HttpContext.User.Claims.First(claim => claim.Type == "cns").Value));
            }

            // parse username from authorization header of calling client to the describe the source of specific user events (login, logout, etc)
            if (!string.IsNullOrEmpty(httpContextAccessor.HttpContext.User.Identity.Name))
            {
                // The name is base64-encoded from UTF-8 so non-ASCII names survive as a header
                // value; for example, "bob" becomes "Ym9i".
                var userNameStr = httpContextAccessor.HttpContext.User.Identity.Name;
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(userNameStr);
                string base64string = Convert.ToBase64String(plainTextBytes);
                // TryAddWithoutValidation is used because "From" is normally an email-typed header
                // and the base64 name would fail validation.
                Client.DefaultRequestHeaders.TryAddWithoutValidation("FROM", base64string);
            }
        }

        // to get CNS IP and valid port address
        public Uri GetUri(string address = null) {

            // The ControlServiceAddress setting, when given, names the control service's address
            // instead of this machine's first one.
            if (!string.IsNullOrEmpty(address))
                return new Uri($"https://{address}:52443");

            IPHostEntry entry = Dns.GetHostEntry(Dns.GetHostName());
            for (int i = 0; i < entry.AddressList.Count(); i++)
            {
                // HTTPS on a fixed port, unlike the certificate service, which uses plain HTTP on
                // a different port.
                if(Uri.TryCreate($"https://{entry.AddressList[i]}:52443", UriKind.Absolute, out Uri uri))
                {
                    return uri;
                }
            }
            throw new Exception("Unable to configure address/port to backend CNS service.");            
        }
    }
}
