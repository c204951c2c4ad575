/*
 * Describes one release of a product by UID, name, version and date, all kept as text.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class Release
    {
        public string CognexUID { get; set; }
        public string Name { get; set; }
        public string ProductDate { get; set; }
        public string ProductVersion { get; set; }
    }
}
