/*
 * Row of RESPONSES: a JSON answer string for one template and QR record, with the auditing user id
 * and date.
 */
using System;
using SQLite;

namespace Lormera.Model.Database
{
	[Table("RESPONSES")]
	public sealed class Response
	{
		[Column("QRGUID")]
		public Guid QRGuid { get; set; }
		[Column("TEMPLATE_ID")]
		public int TemplateId { get; set; }
		[Column("RESPONSE")]
		public string ResponseJSON { get; set; }
		[Column("AUDIT_USER_ID")]
		public int AuditUserId { get; set; }
		[Column("AUDIT_DATE")]
		public DateTime AuditDate { get; set; }
	}
}
