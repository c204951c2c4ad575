/*
 * Stamps an audit message with the fixed version and system type, this machine's name, the current
 * local time, and the caller's user and connection. It then serializes the message to indented XML
 * and writes it as an Information entry in the Windows event log under the "Cognex Network
 * Service" source. Nothing happens when the event log is disabled in configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    public class AuditMsgLogger
    {
        public const string Version = "1.1";

        public const string SystemType = "CNS";

        public static readonly string SystemName;

        private static readonly XmlWriterSettings Settings;

        static AuditMsgLogger()
        {
            SystemName = Environment.MachineName;
            Settings = new XmlWriterSettings { Indent = true, ConformanceLevel = ConformanceLevel.Auto };
        }

        public static void LogAuditMsg(AuditMsgBase msg, string user, string connection)
        {
            if (!ControlServiceApplication.Config.EnableWindowEventLog)
            {
                return;
            }

            msg.Version = Version;
            msg.System = SystemName;
            msg.SystemType = SystemType;
            msg.TimeStamp = DateTime.Now;
            msg.Connection = connection;
            msg.User = user;

            using (var memStream = new MemoryStream())
            {
                // The writer is disposed before the stream is read, so its buffered output is
                // flushed into memStream first.
                using (var writer = XmlWriter.Create(memStream, Settings))
                {
                    msg.Serializer.Serialize(writer, msg);
                }

                EventLog.WriteEntry("Cognex Network Service", Encoding.UTF8.GetString(memStream.ToArray()), EventLogEntryType.Information);
            }
        }
    }
}
