/*
 * Holds the audit service address and enabled flag, its remote database settings, and the choice
 * between that database and a local connection string.
 */
namespace Cognex.CNSM.Service.Models
{
    public class AuditServiceConfig
    {
        public string IP { get; set; }
        public string Port { get; set; }
        public bool Enabled { get; set; }
        public AuditServiceDatabaseConfig Database { get; set; }
        public bool LocalAvailable { get; set; }
        public bool UseLocal { get; set; }
        public string LocalConnectionString { get; set; }
    }
}
