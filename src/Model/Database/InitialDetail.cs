/*
 * Row of the INITIAL_DETAILS table, mapped through sqlite-net attributes. It ties a QR record to a
 * location, with three text fields, the QR code and a SUBMITTED text value.
 */
using System;
using SQLite;

namespace Lormera.Model.Database
{
	[Table("INITIAL_DETAILS")]
	public sealed class InitialDetail
	{
		[Column("QRGUID")]
		public Guid QRGuid { get; set; }
		[Column("LOCATION_ID")]
		public int LocationId { get; set; }
		[Column("FIELD1")]
		public string Field1 { get; set; }
		[Column("FIELD2")]
		public string Field2 { get; set; }
		[Column("FIELD3")]
		public string Field3 { get; set; }
		[Column("QRCODE")]
		public string QRCode { get; set; }
		[Column("SUBMITTED")]
		public string Submitted { get; set; }
	}
}
