/*
 * Audit record of one service method invocation, holding the method name, its named parameters and
 * a status. These are written as a change element inside the AuditMessage root that the base class
 * produces. Parameter values are arbitrary objects, serialized through the base class's per-type
 * serializer cache, so each value's type must be one XmlSerializer can handle.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    [XmlRoot(ElementName = "AuditMessage")]
    public class AuditMsgMethodCall : AuditMsgBase
    {
        /// <summary>
        /// One serializer for this type, shared by every instance and returned from Serializer.
        /// </summary>
        private static readonly XmlSerializer XmlSerializer = new XmlSerializer(typeof(AuditMsgMethodCall));

        public AuditMsgMethodCall()
        {
        }

        public AuditMsgMethodCall(string methodName, List<AuditMsgMethodParam> methodParams, string status)
        {
            MethodName = methodName;
            MethodParams = methodParams;
            Status = status;
        }

        public string MethodName { get; set; }

        public List<AuditMsgMethodParam> MethodParams { get; set; }

        public string Status { get; set; }

        public override XmlSerializer Serializer { get { return XmlSerializer; } }

        protected override void SerializeContent(XmlWriter writer)
        {
            // Produces change > method, params, status. Inside params, paramName and paramValue
            // elements alternate flat in list order, with no wrapper element per parameter.
            writer.WriteStartElement("change");
            writer.WriteStartElement("method");
            writer.WriteString(MethodName);
            writer.WriteEndElement();
            writer.WriteStartElement("params");

            foreach (var param in MethodParams)
            {
                writer.WriteStartElement("paramName");
                writer.WriteString(param._paramName);
                writer.WriteEndElement();

                writer.WriteStartElement("paramValue");
                // A null value leaves an empty paramValue element, because SerializeObject returns
                // without writing.
                SerializeObject(writer, param._paramValue);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteElementString("status", Status);
            writer.WriteEndElement();
            writer.Flush();
        }

        public override string ToString()
        {
            // Renders as date, time with offset, user, method name and Id, for example "… - admin
            // Invoked: AddLocalUser (0)".
            return TimeStamp.ToString("yyyy-MM-dd") + " " + TimeStamp.ToString("HH:mm:sszzz") + " - " + User + " Invoked: " + MethodName + " (" + Id + ")";
        }
    }
}
