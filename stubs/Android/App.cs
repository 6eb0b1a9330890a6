// Stand-in for Mono.Android's Android.App, Android.Content, Android.Content.Res, Android.OS and Android.Util:
// activities and their results, intents, bundles, resources, shared preferences, dialogs and the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        public static Context Context => Droid.App;
    }

    public class Activity : Context
    {
        internal View Content;
        internal object Requester;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Intent Intent { get; set; }
        public Application Application => Droid.App;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        internal void Create() => OnCreate(null);
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void StartActivityForResult(Intent intent, int requestCode) => Droid.Start(intent, this, requestCode);
        public override void StartActivity(Intent intent) => Droid.Start(intent, this, -1);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void Finish() => Droid.Loop.Enqueue(() => Droid.Finish(this));

        public void RunOnUiThread(Action action)
        {
            if (Droid.Loop.IsCurrent) action();
            else Droid.Loop.Enqueue(action);
        }
    }

    public class Dialog
    {
        public void Show() => Droid.Dialog = this as AlertDialog;
        public void Dismiss() { if (Droid.Dialog == this) Droid.Dialog = null; }
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        // Closes the dialog, then runs the button's handler: which = -1 positive, -2 negative, -3 neutral.
        internal void Press(int which)
        {
            Dismiss();
            Buttons[which].handler?.Invoke(this, new DialogClickEventArgs(which));
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-1, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-2, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-3, text, handler);
            /// <summary>
            /// Create returns the same dialog each time, unlike Android, which builds a new one per
            /// call.
            /// </summary>
            public AlertDialog Create() => dialog;

            Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[which] = (text, handler);
                return this;
            }
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public Resources Resources { get; } = new Resources();
        public Resources.Theme Theme { get; } = new Resources.Theme();
        public string GetText(int resId) => Resources.GetText(resId);
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => Droid.Start(intent, null, -1);
        /// <summary>
        /// The mode argument is ignored here, and every call opens a new object that reads the
        /// file, while Android hands back one shared instance per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(Droid.DataDir, "shared_prefs", name + ".json"));
    }

    public class Intent
    {
        internal Type Component;
        public Intent(Context packageContext, Type type) { Component = type; }
        public Bundle Extras { get; private set; }
        public Intent PutExtra(string name, string value) { (Extras ??= new Bundle()).PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { (Extras ??= new Bundle()).PutInt(name, value); return this; }
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    // One JSON file per preferences name in the device's data folder.
    sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file)) values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        }

        public string GetString(string key, string defValue) => values.TryGetValue(key, out var value) ? value : defValue;
        /// <summary>
        /// Edit returns the same object, so PutString changes are visible to GetString before
        /// Commit, unlike Android, where edits apply only on commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }

        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            // Always true here, and a write failure throws instead, whereas Android's commit
            // returns false.
            return true;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public string GetText(int id) => Droid.Res.Text(id);
        public string GetString(int id) => Droid.Res.Text(id);

        public class Theme
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                // Any attribute resolves, to its own id, unlike Android, which returns false for
                // an attribute the theme does not define.
                outValue.ResourceId = resid;
                return true;
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
        public int GetInt(string key, int defaultValue) => values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
    }
}

namespace Android.Util
{
    public class TypedValue
    {
        public int ResourceId { get; set; }
    }

    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            // Returns 0, while Android returns the number of bytes written.
            return 0;
        }
    }
}
