/*
 * Plain record for the SQLite table COMPLIANCE_LOG, linking a user and a location to an audit
 * date.
 */
using SQLite;
using System;

namespace Lormera.Model.Database
{
    [Table("COMPLIANCE_LOG")]
    public sealed class ComplianceLog
    {
        [Column("USER_ID")]
        public int UserId { get; set; }

        [Column("LOCATION_ID")]
        public int LocationId { get; set; }

        [Column("AUDIT_DATE")]
        public DateTime AuditDate { get; set; }
    }
}
