/*
 * Provides the base layout for question controls. It gives each instance uniform padding, margins
 * and elevation, and shows its validation state as a background colour. SetState records the state
 * and swaps the background to white, light green or light red for DoNotValidate, Valid or Invalid.
 * The first four constructors set a state straight away; the JNI-handle and four-argument
 * constructors run only Setup.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Content.Res;
using AndroidX.Core.Content;

namespace Lormera.Components
{
    public class ValidationLayout : LinearLayout
    {
        /// <summary>
        /// Written only by SetState.
        /// </summary>
        private ValidationStates State;

        public ValidationLayout(Context context, ValidationStates initialState) : base(context)
        {
            this.Setup();
            this.SetState(initialState);
        }

        public ValidationLayout(Context context) : base(context)
        {
            this.Setup();
            this.SetState(ValidationStates.DoNotValidate);
        }

        public ValidationLayout(Context context, IAttributeSet attr) : base(context, attr)
        {
            this.Setup();
            this.SetState(ValidationStates.DoNotValidate);
        }
        public ValidationLayout(Context context, IAttributeSet attr, int defStyleAttr) : base(context, attr, defStyleAttr) 
        {
            this.Setup();
            this.SetState(ValidationStates.DoNotValidate);
        }
        public ValidationLayout(nint javaReference, JniHandleOwnership transfer) :base(javaReference, transfer)
        {
            this.Setup();
        }
        public ValidationLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) 
        {
            this.Setup();
        }

        private void Setup()
        {            
            // Four density-independent pixels in physical pixels. Padding is three units on the
            // left and one on the other sides; for example, at density 3.0 dp is 12, so padding is
            // 36, 12, 12, 12 px.
            int dp = (int) (this.Resources.DisplayMetrics.Density * 4f);
            SetPadding(dp * 3, dp, dp, dp);

            var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            layoutParams.TopMargin = 2 * dp;
            layoutParams.BottomMargin = 2 * dp;
            layoutParams.RightMargin = dp;
            layoutParams.LeftMargin = dp;

            this.LayoutParameters = layoutParams;
            // Elevation is in pixels, so dp * 2 equals 8 density-independent pixels at any
            // density.
            this.Elevation = dp * 2;
        }

        public void SetState(ValidationStates state)
        {            
            this.State = state;

            // No case matches any other value, so the stored state changes but the previous
            // background stays.
            switch (state)
            {
                case ValidationStates.DoNotValidate:
                    this.Background = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.white_color_background, null);
                    break;
                case ValidationStates.Valid:
                    this.Background = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.lightgreen_color_background, null);
                    break;
                case ValidationStates.Invalid:
                    this.Background = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.lightred_color_background, null);
                    break;
            }
        }
    }
}
