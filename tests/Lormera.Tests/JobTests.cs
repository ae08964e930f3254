/*
 * Drives the app through the Device as a user would, one fact per job. Each test starts from the
 * clean state AppTest builds, then usually signs in and downloads the seeded server store before
 * it acts. It checks both what the screen shows and what lands in the SQLite tables, the Documents
 * folder or the server store folder. Background work such as downloading, uploading and saving
 * photos is awaited with Device.RunUntil on a visible condition.
 */
using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using Lormera.Components;
using Lormera.Components.UI;
using Lormera.FS;
using Lormera.Model;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Newtonsoft.Json;
using Xunit;

namespace Lormera.Tests
{
    /// <summary>One test a job, run as a user runs it on the device.</summary>
    public class JobTests : AppTest
    {
        [Fact]
        public void Start_opens_sign_in_without_a_stored_user_and_the_main_screen_with_one()
        {
            // With no stored user, Start stays on the login screen.
            Start();
            Assert.IsType<LoginActivity>(Device.Current);

            // Setting the user stores it; clearing only the in-memory field then makes Start read
            // the stored user back, which opens the main screen.
            CurrentUserIdentity.SetCurrentUser(new User { UserId = 7, DisplayName = "Field Inspector", ClientId = Client });
            CurrentUserIdentity.CurrentUser = null;
            Start();
            Assert.IsType<MainActivity>(Device.Current);
            // Only one activity remains after Start.
            Assert.Single(Device.Activities);
        }

        [Fact]
        public void Sign_in_needs_both_fields_refuses_a_wrong_password_and_remembers_the_user()
        {
            Start();
            // The login button stays disabled and the username layout shows the red background
            // while the username is empty.
            Assert.False(Device.Find("LoginButton").Enabled);
            Assert.Equal("lightred_color_background", Device.Find("UsernameLoginFieldLayout").Background.Name);
            Device.Type(Device.Find("UsernameLoginField"), "inspector");
            Assert.Equal("lightgreen_color_background", Device.Find("UsernameLoginFieldLayout").Background.Name);
            // A username on its own still leaves the button disabled.
            Assert.False(Device.Find("LoginButton").Enabled);

            Device.Type(Device.Find("PasswordField"), "wrong");
            // A wrong password keeps the login screen and shows the error message.
            Tap("LoginButton");
            Assert.IsType<LoginActivity>(Device.Current);
            Assert.True(Device.Find("LoginErrorMessage").IsShown);

            Device.Type(Device.Find("PasswordField"), "lormera");
            Tap("LoginButton");
            Assert.IsType<MainActivity>(Device.Current);
            // Clearing the in-memory user shows that GetCurrentUser returns the remembered user,
            // with the client id, after sign-in.
            CurrentUserIdentity.CurrentUser = null;
            Assert.Equal(Client, CurrentUserIdentity.GetCurrentUser().ClientId);
        }

        [Fact]
        public void Main_screen_shows_home_first_and_moves_between_sections()
        {
            SignIn();
            // Before any download the home screen reads "Never".
            Assert.Equal("Last download: Never", Text("activityRecord_LastDownloadDate"));
            Tap("nav_survey");
            Assert.True(Device.Find("location_spinner").IsShown);
            Tap("nav_home");
            Assert.Equal("Last upload: Never", Text("activityRecord_LastUploadDate"));
        }

        [Fact]
        public void Download_lists_its_messages_fills_the_tables_backs_up_and_dates_the_home_screen()
        {
            SignIn();
            Tap("activityRecord_DownloadBut");
            // The go-back button is disabled while the download is still running.
            Assert.False(Device.Find("activityDownloadData_GoBackBut").Enabled);
            Assert.True(Device.RunUntil(() => Device.Find("activityDownloadData_GoBackBut").Enabled));
            // Feedback lines are the visible TextViews whose parent is the feedback container,
            // kept in tree order so the last one is the newest.
            var messages = Shown<TextView>().Where(t => t.Parent.Id == Resource.Id.feedbackContainer).Select(t => t.Text).ToList();
            Assert.Contains("Fetching survey locations...", messages);
            Assert.Equal("Data synchronisation finished!", messages.Last());

            Tap("activityDownloadData_GoBackBut");
            Assert.DoesNotContain("Never", Text("activityRecord_LastDownloadDate"));
            // The seeded store holds two locations.
            Assert.Equal(2, Database.GetLocations().Count);
            // Downloaded photographs and floorplans go into Documents, and exactly one backup
            // archive matching this name pattern appears in the store's databases folder.
            Assert.True(File.Exists(Path.Combine(Documents, "seed_kitchen_mould.jpg")));
            Assert.True(File.Exists(Path.Combine(Documents, "map_riverside_ground_floor.png")));
            Assert.Single(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("LORMERA_SERVER_STORE"), "databases"), "NewLormera-Fetch-Field_Inspector-*.zip"));
        }

        [Fact]
        public void Upload_sends_the_new_job_and_its_photograph_and_marks_them_sent()
        {
            SignInAndDownload();
            StartSurvey("7", "Initial Inspection");
            // The camera hands back this file on the next capture.
            Device.CameraFile = LandscapePicture();
            Device.Tap(Shown<PhotoImageStripAddButton>().Single());
            // Saving the photograph happens in the background, so the test waits for its row.
            Assert.True(Device.RunUntil(() => Rows<Photograph>("SELECT * FROM PHOTOGRAPHS").Any()));
            string photo = Rows<Photograph>("SELECT * FROM PHOTOGRAPHS").Single().Filename;
            Tap("nav_home");

            Tap("activityRecord_UploadBut");
            // The upload's progress bar has a maximum of 3.
            Assert.Equal(3, ((LinearProgressIndicator)Device.Find("progress_bar")).Max);
            Assert.True(Device.RunUntil(() => Device.Find("closeButton").Enabled));
            Assert.Contains("Data upload complete!", Shown<TextView>().Select(t => t.Text));
            Tap("closeButton");
            Assert.DoesNotContain("Never", Text("activityRecord_LastUploadDate"));

            string store = Environment.GetEnvironmentVariable("LORMERA_SERVER_STORE");
            // The photograph's file is copied into the store's images folder under the same name.
            Assert.True(File.Exists(Path.Combine(store, "images", photo)));
            // After the upload no response is still marked unsubmitted, no items are counted as
            // pending, and the server holds two sequence records for the client.
            Assert.Empty(Rows<Response>("SELECT * FROM RESPONSES WHERE SUBMITTED='N'"));
            Assert.Equal(0, Database.GetUploadItemCount());
            Assert.Equal(2, new ST.LormeraServices().GetSequenceRecords(Client).Rows.Count);
        }

        [Fact]
        public void Survey_section_starts_a_new_job_resumes_it_and_refuses_an_empty_number()
        {
            SignInAndDownload();
            StartSurvey("", "Initial Inspection");
            // An empty sequence number shows the start message instead of opening a question.
            Assert.True(Device.Find("start_survey_message").IsShown);

            StartSurvey("5", "Initial Inspection");
            // Choosing "Restricted access" on question 1 jumps straight to question 3, skipping
            // question 2; the next test shows "Full access" going to question 2 instead.
            Assert.Equal("1: Site access", Text("question_text"));
            Device.Tap(Shown<RadioButton>("Restricted access"));
            Tap("next_button");
            Assert.Equal("3: Access restrictions", Text("question_text"));
            // On this checkbox question, next is enabled only while at least one box is ticked;
            // unticking the last box disables it again.
            Device.Tap(Shown<CheckBox>("Locked areas"));
            Assert.True(Device.Find("next_button").Enabled);
            Device.Tap(Shown<CheckBox>("Locked areas"));
            Assert.False(Device.Find("next_button").Enabled);
            Device.Tap(Shown<CheckBox>("Permit needed"));
            Tap("next_button");
            // Leaving question 3 has stored a sequence record for number 5 with type 1 and one
            // initial detail row for its QRGUID.
            var record = Rows<SurveySequenceRecord>("SELECT * FROM SURVEY_SEQUENCE_RECORD WHERE SEQUENCE_ID=5").Single();
            Assert.Equal(1, record.TypeId);
            Assert.Single(Rows<InitialDetail>("SELECT * FROM INITIAL_DETAILS WHERE QRGUID=?", record.QRGuid));

            Tap("nav_home");
            StartSurvey("5", "Initial Inspection");
            // Resuming sequence 5 reopens at question 4, the first one not yet answered.
            Assert.Equal("4: Rooms inspected", Text("question_text"));
            var stored = JsonConvert.DeserializeObject<Survey>(Rows<Response>("SELECT * FROM RESPONSES WHERE QRGUID=?", record.QRGuid).Single().ResponseJSON);
            // Index [0][2] is the third question of the first set, "3: Access restrictions", whose
            // answer is kept in the stored JSON.
            Assert.Equal("Permit needed", stored.JobQuestionsCollection[0][2].QuestionComponents[0].Answer.Responses.Single().value);
        }

        [Fact]
        public void Survey_walk_follows_links_repeats_rooms_filters_readings_and_finishes()
        {
            SignInAndDownload();
            StartSurvey("6", "Initial Inspection");
            Device.Tap(Shown<RadioButton>("Full access"));
            Tap("next_button");
            // Question 2 is a spinner; choosing its second entry and going on leads to question 4.
            Device.Choose(Shown<Spinner>().Single(), 1);
            Tap("next_button");
            Assert.Equal("4: Rooms inspected", Text("question_text"));
            // Each room is added by tapping Add and then the room's button, which gives three
            // entries in this order.
            foreach (string room in new[] { "Kitchen", "Room not accessible", "Bathroom" })
            {
                Device.Tap(Shown<Button>("Add"));
                Device.Tap(Shown<Button>(room));
            }
            // Going forward, back and forward again still opens the first room's section.
            Tap("next_button");
            Tap("back_button");
            Tap("next_button");

            Assert.Equal("Section: Kitchen", Text("section_name_text"));
            Device.Tap(Shown<Button>("Add"));
            Device.Tap(Shown<Button>("Sink"));
            // The fixture question keeps next disabled until a photograph has been taken.
            Assert.False(Device.Find("next_button").Enabled);
            Device.CameraFile = LandscapePicture();
            Device.Tap(Shown<PhotoImageStripAddButton>().Single());
            Assert.True(Device.RunUntil(() => Device.Find("next_button").Enabled));
            Tap("next_button");

            Assert.Equal("6: Fixture readings", Text("question_text"));
            // The labels are the TextViews directly inside a ValueComponent that are not fields:
            // the chosen fixture name comes first, followed by the component labels.
            Assert.Equal(new[] { "Sink", "Damp reading (%)", "Notes" }, Shown<TextView>().Where(t => t.Parent is ValueComponent && t is not EditText).Select(t => t.Text));
            var fields = Shown<EditText>();
            Device.Type(fields[0], "18a");
            // Next stays disabled while the Notes field is empty.
            Assert.False(Device.Find("next_button").Enabled);
            Device.Type(fields[1], "Dry");
            Tap("next_button");

            // The "Room not accessible" entry opens no section, so Kitchen is followed by
            // Bathroom, starting again at question 5.
            Assert.Equal("Section: Bathroom", Text("section_name_text"));
            Assert.Equal("5: Fixtures in this room", Text("question_text"));
            Tap("back_button");
            Assert.Equal("6: Fixture readings", Text("question_text"));
            // The reading typed as "18a" is shown as "18" when the question is opened again.
            Assert.Equal("18", Shown<EditText>()[0].Text);
            Tap("next_button");

            Device.Tap(Shown<Button>("Add"));
            Device.Tap(Shown<Button>("Extractor fan"));
            Device.CameraFile = LandscapePicture();
            Device.Tap(Shown<PhotoImageStripAddButton>().Single());
            Assert.True(Device.RunUntil(() => Device.Find("next_button").Enabled));
            Tap("next_button");
            // The second label belongs to the extractor fan, so the readings question shows
            // components that depend on the chosen fixture.
            Assert.Equal("Extractor fan working?", Shown<TextView>().Where(t => t.Parent is ValueComponent).ElementAt(1).Text);
            // Every visible field is filled so that the question counts as complete.
            foreach (var field in Shown<EditText>())
                Device.Type(field, "Yes");
            Tap("next_button");
            Assert.Equal("7: Sign-off", Text("question_text"));
            // On the last question the next button reads FINISH, and finishing returns to the
            // survey start screen.
            Assert.Equal("FINISH", Text("next_button"));
            Device.Tap(Shown<RadioButton>("Pass"));
            Tap("next_button");
            Assert.True(Device.Find("location_spinner").IsShown);
            // The new job's response is the one for template 101 whose QRGUID is not the seeded
            // job's.
            var stored = JsonConvert.DeserializeObject<Survey>(Rows<Response>("SELECT * FROM RESPONSES WHERE TEMPLATE_ID=101 AND QRGUID<>?", "00000000-0000-0000-0009-000000000100").Single().ResponseJSON);
            // The stored job has an empty second question set, and the Pass answer sits in the
            // last question of its third set.
            Assert.Empty(stored.JobQuestionsCollection[1]);
            Assert.Equal("Pass", stored.JobQuestionsCollection[2].Last().QuestionComponents[0].Answer.Responses.Single().value);
        }

        [Fact]
        public void Photo_is_halved_turned_to_portrait_recorded_and_deleted_after_asking()
        {
            SignInAndDownload();
            StartSurvey("8", "Initial Inspection");
            // Each capture adds one thumbnail; after five the add button disappears from the
            // strip.
            for (int i = 0; i < 5; i++)
            {
                Device.CameraFile = LandscapePicture();
                Device.Tap(Shown<PhotoImageStripAddButton>().Single());
                Assert.True(Device.RunUntil(() => Shown<PhotoThumbnail>().Count == i + 1));
            }
            Assert.Empty(Shown<PhotoImageStripAddButton>());
            var stored = Rows<Photograph>("SELECT * FROM PHOTOGRAPHS");
            Assert.Equal(5, stored.Count);
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(Path.Combine(Documents, stored[0].Filename));
            // The 400 by 300 picture is halved to 200 by 150 and then turned to portrait, giving
            // 150 by 200.
            Assert.Equal((150, 200), (bitmap.Width, bitmap.Height));

            // A long press asks before deleting; answering Delete removes the thumbnail and its
            // row and brings the add button back.
            Device.LongPress(Shown<PhotoThumbnail>()[0]);
            Assert.Equal("Do you want to delete this image?", Device.Dialogs.Single().Message);
            Device.Answer("Delete");
            Assert.Equal(4, Shown<PhotoThumbnail>().Count);
            Assert.Single(Shown<PhotoImageStripAddButton>());
            Assert.DoesNotContain(Rows<Photograph>("SELECT * FROM PHOTOGRAPHS"), p => p.Filename == stored[0].Filename);

            // With no camera file, nothing is added once pending work has been pumped.
            Device.CameraFile = null;
            Device.Tap(Shown<PhotoImageStripAddButton>().Single());
            Device.Pump();
            Assert.Equal(4, Shown<PhotoThumbnail>().Count);

            var strip = Shown<PhotoImageStrip>().Single();
            // AllowAddPhotos hides the add button and then shows it again.
            strip.AllowAddPhotos = false;
            Assert.Empty(Shown<PhotoImageStripAddButton>());
            strip.AllowAddPhotos = true;
            Assert.Single(Shown<PhotoImageStripAddButton>());

            // The database file is not a picture, so saving fails with a message and no row is
            // added.
            Device.CameraFile = Database.Path;
            Device.Tap(Shown<PhotoImageStripAddButton>().Single());
            Assert.True(Device.RunUntil(() => Device.Messages.Contains("The photo could not be saved")));
            Assert.Equal(4, Rows<Photograph>("SELECT * FROM PHOTOGRAPHS").Count);

            // Together these two calls add one thumbnail to the four already shown.
            strip.UpdateViewWithNewPhoto("missing.jpg");
            strip.UpdateViewWithNewPhoto(null);
            Assert.Equal(5, Shown<PhotoThumbnail>().Count);
            // ResetAll leaves no thumbnails or placeholders, only the add button, and the empty
            // strip still counts as validated.
            strip.ResetAll();
            Assert.Empty(Shown<PhotoThumbnail>());
            Assert.DoesNotContain(Shown<View>(), v => v.GetType().Name == "PhotoImagePlaceholder");
            Assert.Single(Shown<PhotoImageStripAddButton>());
            Assert.True(strip.IsValidated);
        }

        [Fact]
        public void Review_shows_the_earlier_response_of_the_location_and_sequence_number()
        {
            SignInAndDownload();
            // A follow-up for sequence 100 shows the earlier response for the same location and
            // number inside the review component.
            StartSurvey("100", "Follow-up Inspection");
            var review = Shown<ReviewComponent>().Single();
            var lines = Shown<TextView>().Where(t => t.Parent == review).Select(t => t.Text).ToList();
            // Headings appear as "number : title" and readings as "label: value"; the single image
            // sits two levels below the review.
            Assert.Contains("4 : Rooms inspected", lines);
            Assert.Contains("Damp reading (%): 18", lines);
            Assert.Single(Shown<ImageView>(), i => i.Parent.Parent == review);
        }

        [Fact]
        public void Public_calls_keep_compliance_maps_backups_and_the_current_location()
        {
            SignInAndDownload();
            // An entry dated now makes the location comply today, and the stored date is the date
            // part alone.
            CurrentUserIdentity.AddOrUpdateComplianceEntry(new ComplianceEntry { LocationId = 1, ComplianceDate = DateTime.Now });
            Assert.True(CurrentUserIdentity.LocationCompliesToday(1));
            Assert.Equal(DateTime.Now.Date, CurrentUserIdentity.CheckComplianceStatusOfLocation(1).ComplianceDate);
            // A second entry for the same location replaces the date in the one log row and can
            // clear it to null.
            Assert.Single(Rows<ComplianceLog>("SELECT * FROM COMPLIANCE_LOG"));
            CurrentUserIdentity.AddOrUpdateComplianceEntry(new ComplianceEntry { LocationId = 1, ComplianceDate = null });
            Assert.Null(CurrentUserIdentity.CheckComplianceStatusOfLocation(1).ComplianceDate);

            // Location 1 has the floorplan brought in by the download; location 2 has none.
            Assert.True(Database.LocationHasMaps(1));
            Assert.Equal("map_riverside_ground_floor.png", Database.MapsForLocation(1).Single().MapFilename);
            Assert.False(Database.LocationHasMaps(2));

            Database.SubmitDatabase();
            // SubmitDatabase puts a byte-for-byte copy of the local database into the store as
            // New-Lormera.db3.
            Assert.Equal(File.ReadAllBytes(Database.Path), File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("LORMERA_SERVER_STORE"), "databases", "New-Lormera.db3")));

            CurrentUserIdentity.SetCurrentLocation(1, 1);
            // Clearing the in-memory location shows that ReadCurrentLocation restores it from
            // storage.
            CurrentUserIdentity.CurrentLocationId = null;
            Assert.True(CurrentUserIdentity.ReadCurrentLocation());
            Assert.Equal(1, CurrentUserIdentity.CurrentLocationId);
        }
    }
}
