// Stand-in for an Android device: launches the app's MainLauncher activity with a data folder, takes a user's
// input (type, click, select, dialog buttons, camera, back), waits for the app to go idle and prints the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android
{
    public sealed class Device : IDisposable
    {
        // Dialog buttons by name; which = -1 - index.
        static readonly string[] ButtonNames = { "positive", "negative", "neutral" };

        public Device(string dataDir)
        {
            // Every thread's default culture is set to the invariant one, so numbers format and
            // parse with a dot here whatever the host's locale, unlike a real Android device,
            // which follows the user's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(dataDir);
            Droid.Loop?.Quit();
            Droid.Loop = new Looper();
            Droid.DataDir = dataDir;
            Droid.App = new Application();
            Droid.Stack.Clear();
            Droid.Toasts.Clear();
            Droid.Dialog = null;
            Droid.Focused = null;
            Droid.Camera = null;
        }

        public Activity Current => Droid.Stack.LastOrDefault();

        // Starts the app as its launcher icon does.
        public void Launch(Assembly app) =>
            Start(new Intent(null, app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));

        public void Start(Intent intent)
        {
            Droid.Res = new ResourceTable(intent.Component.Assembly);
            Droid.Start(intent, null, -1);
            WaitIdle();
        }

        public void WaitIdle() => Droid.Loop.WaitIdle();

        public View Find(string id)
        {
            WaitIdle();
            return Current?.FindViewById<View>(Droid.Res.Id(id)) ?? throw new ArgumentException("no view " + id + " on the screen");
        }

        // Gives the view focus (the focused one loses it), then sets its text.
        public void Type(string id, string text)
        {
            var view = Find(id) as TextView ?? throw new ArgumentException(id + " takes no text");
            if (!view.Enabled || view.Visibility != ViewStates.Visible) throw new ArgumentException(id + " can't be typed into");
            Run(() =>
            {
                if (Droid.Focused != view)
                {
                    Droid.Focused?.SetFocus(false);
                    Droid.Focused = view;
                    view.SetFocus(true);
                }
                // The whole text is replaced in one step, unlike a real keyboard, which enters
                // characters one at a time at the cursor.
                view.Text = text;
            });
        }

        // Clicks a view, or row N of a list.
        public void Click(string id, int row = -1)
        {
            var view = Find(id);
            if (!view.Enabled || view.Visibility != ViewStates.Visible) throw new ArgumentException(id + " can't be clicked");
            if (row < 0) { Run(view.PerformClick); return; }
            var rows = (view as ViewGroup)?.Children;
            if (rows == null || row >= rows.Count) throw new ArgumentException(id + " has no row " + row);
            if (view is AdapterView list) Run(() => list.ClickItem(row));
            else if (view is ExpandableListView expandable) Run(() => { if (expandable.Groups.TryGetValue(rows[row], out int g)) expandable.Toggle(g); });
            else Run(rows[row].PerformClick);
        }

        public void Select(string id, int position)
        {
            var spinner = Find(id) as Spinner ?? throw new ArgumentException(id + " is not a spinner");
            Run(() => spinner.SetSelection(position));
        }

        // Presses the open dialog's positive, negative or neutral button.
        public void Dialog(string button)
        {
            WaitIdle();
            var dialog = Droid.Dialog ?? throw new ArgumentException("no dialog is open");
            int which = Array.IndexOf(ButtonNames, button) is int i && i >= 0 ? -1 - i : throw new ArgumentException("no button " + button);
            if (!dialog.Buttons.ContainsKey(which)) throw new ArgumentException("the dialog has no " + button + " button");
            Run(() => dialog.Press(which));
        }

        // Shows the camera a code, for the next scan.
        public void Scan(string text) => Droid.Camera = text;

        public void Back()
        {
            WaitIdle();
            Run(() =>
            {
                if (Droid.Dialog != null) Droid.Dialog.Dismiss();
                else if (Current != null) Droid.Finish(Current);
            });
        }

        void Run(Action action)
        {
            Droid.Loop.Invoke(action);
            WaitIdle();
        }

        // The current activity, each view (id name, type, text, state), list rows, the open dialog and new toasts.
        public string Screen()
        {
            WaitIdle();
            var screen = new StringBuilder();
            var activity = Current;
            screen.AppendLine(activity == null ? "[no activity]" : "[" + activity.GetType().Name + "]");
            if (activity?.Content != null) Print(screen, activity.Content);
            if (Droid.Dialog != null)
                screen.AppendLine("dialog: " + Droid.Dialog.Message + string.Concat(Droid.Dialog.Buttons.Select(b => " [" + ButtonNames[-1 - b.Key] + ": " + b.Value.text + "]")));
            lock (Droid.Toasts)
            {
                foreach (var toast in Droid.Toasts) screen.AppendLine("toast: " + toast);
                Droid.Toasts.Clear();
            }
            return screen.ToString();
        }

        static void Print(StringBuilder screen, View view)
        {
            string name = view.Id == -1 ? null : Droid.Res.Name(view.Id);
            string text = view is TextView t ? " \"" + t.Text + "\"" : view is ProgressBar p ? " " + p.Progress + "%" : "";
            string state = (view.Visibility == ViewStates.Visible ? "" : " (" + view.Visibility.ToString().ToLowerInvariant() + ")") + (view.Enabled ? "" : " (disabled)");
            if (name != null || (view is TextView label && label.Text.Length > 0))
                screen.AppendLine("  " + (name ?? "-") + " " + view.GetType().Name + text + state);
            if (!(view is ViewGroup group)) return;
            if (view is AdapterView || view is RecyclerView || view is ExpandableListView)
            {
                for (int i = 0; i < group.Children.Count; i++)
                    screen.AppendLine("    [" + i + "] " + string.Join(" | ", Texts(group.Children[i])) + (view is Spinner s && s.SelectedItemPosition == i ? " *" : ""));
                return;
            }
            foreach (var child in group.Children) Print(screen, child);
        }

        static System.Collections.Generic.IEnumerable<string> Texts(View view) =>
            view is TextView t ? (t.Text.Length > 0 ? new[] { t.Text } : new string[0])
            : view is ViewGroup g ? g.Children.SelectMany(Texts) : Enumerable.Empty<string>();

        public void Dispose() => Droid.Loop.Quit();
    }
}
