/*
 * Row of SURVEY_TEMPLATES holding a named template string for one stage type and location.
 */
using SQLite;

namespace Lormera.Model.Database
{
	[Table("SURVEY_TEMPLATES")]
	public sealed class SurveyTemplate
	{
		[Column("TEMPLATE_ID")]
		public int TemplateId { get; set; }
		[Column("STAGE_TYPE_ID")]
		public int StageTypeId { get; set; }
		[Column("LOCATION_ID")]
		public int LocationId { get; set; }
		[Column("TEMPLATE")]
		public string Template { get; set; }
		[Column("TEMPLATE_NAME")]
		public string TemplateName { get; set; }
	}
}
