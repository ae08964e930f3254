using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Button;
using Lormera.Model.Interfaces;

namespace Lormera
{
    /// <summary>
    /// Main screen: one container for the home or survey section, switched by the navigation
    /// buttons, and an overlay above it for pop-ups such as download, upload and the picker.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        public delegate void PopupClosed();

        public event PopupClosed OnPopupClosed;

        private FrameLayout Overlay { get; set; }
        private AndroidX.Fragment.App.Fragment OverlayFragment { get; set; }
        private bool CloseOverlayOnClick { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            Overlay = FindViewById<FrameLayout>(Resource.Id.overlay_container);
            Overlay.Click += delegate
            {
                if (CloseOverlayOnClick)
                    CloseOverlay();
            };
            FindViewById<MaterialButton>(Resource.Id.nav_home).Click += delegate { LoadFragment(FragmentStore.HomeFragment); };
            FindViewById<MaterialButton>(Resource.Id.nav_survey).Click += delegate { LoadFragment(FragmentStore.SurveyFragment); };

            LoadFragment(FragmentStore.HomeFragment);
        }

        /// <summary>
        /// Shows a section; the overlay-closed handlers of the section it replaces are dropped.
        /// </summary>
        public void LoadFragment(IActivityFragment fragment)
        {
            OnPopupClosed = null;
            fragment.MainActivity = this;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, (AndroidX.Fragment.App.Fragment)fragment).Commit();
        }

        /// <summary>
        /// Shows the fragment over the current section until CloseOverlay; with closeOnClick a tap
        /// on the overlay itself closes it too.
        /// </summary>
        public void InitialisePopover(AndroidX.Fragment.App.Fragment fragment, bool closeOnClick)
        {
            if (fragment is IActivityFragment activityFragment)
                activityFragment.MainActivity = this;
            OverlayFragment = fragment;
            CloseOverlayOnClick = closeOnClick;
            FindViewById<FrameLayout>(Resource.Id.fragment_container).Visibility = ViewStates.Gone;
            Overlay.Visibility = ViewStates.Visible;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.overlay_container, fragment).Commit();
        }

        public void CloseOverlay()
        {
            SupportFragmentManager.BeginTransaction().Remove(OverlayFragment).Commit();
            Overlay.Visibility = ViewStates.Gone;
            FindViewById<FrameLayout>(Resource.Id.fragment_container).Visibility = ViewStates.Visible;
            OnPopupClosed?.Invoke();
        }
    }
}
