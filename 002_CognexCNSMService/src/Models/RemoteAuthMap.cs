/*
 * Pairs a domain with a host and port; removal matches all three.
 */
namespace Cognex.CNSM.Service.Models
{
    public class RemoteAuthMap
    {
        public string Domain { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
