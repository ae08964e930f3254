/*
 * Shows the progress of a background upload. It sizes the progress bar from
 * Database.GetUploadItemCount, subscribes to the static Database events, and starts UploadData for
 * the current user's client on a new thread. Each handler posts its work to the UI thread, where
 * it moves the bar, appends a notification line or, on completion, enables Close and stamps the
 * Upload dashboard entry.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.Button;
using Google.Android.Material.ProgressIndicator;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Lormera.Model.Interfaces;
using System;
using System.Linq;
using System.Threading;

namespace Lormera.Fragments
{
    public class UploadDataFragment : AndroidX.Fragment.App.Fragment, IActivityFragment
    {
        private LinearProgressIndicator? ProgressIndicator;
        private LinearLayout? FeedbackContainer;
        private MaterialButton CloseButton;
        public MainActivity MainActivity { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Xml.upload_data, container, attachToRoot: false);
        }

        public override void OnViewCreated(View view, Bundle? savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ProgressIndicator = Activity.FindViewById<LinearProgressIndicator>(Resource.Id.progress_bar);
            FeedbackContainer = Activity.FindViewById<LinearLayout>(Resource.Id.feedback_container);

            ProgressIndicator.Min = 0;
            ProgressIndicator.Max = Model.Database.Database.GetUploadItemCount();

            CloseButton = Activity.FindViewById<MaterialButton>(Resource.Id.closeButton);

            // The handlers are attached before the upload thread starts, so events raised as soon
            // as it begins are received.
            Model.Database.Database.OnNotification += Database_OnNotification;
            Model.Database.Database.OnUploadProgressChanged += Database_OnUploadProgressChanged;
            Model.Database.Database.OnProcessComplete += Database_OnProcessComplete;

            // UploadData runs off the UI thread, so the handlers may be raised from another thread
            // and post their view changes with RunOnUiThread.
            ThreadStart ts = new ThreadStart(StartSync);
            Thread t = new Thread(ts);
            t.Start();
        }

        private void Database_OnUploadProgressChanged(int count)
        {
            Activity.RunOnUiThread(() =>
            {
                // The count becomes the bar's progress, measured against the Max set from
                // GetUploadItemCount.
                ProgressIndicator.Progress = count;
            });
        }

        private void StartSync()
        {
            Model.Database.Database.UploadData(CurrentUserIdentity.CurrentUser.ClientId.Value);
        }

        private void Database_OnNotification(string notification)
        {
            Activity.RunOnUiThread(() =>
            {
                TextView s = new TextView(Context);
                s.Text = notification;
                FeedbackContainer.AddView(s);
            });
        }

        private void Database_OnProcessComplete()
        {
            Activity.RunOnUiThread(() =>
            {
                CloseButton.Enabled = true;
                // The Close handler is attached only here, so this button closes the overlay only
                // after the process completes.
                CloseButton.Click += (s, e) =>
                {
                    this.MainActivity.CloseOverlay();
                };
                var items = CurrentUserIdentity.GetDashboardItems();
                // Single requires exactly one dashboard item named Upload. Its LastEntry is set to
                // the local time and the list is saved.
                items.Single(i => i.Name == "Upload").LastEntry = DateTime.Now;
                CurrentUserIdentity.SaveDashboardItems(items);
            });
        }
    }
}
