/*
 * Launcher screen that routes startup: it initialises the database, then opens the main screen
 * when a current user exists, or the login screen otherwise.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Android.Content;
using Android.Content.PM;

namespace Lormera
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack once another activity starts, so pressing
    /// Back from either target screen does not return here.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class UserIdentityActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            DoStartup();
        }

        void DoStartup()
        {
            Database.Initialise();
            if (CurrentUserIdentity.GetCurrentUser() != null)
                LaunchMainPage();
            else
            {
                var LoginPage = new Intent(this, typeof(LoginActivity));
                StartActivity(LoginPage);
            }
        }
        
        private void LaunchMainPage()
        {
            var MainPage = new Intent(this, typeof(MainActivity));
            StartActivity(MainPage);
        }
    }
}
