/*
 * Reports whether the audit service runs, and its address, with the port kept as text.
 */
namespace Cognex.CNSM.Service.Models
{
    public class AuditServiceStatus
    {
        public bool IsRunning { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
    }
}
