/*
 * Describes incoming XML audit messages for XmlSerializer: an AuditMessage root whose attributes
 * carry header fields and whose optional change and event child elements carry the details.
 * ChangeMessage and EventMessage also have [Key] ids, so they double as entity types. EventMessage
 * links back to its AuditMessage through a foreign key.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace Cognex.CNSM.Service.Models.Audit
{
    [XmlRoot("AuditMessage")]
    public class AuditMessage
    {
        public AuditMessage()
        {

        }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("system")]
        public string System { get; set; }

        [XmlAttribute("systemType")]
        public string SystemType { get; set; }

        [XmlAttribute("date")]
        public DateTime Date { get; set; }

        [XmlAttribute("time")]
        public DateTime Time { get; set; }

        [XmlAttribute("user")]
        public string User { get; set; }

        [XmlAttribute("connection")]
        public string Connection { get; set; }
        
        [XmlAttribute("id")]
        public string MessageId { get; set; }

        [XmlElement("change")]
        public ChangeMessage Change { get; set; }

        [XmlElement("event")]
        public EventMessage Event { get; set; }

        /// <summary>
        /// Joins the header fields with spaces; the change and event parts are left out.
        /// </summary>
        public override string ToString()
        {
            return $"{ Version } { System } { SystemType } { Date } { Time } { User } { Connection }";
        }
    }

    [XmlRoot("change")]
    public class ChangeMessage
    {  
        public ChangeMessage()
        {
        }

        /// <summary>
        /// Has no XML attribute, so XmlSerializer maps it to an element named Id; [Key] matters
        /// only to the entity layer.
        /// </summary>
        [Key]
        public int Id { get; set; }

        [XmlAttribute("typeGroup")]
        public string TypeGroup { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("newValue")]
        public string NewValue { get; set; }

        [XmlElement("oldValue")]
        public string OldValue { get; set; }

        [XmlElement("method")]
        public string Method { get; set; }


        /// <summary>
        /// The params element is parsed into a ChangeParameter.
        /// </summary>
        [XmlElement("params")]
        public ChangeParameter  ChangeParameter { get; set; }
    }

    /// <summary>
    /// XmlRoot applies only when this type is the document root; as a child, its element name comes
    /// from the referencing property, here "params".
    /// </summary>
    [XmlRoot("param")]
    public class ChangeParameter
    {
        public ChangeParameter()
        {
        }

        /// <summary>
        /// With no XmlArray attribute, each list's wrapper element takes the property name (Names,
        /// Values), holding paramName or paramValue items.
        /// </summary>
        [XmlArrayItem("paramName")]
        public List<string> Names { get; set; }

        [XmlArrayItem("paramValue")]
        public List<string> Values { get; set; }
    }
    
    [XmlRoot("event")]
    public class EventMessage
    {
        

        public EventMessage()
        {
        }

        [Key]
        public int Id { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// XmlSerializer reads this attribute as an xsd boolean, so it accepts "true", "false", "1"
        /// or "0".
        /// </summary>
        [XmlAttribute("success")]
        public bool Success { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }

        /// <summary>
        /// The foreign key names the AuditMessage navigation property below.
        /// </summary>
        [ForeignKey("AuditMessage")]
        public int AuditMessageId { get; set; }
        public virtual AuditMessage AuditMessage { get; set; }
    }
}
