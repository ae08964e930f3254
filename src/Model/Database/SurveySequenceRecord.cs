/*
 * Row of SURVEY_SEQUENCE_RECORD linking a QR record to a location, type and sequence id, with an
 * audit date and a SUBMITTED text value.
 */
using System;
using SQLite;

namespace Lormera.Model.Database
{
	[Table("SURVEY_SEQUENCE_RECORD")]
	public sealed class SurveySequenceRecord
	{		
		[Column("QRGUID")]
		public Guid QRGuid { get; set; }
		[Column("LOCATION_ID")]
		public int LocationId { get; set; }
		[Column("TYPE_ID")]
		public int TypeId { get; set; }
		[Column("SEQUENCE_ID")]
		public int SequenceId { get; set; }
		[Column("AUDIT_DATE")]
		public DateTime AuditDate { get; set; }
		[Column("SUBMITTED")]
		public string Submitted { get; set; }
	}
}
