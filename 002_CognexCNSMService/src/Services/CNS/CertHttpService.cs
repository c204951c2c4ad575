using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Cognex.CNSM.Service.Services.CNS
{
    /// <summary>
    /// HTTP client for the local certificate endpoint, bound to the first host address that forms a
    /// valid URI.
    /// </summary>
    public class CertHttpService
    {
        public HttpClient Client { get; }

        public CertHttpService(HttpClient httpClient, IConfiguration configuration)
        {
            Client = httpClient;
            Client.BaseAddress = GetUri(configuration["ControlServiceAddress"]);
        }

        // get CNS IP and valid port address
        public Uri GetUri(string address = null) {

            // The ControlServiceAddress setting, when given, names the control service's address
            // instead of this machine's first one.
            if (!string.IsNullOrEmpty(address))
                return new Uri($"http://{address}:52445");

            // Resolves this machine's own addresses, so the backend must be on the same host.
            IPHostEntry entry = Dns.GetHostEntry(Dns.GetHostName());
            for (int i = 0; i < entry.AddressList.Count(); i++)
            {
                // An IPv6 address without brackets fails TryCreate and is skipped, so in practice
                // an IPv4 address is chosen.
                if (Uri.TryCreate($"http://{entry.AddressList[i]}:52445", UriKind.Absolute, out Uri uri))
                {
                    return uri;
                }
            }
            // Throwing here fails construction of the service, and with it anything that depends
            // on it.
            throw new Exception("Unable to configure address/port to backend CNS service.");
        }
    }
}
