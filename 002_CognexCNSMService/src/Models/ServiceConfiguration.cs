/*
 * Holds the audit client switch, the audit server host and port, and the required password length
 * and complexity.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class ServiceConfiguration
    {
        public bool AuditClientEnabled { get; set; }
        public string AuditServerHost { get; set; }
        public int AuditServerPort { get; set; }
        public int PasswordRequiredComplexity { get; set; }
        public int PasswordRequiredLength { get; set; }
    }
}
