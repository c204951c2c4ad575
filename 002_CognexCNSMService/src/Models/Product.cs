/*
 * Describes a product with its UID, name, privileges, supported features, releases and an image
 * held as an int array.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class Product
    {
        public string CognexUID { get; set; }
        public string Name { get; set; }
        public string[] Privileges { get; set; }
        public int[] ProductImage { get; set; }
        public List<Release> Releases { get; set; }
        public string[] SupportedFeatures { get; set; }
    }
}
