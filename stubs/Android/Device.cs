// Stand-in for the Android platform (no Android workload here): the device itself (activity stack, UI queue, dialogs, camera, screen as text).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>The host's part: starts the app, runs its UI queue and lets a user or test look and touch.</summary>
    public static class Device
    {
        static readonly BlockingCollection<Action> queue = new();
        static readonly List<Activity> activities = new();
        static readonly List<View> numbered = new();

        public static Assembly App { get; private set; }
        /// <summary>Started activities, oldest first; the last one is on screen.</summary>
        public static IReadOnlyList<Activity> Activities => activities;
        public static Activity Current => activities.Count > 0 ? activities[^1] : null;
        /// <summary>True once the last activity has finished.</summary>
        public static bool Closed { get; private set; }
        /// <summary>Open dialogs, oldest first.</summary>
        public static List<AlertDialog> Dialogs { get; } = new();
        /// <summary>Snackbar texts shown (the console clears it before each command).</summary>
        public static List<string> Messages { get; } = new();
        /// <summary>The picture file the next camera capture returns; null means the capture is cancelled.</summary>
        public static string CameraFile { get; set; }

        /// <summary>Starts the activity marked MainLauncher in the app, then runs the UI queue.</summary>
        public static void Start(Assembly app)
        {
            App = app;
            activities.Clear();
            Dialogs.Clear();
            Messages.Clear();
            numbered.Clear();
            CameraFile = null;
            Closed = false;
            while (queue.TryTake(out _)) { }
            var main = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity has [Activity(MainLauncher = true)]");
            Launch(new Intent(null, main));
            Pump();
        }

        internal static void Launch(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            activities.Add(activity);
            Closed = false;
            activity.Create();
        }

        internal static void Remove(Activity activity)
        {
            activities.Remove(activity);
            if (activities.Count == 0) Closed = true;
        }

        /// <summary>Queues an action for the UI thread (RunOnUiThread, MainThread.BeginInvokeOnMainThread).</summary>
        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs queued UI actions until none has arrived for quietMs (at most maxMs in all).</summary>
        public static void Pump(int quietMs = 300, int maxMs = 60000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < maxMs && queue.TryTake(out var action, quietMs)) action();
        }

        /// <summary>Runs queued UI actions until done() holds; false if timeoutMs passes first.</summary>
        public static bool RunUntil(Func<bool> done, int timeoutMs = 60000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.ElapsedMilliseconds >= timeoutMs) return false;
                if (queue.TryTake(out var action, 20)) action();
            }
            return true;
        }

        /// <summary>The current screen as text: visible views numbered [n] in tree order, then dialogs and messages.</summary>
        public static string Screen()
        {
            numbered.Clear();
            var sb = new StringBuilder();
            var activity = Current;
            if (activity == null) return "(the app is closed)\n";
            sb.AppendLine($"== {activity.GetType().Name} ==");
            if (activity.ContentView != null) Describe(activity.ContentView, 0, sb);
            foreach (var d in Dialogs)
                sb.AppendLine($"Dialog \"{d.Title}\": {d.Message} " + string.Join(" ", d.Buttons.Select(b => $"<{b}>")));
            foreach (var m in Messages) sb.AppendLine($"Message: {m}");
            return sb.ToString();
        }

        static void Describe(View v, int depth, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible) return;
            numbered.Add(v);
            sb.Append(' ', depth * 2).Append($"[{numbered.Count}] {v.GetType().Name}");
            if (ResourceTable.Name("Id", v.Id) is string id) sb.Append(" #").Append(id);
            switch (v)
            {
                case CompoundButton c: sb.Append(c.Checked ? " [x]" : " [ ]").Append(Quote(c.Text)); break;
                case TextView t:
                    sb.Append(Quote(t.Text));
                    if (t is EditText && t.Text == "" && !string.IsNullOrEmpty(t.Hint)) sb.Append($" (hint: {t.Hint})");
                    break;
                case Spinner s when s.Adapter != null:
                    sb.Append(Quote(s.SelectedItem?.ToString())).Append(" of:");
                    for (int i = 0; i < s.Adapter.Count; i++) sb.Append($" {i}={s.Adapter.GetItem(i)}");
                    break;
                case ProgressBar p: sb.Append($" progress {p.Progress}/{p.Max}"); break;
                case ImageView i when i.Bitmap != null: sb.Append($" image {i.Bitmap.Width}x{i.Bitmap.Height}"); break;
            }
            if (v.Background is LayerDrawable ld && ld.NumberOfLayers > 0 && ld.GetDrawable(0) is BitmapDrawable bd)
                sb.Append($" photo {bd.Bitmap.Width}x{bd.Bitmap.Height}");
            if (!v.Enabled) sb.Append(" disabled");
            if (v.Background?.Name == "lightgreen_color_background") sb.Append(" valid");
            if (v.Background?.Name == "lightred_color_background") sb.Append(" invalid");
            sb.AppendLine();
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++) Describe(g.GetChildAt(i), depth + 1, sb);
        }

        static string Quote(string s) => s == null ? "" : " \"" + s.Replace("\n", "\\n") + "\"";

        /// <summary>A view by its number [n] on the last Screen(), or by its id name (a visible one first).</summary>
        public static View Find(string which)
        {
            which = which.Trim().Trim('[', ']').TrimStart('#');
            if (int.TryParse(which, out int n))
                return n >= 1 && n <= numbered.Count ? numbered[n - 1] : throw new ArgumentException($"no view [{n}] on the last screen");
            int id = ResourceTable.Id("Id", which) ?? throw new ArgumentException($"no Resource.Id.{which}");
            var found = new List<View>();
            void Walk(View v)
            {
                if (v.Id == id) found.Add(v);
                if (v is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            if (Current?.ContentView != null) Walk(Current.ContentView);
            return found.FirstOrDefault(v => v.IsShown) ?? found.FirstOrDefault() ?? throw new ArgumentException($"no view #{which} on screen");
        }

        /// <summary>Taps the view; false if it is disabled (nothing happens).</summary>
        public static bool Tap(View view) => Shown(view).PerformClick();

        public static bool LongPress(View view) => Shown(view).PerformLongClick();

        public static void Type(View view, string text)
        {
            if (Shown(view) is not TextView tv || !tv.Enabled) throw new InvalidOperationException("not an enabled text field");
            // A number field takes digits only, and one decimal point when its type allows it.
            if (tv.InputType.HasFlag(InputTypes.ClassNumber))
                text = new string(text.Where((c, i) => char.IsDigit(c) || (c == '.' && tv.InputType.HasFlag(InputTypes.NumberFlagDecimal) && text.IndexOf('.') == i)).ToArray());
            tv.Text = text;
        }

        public static void Choose(View view, int position)
        {
            if (Shown(view) is not Spinner s || !s.Enabled) throw new InvalidOperationException("not an enabled spinner");
            s.SetSelection(position);
        }

        /// <summary>Presses the button with this text on the newest open dialog that has it.</summary>
        public static void Answer(string button) =>
            (Dialogs.LastOrDefault(d => d.Buttons.Contains(button)) ?? throw new InvalidOperationException($"no open dialog has a \"{button}\" button")).Answer(button);

        /// <summary>The Back key: cancels the newest dialog, else goes to the current activity.</summary>
        public static void Back()
        {
            if (Dialogs.Count > 0) Dialogs[^1].Dismiss();
            else Current?.OnBackPressed();
        }

        static View Shown(View v) => v.IsShown ? v : throw new InvalidOperationException("that view is not visible");
    }
}
