/*
 * Row of LOCATIONS, pairing a location id and name with its stage type id.
 */
using SQLite;

namespace Lormera.Model.Database
{
	[Table("LOCATIONS")]
	public sealed class Location
	{
		[Column("LOCATION_ID")]
		public int LocationId { get; set; }
		[Column("LOCATION_NAME")]
		public string LocationName { get; set; }
		[Column("STAGE_TYPE_ID")]
		public int StageTypeId { get; set; }
	}
}
