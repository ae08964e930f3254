/*
 * Points the app's home, config folder and server store at one temporary directory before any app
 * type loads, then gives each test a clean start. A module initializer sets HOME and
 * XDG_CONFIG_HOME once. Each constructor empties Documents, picks a fresh server store folder
 * through LORMERA_SERVER_STORE, clears the remembered user, location and cached fragments, and
 * reinitialises the database. Helpers drive the Device by view id to start, sign in, tap and read
 * text, and find visible views, download the seeded data, start a survey, make a camera picture
 * and query the database directly. Parallel runs are turned off because all of this state is
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Lormera;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lormera.Tests
{
    /// <summary>
    /// Each test runs the app on the device stand-in with its own empty app folder and server
    /// store, both under one temporary home (the app's paths are fixed when its types load).
    /// </summary>
    public abstract class AppTest
    {
        /// <summary>
        /// Keyed by process id so that two test processes running at once use separate folders.
        /// </summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "lormera-tests-" + Environment.ProcessId);
        public static readonly Guid Client = Guid.Parse("00000000-0000-0000-0000-000000000001");
        protected static string Documents => Path.Combine(Home, "Documents");

        /// <summary>
        /// A module initializer runs before any other code in the test assembly, so HOME and
        /// XDG_CONFIG_HOME are set before the app's types read them to fix their paths.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Directory.CreateDirectory(Documents);
        }

        protected AppTest()
        {
            // Deleting and recreating the folder removes whatever an earlier test downloaded or
            // wrote there; the module initializer has already created it, so the delete does not
            // fail on the first test.
            Directory.Delete(Documents, true);
            Directory.CreateDirectory(Documents);
            // A GUID-named store per test keeps one test's uploads and backups out of the next
            // test's checks.
            string store = Path.Combine(Home, "server-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("LORMERA_SERVER_STORE", store);
            // Static fields outlive each test instance within the process, so the user, location
            // and fragments cached by an earlier test are cleared here.
            CurrentUserIdentity.CurrentUser = null;
            CurrentUserIdentity.CurrentLocationId = null;
            FragmentStore.HomeFragment = null;
            FragmentStore.SurveyFragment = null;
            // Runs only after the store variable and the empty Documents folder are in place.
            Database.Initialise();
        }

        protected static void Start() => Device.Start(typeof(LoginActivity).Assembly);

        /// <summary>
        /// Always signs in as "inspector"; with a wrong password the app stays on the login screen.
        /// </summary>
        protected static void SignIn(string password = "lormera")
        {
            Start();
            Device.Type(Device.Find("UsernameLoginField"), "inspector");
            Device.Type(Device.Find("PasswordField"), password);
            Device.Tap(Device.Find("LoginButton"));
        }

        /// <summary>
        /// Fails the test at once if Device.Tap returns false, rather than letting a later check
        /// fail.
        /// </summary>
        protected static void Tap(string id) => Assert.True(Device.Tap(Device.Find(id)));

        protected static string Text(string id) => ((TextView)Device.Find(id)).Text;

        /// <summary>The visible views of a type on the current screen, in tree order.</summary>
        protected static List<T> Shown<T>() where T : View
        {
            var found = new List<T>();
            // Depth-first walk in child order; a view that is not shown is skipped together with
            // its whole subtree.
            void Walk(View v)
            {
                if (!v.IsShown) return;
                if (v is T t) found.Add(t);
                if (v is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            Walk(Device.Current.ContentView);
            return found;
        }

        /// <summary>
        /// First throws if no visible view of that type has exactly this text.
        /// </summary>
        protected static T Shown<T>(string text) where T : TextView => Shown<T>().First(v => v.Text == text);

        /// <summary>Signs in and downloads the seeded server store.</summary>
        protected static void SignInAndDownload()
        {
            SignIn();
            Tap("activityRecord_DownloadBut");
            // The go-back button is enabled only when the download has finished, so RunUntil waits
            // on it before leaving.
            Assert.True(Device.RunUntil(() => Device.Find("activityDownloadData_GoBackBut").Enabled));
            Tap("activityDownloadData_GoBackBut");
        }

        /// <summary>Opens the survey section at Riverside Depot and taps the template by name.</summary>
        protected static void StartSurvey(string sequenceNumber, string template)
        {
            Tap("nav_survey");
            Device.Choose(Device.Find("location_spinner"), 1);
            Device.Type(Device.Find("sequence_number_field"), sequenceNumber);
            // A template button's first child is the label that holds the template name.
            Assert.True(Device.Tap(Shown<Components.UI.TemplateTypeButton>().First(b => ((TextView)b.GetChildAt(0)).Text == template)));
        }

        /// <summary>A landscape JPEG handed to the camera.</summary>
        protected static string LandscapePicture()
        {
            string file = Path.Combine(Home, "camera.jpg");
            // 400 by 300 is wider than tall, which the photo tests rely on to check the portrait
            // turn.
            using var bitmap = new SKBitmap(400, 300);
            File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            return file;
        }

        protected static List<T> Rows<T>(string sql, params object[] args) where T : new()
        {
            // Opens and disposes its own connection on each call; columns are mapped onto T by the
            // SQLite library.
            using var db = new SQLite.SQLiteConnection(Database.Path);
            return db.Query<T>(sql, args);
        }
    }
}
