/*
 * Downloads base data for the current user's client on a background thread and shows its progress
 * messages in the overlay. OnViewCreated finds the feedback container, subscribes to the Database
 * notification and completion events, then starts a thread that calls FetchBasedata with the
 * client id. Each notification is moved onto the UI thread and appended as a text line. On
 * completion the go-back button is enabled and wired to close the overlay through MainActivity,
 * and the "Download" dashboard item's LastEntry is set to now and saved.
 */
using System;
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.Button;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Lormera.Model.Interfaces;
using SQLite;

namespace Lormera.Fragments
{
	public class DownloadDataFragment : Fragment, IActivityFragment
	{		
		LinearLayout FeedbackContainer;

        public MainActivity MainActivity { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.dataDownload, container, false);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// The container is looked up on the hosting activity rather than in this fragment's
			// view, so feedbackContainer must be present in the activity's view tree.
			FeedbackContainer = this.Activity.FindViewById<LinearLayout>(Resource.Id.feedbackContainer);

			// The handlers are attached before the thread starts so that no message raised during
			// the fetch is lost.
			Database.OnNotification += Database_OnNotification;
			Database.OnProcessComplete += Database_OnProcessComplete;

			// FetchBasedata runs off the UI thread, so both handlers below use RunOnUiThread to
			// touch views.
			ThreadStart threadStart = new ThreadStart(StartSync);
			Thread thread = new Thread(threadStart);
			thread.Start();
		}

        private void Database_OnProcessComplete()
        {
			Activity.RunOnUiThread(() =>
			{
				Activity.FindViewById<MaterialButton>(Resource.Id.activityDownloadData_GoBackBut).Enabled = true;
                Activity.FindViewById<MaterialButton>(Resource.Id.activityDownloadData_GoBackBut).Click += delegate
				{
					MainActivity.CloseOverlay();
				};

				var dashboardItems = CurrentUserIdentity.GetDashboardItems();

				// Single throws unless exactly one dashboard item is named "Download".
				var dashboardItem = dashboardItems.Single(i => i.Name == "Download");
				dashboardItem.LastEntry = DateTime.Now;

				CurrentUserIdentity.SaveDashboardItems(dashboardItems);
            });			
        }

        private void StartSync()
		{
			// ClientId is a Guid?, so .Value throws InvalidOperationException if the current user
			// has no client id.
			Database.FetchBasedata(CurrentUserIdentity.CurrentUser.ClientId.Value);
		}

		private void Database_OnNotification(string notification)
		{
			Activity.RunOnUiThread(() =>
			{
				// Each message becomes a new TextView added at the end, so messages appear in the
				// order they arrive.
				var feedbackText = new TextView(Context);
				feedbackText.Text = notification;

				FeedbackContainer.AddView(feedbackText);
			});
		}
	}
}
