/*
 * Describes one device by name, product type, physical and IP address, CA thumbprint, and its own
 * and parent UID.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class Device
    {
        public string Name { get; set; }
        public string ProductType { get; set; }
        public string PhysicalAddress { get; set; }
        public string IpAddress { get; set; }
        public string CAThumbprint { get; set; }
        public string ParentCognexUID { get; set; }
        public string CognexUID { get; set; }
    }
}
