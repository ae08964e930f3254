// Stand-in for the Android platform (no Android workload here): activities, context, intents, resources, dialogs, fragments.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content
{
    public class Context
    {
        public virtual Resources Resources => Resources.App;
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type) { ActivityType = type; }
        public Type ActivityType { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads values/dimens.xml and drawable/*.xml from the app's Resources folder.</summary>
    public class Resources
    {
        internal static readonly Resources App = new();

        public DisplayMetrics DisplayMetrics { get; } = new();

        /// <summary>A dimension in pixels: "16dp" or "18sp" is 16 or 18 times the density, "3px" is 3.</summary>
        public float GetDimension(int id)
        {
            // Any unit other than px is multiplied by DisplayMetrics.Density, so "18sp" becomes 18
            // times the density in this stub, unlike Android, which also applies the user's font
            // scale to sp.
            string value = ResourceTable.Value("dimen", ResourceTable.Name("Dimension", id)).Trim();
            int i = 0;
            while (i < value.Length && (char.IsDigit(value[i]) || value[i] == '.' || value[i] == '-')) i++;
            float number = float.Parse(value[..i], System.Globalization.CultureInfo.InvariantCulture);
            return value[i..] == "px" ? number : number * DisplayMetrics.Density;
        }

        public Drawable GetDrawable(int id, Theme theme) => ResourceTable.LoadDrawable(id);

        public class Theme { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>Activities live on the device's stack (Device.Activities); the top one is current.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        public View ContentView { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResID) => ContentView = ResourceTable.InflateLayout(this, layoutResID);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        /// <summary>Creates and starts the activity named by the intent; an activity marked NoHistory finishes when it starts another.</summary>
        public void StartActivity(Intent intent)
        {
            Device.Launch(intent);
            if (GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Finish();
        }

        public void Finish()
        {
            Device.Remove(this);
        }

        public virtual void OnBackPressed() => Finish();

        public void RunOnUiThread(Action action) => Device.Post(action);
    }

    public class AlertDialog
    {
        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> buttons = new();
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IEnumerable<string> Buttons { get { foreach (var b in buttons) yield return b.Text; } }

        /// <summary>Shown by the device: it joins Device.Dialogs until answered.</summary>
        public void Show() { if (!Device.Dialogs.Contains(this)) Device.Dialogs.Add(this); }

        public void Dismiss() => Device.Dialogs.Remove(this);

        internal void Answer(string button)
        {
            var b = buttons.Find(x => x.Text == button);
            if (b.Text == null) throw new ArgumentException($"the dialog has no button \"{button}\"");
            Dismiss();
            b.Handler?.Invoke(this, new DialogClickEventArgs(b.Which));
        }

        public class Builder
        {
            readonly AlertDialog dialog = new();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, handler, -1)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, handler, -2)); return this; }
            /// <summary>
            /// Create returns the one dialog this builder has filled, so calling it twice gives the
            /// same object, unlike Android, where each call builds a new dialog.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static Drawable GetDrawable(global::Android.Content.Res.Resources res, int id, global::Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id, theme);
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
    }

    public class Fragment
    {
        internal bool created;
        internal int containerId;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Resources Resources => Activity?.Resources ?? Resources.App;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
    }

    public class FragmentManager
    {
        readonly FragmentActivity activity;
        internal readonly List<Fragment> added = new();
        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Remove(Fragment f)
        {
            if (!added.Remove(f)) return;
            if (f.View != null) f.View.Parent?.RemoveView(f.View);
            f.View = null;
        }

        internal void Add(int containerId, Fragment f)
        {
            var container = activity.FindViewById<ViewGroup>(containerId)
                ?? throw new InvalidOperationException($"No view found for id {ResourceTable.Name("Id", containerId)} for fragment {f.GetType().Name}");
            Remove(f);
            added.Add(f);
            f.Activity = activity;
            f.containerId = containerId;
            if (!f.created) { f.created = true; f.OnCreate(null); }
            f.View = f.OnCreateView(activity.LayoutInflater, container, null);
            if (f.View != null)
            {
                container.AddView(f.View);
                f.OnViewCreated(f.View, null);
            }
        }

        internal void Replace(int containerId, Fragment f)
        {
            foreach (var old in added.ToArray())
                if (old.containerId == containerId && old != f) Remove(old);
            Add(containerId, f);
        }
    }

    /// <summary>Commit runs the queued operations at once, with the fragment lifecycle.</summary>
    public class FragmentTransaction
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add(() => manager.Replace(containerViewId, fragment)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => manager.Remove(fragment)); return this; }

        /// <summary>
        /// The operations run at once inside Commit and 0 is returned, unlike Android, where commit
        /// schedules them on the main thread and returns a negative number when nothing was added
        /// to the back stack.
        /// </summary>
        public int Commit()
        {
            foreach (var op in ops) op();
            ops.Clear();
            return 0;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}
