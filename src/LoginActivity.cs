/*
 * Signs a user in from a username and password form. OnCreate binds the views and points both
 * fields' text-change events at Validate. Validate marks each empty field invalid and enables the
 * button only when both fields are filled. On click, the credentials go to FireServices. A
 * UserCredential response becomes the current user and opens MainActivity, while any other
 * response shows the error message.
 */
using Android.OS;
using Android.Widget;
using Google.Android.Material.Button;
using System;
using Lormera.Components;
using Lormera.FS;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Android.Content;

namespace Lormera
{
    [global::Android.App.Activity(Label = "LoginActivity", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginActivity : global::Android.App.Activity
    {
        private EditText UsernameField { get; set; }
        private EditText PasswordField { get; set; }
        private MaterialButton LoginButton { get; set; }
        private ValidationLayout UsernameLayout { get; set; }
        private ValidationLayout PasswordLayout { get; set; }
        private TextView LoginErrorMessage { get; set; }



        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login);

            UsernameField = FindViewById<EditText>(Resource.Id.UsernameLoginField);
            PasswordField = FindViewById<EditText>(Resource.Id.PasswordField);
            LoginButton = FindViewById<MaterialButton>(Resource.Id.LoginButton);
            UsernameLayout = FindViewById<ValidationLayout>(Resource.Id.UsernameLoginFieldLayout);
            PasswordLayout = FindViewById<ValidationLayout>(Resource.Id.PasswordFieldLayout);
            LoginErrorMessage = FindViewById<TextView>(Resource.Id.LoginErrorMessage);

            UsernameField.TextChanged += UsernameField_TextChanged;
            PasswordField.TextChanged += PasswordField_TextChanged;
            LoginButton.Click += LoginButton_Click;

            // Runs after the handlers are attached so the first state matches the fields' starting
            // text: for example, two empty fields give two Invalid layouts and a disabled button.
            Validate();
        }   
        private void LoginButton_Click(object sender, EventArgs e)
        {
            FireServices service = new FireServices();

            ResponsePacket token = service.AssignPersistentToken(UsernameField.Text, PasswordField.Text);

            // This is an exact type comparison, so a response whose runtime type is a subclass of
            // UserCredential takes the error branch.
            if (token.GetType() == typeof(UserCredential))
            {
                UserCredential credential = token as UserCredential;

                // Builds the local user record from the credential, using a second service call
                // with the same user id to get the profile picture name.
                Model.Database.User user = new Model.Database.User
                {
                    UserId = credential.userID.Value,
                    ClientId = credential.userObject.clientID,
                    DisplayName = credential.userObject.user_name,
                    ProfileFilename = service.GetProfilePictureName(credential.userID.Value)
                };
                
                // The user is stored before MainActivity is started, so that activity can already
                // read it.
                CurrentUserIdentity.SetCurrentUser(user);

                var intent = new Intent(this, typeof(MainActivity));
                StartActivity(intent);
            }
            else
            {
                // The error is only ever made visible; nothing in this class hides it again after
                // later edits or a successful login.
                LoginErrorMessage.Visibility = Android.Views.ViewStates.Visible;
            }
        }
        private void PasswordField_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            Validate();
        }



        private void UsernameField_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            Validate();
        }
        private void Validate()
        {
            UsernameLayout.SetState(
                String.IsNullOrEmpty(UsernameField.Text) ?
                Components.ValidationStates.Invalid :
                Components.ValidationStates.Valid);

            PasswordLayout.SetState(
                String.IsNullOrEmpty(PasswordField.Text) ?
                ValidationStates.Invalid :
                ValidationStates.Valid);

            // Mirrors the two checks above, so the button is enabled only when neither field is
            // null or empty; text of only spaces counts as filled.
            LoginButton.Enabled =
                !String.IsNullOrEmpty(UsernameField.Text) &&
                !String.IsNullOrEmpty(PasswordField.Text);

        }
    }
}
