/*
 * Stores one detail line of an audit record, with a reference back to the AuditRecord it belongs
 * to.
 */
using System.ComponentModel.DataAnnotations;

namespace Cognex.CNSM.Service.Models.Audit.Schema
{
    public class AuditDetailRecord
    {

        public AuditDetailRecord()
        {
        }
        public int Id { get; set; }
        public string Details { get; set; }
        public AuditRecord AuditRecord { get; set; }

    }
}
