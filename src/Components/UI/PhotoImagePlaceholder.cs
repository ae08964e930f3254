/*
 * Draws a full-width placeholder card with a background drawable and a small progress bar centred
 * in it, using the same margins as ValidationLayout. Both constructors run the same setup.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using System.Security.AccessControl;

namespace Lormera.Components.UI
{
    class PhotoImagePlaceholder : RelativeLayout
    {
        public PhotoImagePlaceholder(Android.Content.Context c) : base(c)
        {
            Initialize();
        }

        public PhotoImagePlaceholder(Android.Content.Context c, string filename) : base(c)
        {
            Initialize();
        }

        private void Initialize()
        {
            //get display scale
            int dp = (int)(this.Resources.DisplayMetrics.Density * 4f);

            //set static height and props for top level
            var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            layoutParams.TopMargin = 2 * dp;
            layoutParams.BottomMargin = 2 * dp;
            layoutParams.RightMargin = dp;
            layoutParams.LeftMargin = dp;
            this.LayoutParameters = layoutParams;

            //Create loading spinner
            var spinner = new ProgressBar(this.Context);
            // The spinner is 32 density-independent pixels square, for example 96 px at density
            // 3.0.
            var spinnerParams = new LayoutParams(
                (int)(32f * this.Resources.DisplayMetrics.Density),
                (int)(32f * this.Resources.DisplayMetrics.Density));

            // CenterInParent places the progress bar in the middle of this RelativeLayout, both
            // horizontally and vertically.
            spinnerParams.AddRule(LayoutRules.CenterInParent);

            spinner.Left = (int)(24f * this.Resources.DisplayMetrics.Density);
            spinner.Top = (int)(39f * this.Resources.DisplayMetrics.Density);
            spinner.LayoutParameters = spinnerParams;

            //Add a generic placeholder image here
            LayerDrawable imageLayers = new LayerDrawable(
                new Drawable[] {
                    AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(this.Resources, Resource.Drawable.placeholder_pic_background, null) });

            this.Background = imageLayers;

            this.AddView(spinner);
        }
    }
}
