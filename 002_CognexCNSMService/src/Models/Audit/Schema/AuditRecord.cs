/*
 * A flattened, storable form of an audit message: the AuditMessage header fields plus a Type and a
 * collection of detail rows, which AuditController loads with Include and sorts by Date, then
 * Time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cognex.CNSM.Service.Models.Audit.Schema
{
    public class AuditRecord
    {

        public AuditRecord()
        {
            // The collection starts empty, so detail rows can be added without a null check.
            AuditDetailRecords = new List<AuditDetailRecord>();
        }
        public int Id { get; set; }

        public string Version { get; set; }

        public string System { get; set; }

        public string SystemType { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Only the time of day is used for ordering; the date part comes from Date.
        /// </summary>
        public DateTime Time { get; set; }

        public string User { get; set; }

        public string Connection { get; set; }

        public string MessageId { get; set; }

        public string Type { get; set; }
        public ICollection<AuditDetailRecord> AuditDetailRecords { get; set; }




    }
}
