// Stand-in for the Android runtime (Mono.Android): the main thread's looper, the app's resource table,
// the device state the framework keeps (activity stack, toasts, dialog, camera) and Android.Runtime's helpers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this View instance) where T : View => (T)instance;
    }

    // The main thread: one thread with a SynchronizationContext, running posted work in order.
    internal sealed class Looper : SynchronizationContext
    {
        static int http;
        static long lastActivity;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending, operations;
        public Exception Crash;

        static Looper()
        {
            // HttpClient requests in flight keep the app busy, whichever thread awaits them.
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith(".Start")) Interlocked.Increment(ref http);
                        else if (e.Key.EndsWith(".Stop")) { Interlocked.Decrement(ref http); Touch(); }
                    }));
            }));
        }

        public Looper()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) { if (IsCurrent) d(state); else Invoke(() => d(state)); }
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() { Interlocked.Decrement(ref operations); Touch(); }
        static void Touch() => Interlocked.Exchange(ref lastActivity, Environment.TickCount64);

        public void Enqueue(Action action)
        {
            Interlocked.Increment(ref pending);
            Touch();
            queue.Add(action);
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // Once an action throws, the exception is kept in Crash and every later action is
                // dequeued but skipped, and WaitIdle rethrows it. On Android, an uncaught
                // exception on the main thread ends the app's process.
                try { if (Crash == null) action(); }
                catch (Exception e) { Crash = e; }
                Interlocked.Decrement(ref pending);
                Touch();
            }
        }

        // Runs the action on the main thread and returns when it has; an exception is a crash of the app.
        public void Invoke(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        // Idle: nothing queued, no async-void handler still running, no HTTP request in flight, and a short quiet spell.
        public void WaitIdle(int timeoutMs = 30000)
        {
            long start = Environment.TickCount64;
            while (true)
            {
                if (Crash != null) throw new InvalidOperationException("The app crashed: " + Crash.Message, Crash);
                if (pending == 0 && operations == 0 && http <= 0 && Environment.TickCount64 - Interlocked.Read(ref lastActivity) > 100) return;
                if (Environment.TickCount64 - start > timeoutMs) throw new TimeoutException("The app did not become idle.");
                Thread.Sleep(10);
            }
        }

        public void Quit() => queue.CompleteAdding();

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    // The app's resources: ids from its generated Resource class, strings and layouts from Resources/ beside its dll.
    internal sealed class ResourceTable
    {
        readonly Dictionary<int, (string kind, string name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly string dir;

        public ResourceTable(Assembly app)
        {
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            foreach (var kind in app.GetType(designer.FullName).GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    int id = (int)field.GetValue(null);
                    names[id] = (kind.Name, field.Name);
                    ids[kind.Name + "/" + field.Name] = id;
                }
            dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            foreach (var file in Directory.GetFiles(Path.Combine(dir, "values"), "*.xml"))
                foreach (var s in XDocument.Load(file).Root.Elements("string"))
                    strings[(string)s.Attribute("name")] = s.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        public string Name(int id) => names.TryGetValue(id, out var n) ? n.name : null;
        public int Id(string name) => ids.TryGetValue("Id/" + name, out var id) ? id : throw new ArgumentException("no view id named " + name);

        // A string's value; a file resource gives its path, as Android does.
        public string Text(int id)
        {
            if (!names.TryGetValue(id, out var n)) throw new ArgumentException("Resource ID #0x" + id.ToString("x"));
            // Any resource that is not a string gets the path res/<kind>/<name>.png. Android gives
            // the file's real path, which can sit in a qualified folder such as drawable-hdpi or
            // end in another extension.
            return n.kind == "String" ? strings[n.name] : "res/" + n.kind.ToLowerInvariant() + "/" + n.name + ".png";
        }

        public string Resolve(string text) => text.StartsWith("@string/") ? strings[text.Substring(8)] : text;
        public XElement Layout(int id) => XDocument.Load(Path.Combine(dir, "layout", Name(id) + ".xml")).Root;
    }

    // What the framework and the device share.
    internal static class Droid
    {
        public static Looper Loop;
        public static ResourceTable Res;
        public static Application App;
        public static string DataDir;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<string> Toasts = new List<string>();
        public static AlertDialog Dialog;
        public static View Focused;
        public static string Camera;

        // Activities start after the current handler returns, as on Android.
        public static void Start(Intent intent, object requester, int requestCode)
        {
            Loop.Enqueue(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Requester = requester;
                activity.RequestCode = requestCode;
                Stack.Add(activity);
                activity.Create();
            });
        }

        // A finished activity started for a result hands it to the activity or fragment that asked.
        public static void Finish(Activity activity)
        {
            if (!Stack.Remove(activity) || activity.RequestCode < 0) return;
            // The result reaches the caller at once, inside Finish, on whatever thread called it.
            // On Android, it arrives later, when the caller comes back to the foreground.
            if (activity.Requester is Activity caller) caller.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            else if (activity.Requester is Android.Support.V4.App.Fragment fragment) fragment.OnActivityResult(activity.RequestCode, (int)activity.ResultCode, activity.ResultData);
        }
    }
}
