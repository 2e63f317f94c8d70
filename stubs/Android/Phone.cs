// Stand-in for the phone that hosts the app: its settings, storage, permission store, UI thread,
// screen (activities, content view, dialogs, system prompts), pickers, camera and event log.
// Android.StandIn.Phone is the host-side API; the device program (stubs/Device) and the tests
// drive it, the app never calls it. All of it is process-wide; Reset() clears it between tests.
//
//   Settings (set before Start):   PackageName, Locale ("en_US"), Sdk (33), BatteryLevel (100),
//                                  DisplayWidth/DisplayHeight (1080x2000), Model ("Stand-in phone")
//   Start(home)                    the phone's storage is folder `home`; loads the permission store
//                                  and MediaStore rows kept there; the calling thread is the UI thread;
//                                  the .NET culture becomes the Locale's
//   Reset()                        forgets all process-wide state (WorkManager, AppCenter, queue, ...);
//                                  a new app process: posts from the activities of earlier ones are dropped
//   IsGranted(p) / SetGranted(p,b) permission store (file <home>/.phone/permissions); a permission
//                                  that this SDK level lacks (Exists(p)) is never granted
//   Post(a) / RunUntilIdle(ms)     UI queue: RunOnUiThread posts, RunUntilIdle runs it (optionally
//                                  waiting until nothing is posted for ms), returns actions run
//   Launch(type)                   creates an activity, runs OnCreate, OnResume; returns it
//   Quit()                         finishes every activity (OnPause, OnDestroy)
//   Broadcast(type, action)        creates a (manifest) BroadcastReceiver and delivers the intent to it
//   SendBroadcast(action)          delivers the intent to the receivers registered at run time
//   CurrentActivity, ContentView   the activity in front and its content view
//   Dialogs, PressDialogButton(c)  open dialogs (top last); pressing runs its handler on the queue
//   Back()                         the back key: cancels a chooser, scanner or dialog, else OnBackPressed
//   PendingPick ("file"/"folder"/null), Pick(path)    answers the file picker / folder chooser
//   PendingScan, Camera(text)      answers the QR scanner (null text = cancelled)
//   Finished, Crash                app finished (FinishAffinity, back from the last activity);
//                                  the exception that ended a UI action (the app "crashed"), if any
//   IsUiThread                     whether the calling thread is the UI thread
//   DrainEvents()                  what happened since last time, one line each: "started: <Activity>",
//                                  "opened: <action> <data>", "notification: <title>: <text>",
//                                  "work started: <Worker>", "work ended: <Worker> <Success|Failure|Retry>",
//                                  "moved to back: <Activity>", "app finished", "crashed: <exception>"
//   WorkEnqueued, RunWorkNow()     the enqueued periodic work; run it now and wait
//   ResourceName(id)               "drawable/name", "layout/name", "id/name" of an app resource id
//   Record(line)                   adds a line to the event log
// Views (host side): ViewGroup.Children, TextView.Text/TextColor, CompoundButton.Checked,
// ImageView.ImageResource, View.BackgroundResource/Id/IsShown/Enabled, ListView.Rows;
// View.PerformClick/PerformLongClick and AdapterView.PerformItemClick(n) act as a user's tap
// (nothing on a disabled or invisible view); Activity.Perform* lifecycle calls, Activity.ContentView.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Android.StandIn
{
    /// <summary>A dialog on screen: an app's AlertDialog or a system prompt.</summary>
    public sealed class PhoneDialog
    {
        internal readonly List<KeyValuePair<string, Action>> buttons = new List<KeyValuePair<string, Action>>();
        internal Action onBack;
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public bool IsSystem { get; internal set; }
        public IReadOnlyList<string> Buttons => buttons.Select(b => b.Key).ToList();
    }

    public static class Phone
    {
        public static readonly string[] NormalPermissions =
        {
            "android.permission.INTERNET", "android.permission.RECEIVE_BOOT_COMPLETED",
            "android.permission.FOREGROUND_SERVICE", "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS",
        };

        public static string Home { get; private set; }
        public static string PackageName { get; set; }
        public static string Locale { get; set; }
        public static int Sdk { get; set; }
        public static int BatteryLevel { get; set; }
        public static int DisplayWidth { get; set; }
        public static int DisplayHeight { get; set; }
        public static string Model { get; set; }

        static readonly object gate = new object();
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static readonly List<Android.App.Activity> activities = new List<Android.App.Activity>();
        static readonly List<PhoneDialog> dialogs = new List<PhoneDialog>();
        static readonly List<string> events = new List<string>();
        static HashSet<string> granted = new HashSet<string>();
        static Thread uiThread;
        static Action<string> pickAnswer;
        static Action<string> scanAnswer;

        /// <summary>Counts the app's processes: each Reset starts a new one.</summary>
        internal static int Process;

        static Phone() { Reset(); }

        /// <summary>Forgets all process-wide state and sets the defaults again.</summary>
        public static void Reset()
        {
            lock (gate)
            {
                Process++;
                Home = null; PackageName = "de.norrilin.welsalor"; Locale = "en_US"; Sdk = 33; BatteryLevel = 100;
                DisplayWidth = 1080; DisplayHeight = 2000; Model = "Stand-in phone";
                while (queue.TryDequeue(out _)) { }
                activities.Clear(); dialogs.Clear(); events.Clear();
                granted = new HashSet<string>(NormalPermissions);
                pickAnswer = null; PendingPick = null; scanAnswer = null;
                Finished = false; Crash = null; uiThread = Thread.CurrentThread;
            }
            Android.App.NotificationManager.Instance = new Android.App.NotificationManager();
            AndroidX.Work.WorkManager.ResetProcess();
            Microsoft.AppCenter.AppCenter.ResetProcess();
            Android.Provider.MediaStoreHost.Reset();
            Android.Content.Context.ResetReceivers();
        }

        /// <summary>Makes `home` the phone's storage; the calling thread becomes the UI thread. The
        /// app's .NET culture follows the phone's Locale, as the runtime on a phone sets it.</summary>
        public static void Start(string home)
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture =
                new System.Globalization.CultureInfo(Locale.Replace('_', '-'));
            Home = Path.GetFullPath(home);
            Directory.CreateDirectory(Path.Combine(Home, ".phone"));
            uiThread = Thread.CurrentThread;
            string file = PermissionFile;
            lock (gate)
                granted = File.Exists(file) ? new HashSet<string>(File.ReadAllLines(file).Where(l => l.Length > 0)) : new HashSet<string>(NormalPermissions);
            Android.Provider.MediaStoreHost.Load();
        }

        static string PermissionFile => Path.Combine(Home, ".phone", "permissions");
        internal static string RequireHome => Home ?? throw new InvalidOperationException("Phone.Start(home) was not called");

        // ---- permissions ----

        /// <summary>Whether the permission exists at this SDK level (FOREGROUND_SERVICE came with API 28).</summary>
        public static bool Exists(string permission) => permission != "android.permission.FOREGROUND_SERVICE" || Sdk >= 28;

        public static bool IsGranted(string permission) { lock (gate) return Exists(permission) && granted.Contains(permission); }

        public static void SetGranted(string permission, bool isGranted)
        {
            lock (gate)
            {
                if (isGranted) granted.Add(permission); else granted.Remove(permission);
                if (Home != null) File.WriteAllLines(PermissionFile, granted.OrderBy(p => p));
            }
        }

        // ---- UI thread ----

        public static bool IsUiThread => Thread.CurrentThread == uiThread;

        public static void Post(Action action) { queue.Enqueue(action); posted.Set(); }

        /// <summary>Runs the action now on the UI thread, else posts it.</summary>
        internal static void OnUi(Action action) { if (IsUiThread) AsUi(action); else Post(action); }

        /// <summary>Runs code as the UI thread does: an await inside it continues on the UI queue.</summary>
        internal static void AsUi(Action action)
        {
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UiContext.Instance);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(before); }
        }

        sealed class UiContext : SynchronizationContext
        {
            internal static readonly UiContext Instance = new UiContext();
            public override void Post(SendOrPostCallback d, object state) { Phone.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Phone.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Runs the UI queue until it is empty; with settleMs > 0 until nothing more was
        /// posted for that long. The calling thread is the UI thread. Returns the actions run.</summary>
        public static int RunUntilIdle(int settleMs = 0)
        {
            uiThread = Thread.CurrentThread;
            int count = 0;
            while (true)
            {
                while (queue.TryDequeue(out Action a)) { Run(a); count++; }
                if (settleMs <= 0 || !posted.WaitOne(settleMs)) return count;
            }
        }

        static void Run(Action action)
        {
            try { AsUi(action); }
            catch (Exception e)
            {
                // An uncaught exception on the UI thread ends the app, as on a phone.
                lock (gate) { Crash = e; Finished = true; }
                Record("crashed: " + e.GetType().Name + ": " + e.Message);
            }
        }

        public static Exception Crash { get; private set; }
        public static bool Finished { get; private set; }

        // ---- activities ----

        public static Android.App.Activity CurrentActivity { get { lock (gate) return activities.LastOrDefault(); } }
        public static Android.Views.View ContentView => CurrentActivity?.ContentView;

        /// <summary>Creates the activity and runs OnCreate and OnResume, as Android starts it.</summary>
        public static Android.App.Activity Launch(Type activityType)
        {
            var activity = (Android.App.Activity)Activator.CreateInstance(activityType, true);
            Android.App.Activity previous = CurrentActivity;
            lock (gate) { activities.Add(activity); Finished = false; }
            if (previous != null && previous.IsResumed) previous.PerformPause();
            Record("started: " + activityType.Name);
            activity.PerformCreate(null);
            if (!activity.IsFinishing && CurrentActivity == activity) activity.PerformResume();
            return activity;
        }

        internal static void Finish(Android.App.Activity activity)
        {
            bool wasTop;
            lock (gate)
            {
                wasTop = activities.LastOrDefault() == activity;
                if (!activities.Remove(activity)) return;
                if (activities.Count == 0) Finished = true;
            }
            if (activity.IsResumed) activity.PerformPause();
            activity.PerformDestroy();
            Android.App.Activity top = CurrentActivity;
            if (wasTop && top != null && !top.IsResumed) top.PerformResume();
            if (top == null) Record("app finished");
        }

        internal static void FinishAll()
        {
            Android.App.Activity[] all;
            lock (gate) all = activities.ToArray();
            for (int i = all.Length - 1; i >= 0; i--) Finish(all[i]);
            lock (gate) Finished = true;
        }

        /// <summary>Finishes every activity (OnPause, OnDestroy), as when the app is closed.</summary>
        public static void Quit() { FinishAll(); }

        /// <summary>Delivers a broadcast to the receivers the app registered at run time for it.</summary>
        public static int SendBroadcast(string action)
        {
            Android.Content.BroadcastReceiver[] receivers = Android.Content.Context.ReceiversFor(action);
            foreach (var r in receivers) AsUi(() => r.OnReceive(Android.App.Application.Instance, new Android.Content.Intent(action)));
            return receivers.Length;
        }

        /// <summary>Delivers a broadcast to a new receiver of the given type (a manifest receiver).</summary>
        public static void Broadcast(Type receiverType, string action)
        {
            var receiver = (Android.Content.BroadcastReceiver)Activator.CreateInstance(receiverType, true);
            AsUi(() => receiver.OnReceive(Android.App.Application.Instance, new Android.Content.Intent(action)));
        }

        // ---- dialogs ----

        public static IReadOnlyList<PhoneDialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }

        internal static void ShowDialog(PhoneDialog dialog) { lock (gate) dialogs.Add(dialog); }

        internal static void CloseDialog(PhoneDialog dialog) { lock (gate) dialogs.Remove(dialog); }

        /// <summary>Presses the button with that caption on the top-most dialog that has one: the
        /// dialog closes and the handler runs on the UI queue. False if there is no such button.</summary>
        public static bool PressDialogButton(string caption)
        {
            PhoneDialog dialog;
            lock (gate) dialog = dialogs.LastOrDefault(d => d.buttons.Any(b => b.Key == caption));
            if (dialog == null) return false;
            CloseDialog(dialog);
            Action handler = dialog.buttons.First(b => b.Key == caption).Value;
            if (handler != null) Post(handler);
            return true;
        }

        internal static void SystemPrompt(string title, string allow, Action onAllow, string deny, Action onDeny)
        {
            var d = new PhoneDialog { Title = title, IsSystem = true, onBack = onDeny };
            d.buttons.Add(new KeyValuePair<string, Action>(allow, onAllow));
            d.buttons.Add(new KeyValuePair<string, Action>(deny, onDeny));
            ShowDialog(d);
        }

        /// <summary>The back key: answers an open chooser or scanner with "cancelled", closes the
        /// top dialog, or else raises OnBackPressed on the activity in front.</summary>
        public static void Back()
        {
            if (PendingPick != null) { Pick(null); return; }
            if (PendingScan) { Camera(null); return; }
            PhoneDialog top;
            lock (gate) top = dialogs.LastOrDefault();
            if (top != null)
            {
                CloseDialog(top);
                if (top.onBack != null) Post(top.onBack);
                return;
            }
            Android.App.Activity a = CurrentActivity;
            if (a != null) Post(a.PerformBackPressed);
        }

        // ---- file picker, folder chooser, camera ----

        public static string PendingPick { get; private set; }
        public static bool PendingScan { get { lock (gate) return scanAnswer != null; } }

        internal static void AwaitPick(string kind, Action<string> answer) { lock (gate) { PendingPick = kind; pickAnswer = answer; } }

        /// <summary>Answers the open file picker or folder chooser with a path, or null (cancelled).</summary>
        public static bool Pick(string path)
        {
            Action<string> answer;
            lock (gate) { answer = pickAnswer; pickAnswer = null; PendingPick = null; }
            answer?.Invoke(path == null ? null : Path.GetFullPath(path));
            return answer != null;
        }

        internal static void AwaitScan(Action<string> answer) { lock (gate) scanAnswer = answer; }

        /// <summary>The open QR scanner sees a code holding text; null cancels the scan.</summary>
        public static bool Camera(string text)
        {
            Action<string> answer;
            lock (gate) { answer = scanAnswer; scanAnswer = null; }
            answer?.Invoke(text);
            return answer != null;
        }

        // ---- events ----

        public static void Record(string line) { lock (gate) events.Add(line); }

        public static List<string> DrainEvents()
        {
            lock (gate) { var list = events.ToList(); events.Clear(); return list; }
        }

        // ---- background work ----

        public static bool WorkEnqueued => AndroidX.Work.WorkManager.Enqueued != null;

        /// <summary>Runs the enqueued periodic work now on a background thread and waits for its end.</summary>
        public static bool RunWorkNow() => AndroidX.Work.WorkManager.RunNow();

        // ---- resources ----

        /// <summary>"drawable/name", "layout/name" or "id/name" of an app resource id, or null.</summary>
        public static string ResourceName(int id) => Android.Views.AppResources.NameOf(id);
    }
}
