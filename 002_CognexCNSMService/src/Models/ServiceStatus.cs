/*
 * Reports host name, role, status, version and start time; the configuration repo rewrites
 * RunningSince into readable text.
 */
using System.Text.Json.Serialization;

namespace Cognex.CNSM.Service.Models
{
    public class ServiceStatus
    {
        public string HostName { get; set; }
        public string RunningSince { get; set; }
        public string ServerRole { get; set; }
        public string ServerStatus { get; set; }
        public string ServerVersion { get; set; }
    }
}
