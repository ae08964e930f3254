/*
 * Builds a vertical layout that describes one survey template. It shows the template name in bold,
 * then the stage type name looked up for the template at the current location, then a fixed
 * description line. Passing no template leaves the layout empty.
 */
using Android.Content;
using Android.Widget;
using Lormera.Model.Database;
using Lormera.Model.Identity;

namespace Lormera.Components.UI
{
    public sealed class TemplateTypeButton : ValidationLayout
    {
        /// <summary>
        /// Gets or sets the survey type id.
        /// </summary>
        /// <value>The survey type id.</value>
        public int? SurveyTypeId { get; set; }

        /// <summary>
        /// Needs a current location id and a stage type record for the template, because both are
        /// read without checks.
        /// </summary>
        public TemplateTypeButton(Context context, SurveyTemplate t = null)
            : base(context)
        {
            this.Orientation = Android.Widget.Orientation.Vertical;

            if (t != null)
            {
                var tv = new TextView(context);
                tv.Text = t.TemplateName;
                tv.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                // Title and subtitle sizes come from dimension resources in pixels and are divided
                // by density before being set as TextSize.
                tv.TextSize =this.Resources.GetDimension(Resource.Dimension.titleTextSize) / this.Resources.DisplayMetrics.Density;
                this.AddView(tv);

                tv = new TextView(context);
                tv.Text = Database.StageTypeNameForTemplate(t.TemplateId, CurrentUserIdentity.CurrentLocationId.Value).StageTypeName;
                tv.TextSize =this.Resources.GetDimension(Resource.Dimension.subtitleTextSize) / this.Resources.DisplayMetrics.Density;
                this.AddView(tv);

                tv = new TextView(context);
                tv.Text="Description of this template type goes here";
                tv.TextSize =this.Resources.GetDimension(Resource.Dimension.subtitleTextSize) / this.Resources.DisplayMetrics.Density;
                this.AddView(tv);
            }
        }
    }
}
