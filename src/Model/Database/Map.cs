/*
 * Row of the MAPS table: a numbered, titled map file linked to a location through LOCATION_ID.
 */
using SQLite;

namespace Lormera.Model.Database
{
	[Table("MAPS")]
	public sealed class Map
	{
		[Column("MAP_ID")]
		public int MapId { get; set; }
		[Column("LOCATION_ID")]
		public int LocationId { get; set; }
		[Column("MAP_NUMBER")]
		public int MapNumber { get; set; }
		[Column("MAP_FILENAME")]
		public string MapFilename { get; set; }
		[Column("MAP_TITLE")]
		public string MapTitle { get; set; }
	}
}
