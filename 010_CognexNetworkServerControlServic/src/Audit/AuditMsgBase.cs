/*
 * Builds audit records as an XML AuditMessage element. WriteXml writes the common header fields as
 * attributes, then hands the body to the subclass's SerializeContent. Each subclass supplies its
 * own XmlSerializer through Serializer, which AuditMsgLogger calls after it has filled in the
 * header fields. Because the type implements IXmlSerializable, that serializer calls back into
 * WriteXml. Payload objects inside the body go through SerializeObject, which keeps one
 * XmlSerializer per runtime type in a static cache shared by all subclasses. Reading is not
 * supported: ReadXml throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    [XmlRoot(ElementName = "AuditMessage")]
    public abstract class AuditMsgBase : IXmlSerializable
    {
        /// <summary>
        /// Cache of serializers keyed by the exact runtime type passed to SerializeObject. An entry
        /// is created the first time a type is seen and reused afterwards.
        /// </summary>
        protected static Dictionary<Type, XmlSerializer> _xmlSerializers;
        protected static XmlSerializerNamespaces _namespaces;

        static AuditMsgBase()
        {
            _xmlSerializers = new Dictionary<Type, XmlSerializer>();

            _namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations to each nested payload element.
            _namespaces.Add(string.Empty, string.Empty);
        }

        public abstract XmlSerializer Serializer { get; }

        #region IXmlSerializable implementation

        public string Version { get; set; }

        public string System { get; set; }

        public string SystemType { get; set; }

        public DateTime TimeStamp { get; set; }

        public string User { get; set; }

        public string Connection { get; set; }

        public int Id { get; set; }
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }
        
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("version", Version);
            writer.WriteAttributeString("system", System);
            writer.WriteAttributeString("systemType", SystemType);
            // Date and time go out as separate attributes. The time carries the UTC offset, for
            // example 14:03:22+01:00.
            writer.WriteAttributeString("date", TimeStamp.ToString("yyyy-MM-dd"));
            writer.WriteAttributeString("time", TimeStamp.ToString("HH:mm:sszzz"));
            writer.WriteAttributeString("user", User);
            writer.WriteAttributeString("connection", Connection);
            writer.WriteAttributeString("id", Id.ToString());

            SerializeContent(writer);
        }

        protected abstract void SerializeContent(XmlWriter writer);

        protected static void SerializeObject(XmlWriter writer, object obj)
        {
            if (obj == null)
            {
                return;
            }

            var type = obj.GetType();
            if (!_xmlSerializers.TryGetValue(type, out var serializer))
            {
                serializer = new XmlSerializer(type);
                _xmlSerializers.Add(type, serializer);
            }

            serializer.Serialize(writer, obj, _namespaces);
        }
        #endregion
   }
}
