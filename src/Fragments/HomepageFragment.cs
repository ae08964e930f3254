/*
 * Shows the home dashboard with download and upload buttons and the last time each ran. Each
 * button first adds an OnPopupClosed handler on MainActivity that calls UpdateLabels, then opens
 * the matching fragment as a popover. This way the labels show the LastEntry that the popover
 * saved once it closes. UpdateLabels reads the dashboard items afresh from CurrentUserIdentity on
 * every call.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Lormera.Model.Interfaces;
using Google.Android.Material.Button;
using AndroidX.Fragment.App;

namespace Lormera.Fragments
{
	public class HomepageFragment : Fragment, IActivityFragment
	{
        public MainActivity MainActivity { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.activityHomepage, container, false);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            Activity.FindViewById<MaterialButton>(Resource.Id.activityRecord_DownloadBut).Click += delegate
			{
                // The refresh handler is added before the popover opens, so closing it updates the
                // dates.
                MainActivity.OnPopupClosed += delegate
                {
                    UpdateLabels();
                };
                MainActivity.InitialisePopover(new DownloadDataFragment(), false);
			};

            Activity.FindViewById<MaterialButton>(Resource.Id.activityRecord_UploadBut).Click += delegate
            {
                MainActivity.OnPopupClosed += delegate
                {
                    UpdateLabels();
                };

                MainActivity.InitialisePopover(new UploadDataFragment(), false);
            };            

			// This fills the labels once when the view is first shown.
			UpdateLabels();
		}

		public void UpdateLabels()
		{
			var dashboardItems = CurrentUserIdentity.GetDashboardItems();

            // Single needs exactly one item named "Download" (and below, "Upload"). A null
            // LastEntry shows "Never"; otherwise the date is formatted with DateTime.ToString in
            // the current culture.
            Activity.FindViewById<TextView>(Resource.Id.activityRecord_LastDownloadDate).Text = "Last download: " + (dashboardItems.Single(i => i.Name == "Download").LastEntry.HasValue
				? dashboardItems.Single(i => i.Name == "Download").LastEntry.Value.ToString()
				: "Never");

            Activity.FindViewById<TextView>(Resource.Id.activityRecord_LastUploadDate).Text = "Last upload: " + (dashboardItems.Single(i => i.Name == "Upload").LastEntry.HasValue
				? dashboardItems.Single(i => i.Name == "Upload").LastEntry.Value.ToString()
				: "Never");
		}
	}
}
