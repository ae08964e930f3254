/*
 * Row of PHOTOGRAPHS linking an image file name to a QR record.
 */
using System;
using SQLite;

namespace Lormera.Model.Database
{
	[Table("PHOTOGRAPHS")]
	public sealed class Photograph
	{
		[Column("QRGUID")]
		public Guid QRGuid { get; set; }
		[Column("IMAGE_FILENAME")]
		public string Filename { get; set; }
	}
}
