/*
 * Row of SURVEY_STAGE naming a stage type and linking it to a type id.
 */
using SQLite;

namespace Lormera.Model.Database
{
	[Table("SURVEY_STAGE")]
	public sealed class SurveyStage
	{
		[Column("STAGE_TYPE_ID")]
		public int StageTypeId { get; set; }
		[Column("STAGE_TYPE_NAME")]
		public string StageTypeName { get; set; }
		[Column("TYPE_ID")]
		public int TypeId { get; set; }
	}
}
