/*
 * Links an entity reference to a user level reference under its own UID; a User holds a list of
 * these.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class Permission
    {
        public string CognexUID { get; set; }
        public string EntityRef { get; set; }
        public string UserLevelRef { get; set; }
    }
}
