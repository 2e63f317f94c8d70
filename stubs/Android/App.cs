// Stand-in for Mono.Android's Android.App (Activity, Application, AlertDialog, notifications,
// attributes) and the root namespace Android (Manifest.Permission, Resource). Activities keep a
// real window (content view), lifecycle state and requests; the host behaviour sits in
// Android.StandIn.Phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string RequestIgnoreBatteryOptimizations = "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
            public const string Camera = "android.permission.CAMERA";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
        }
    }

    /// <summary>The platform's own resource ids.</summary>
    public sealed class Resource
    {
        public sealed class Id { public const int Text1 = 16908308; }
        public sealed class Style { public const int ThemeBlackNoTitleBarFullscreen = 16973831; }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    /// <summary>The application context: one per process.</summary>
    public class Application : ContextWrapper
    {
        internal static readonly Application Instance = new Application();
    }

    /// <summary>An activity with a window (its content view) and a lifecycle that the host drives.</summary>
    public class Activity : Android.Views.ContextThemeWrapper
    {
        readonly Android.Widget.FrameLayout window;

        public Activity() { window = new Android.Widget.FrameLayout(this); }

        /// <summary>Host side: the view the activity shows.</summary>
        public Android.Views.View ContentView => window.ChildCount > 0 ? window.GetChildAt(0) : null;
        public bool IsResumed { get; private set; }
        public bool IsFinishing { get; private set; }

        public Application Application => Application.Instance;
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.PhoneWindowManager();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        // Host side: the lifecycle calls, as Android makes them.
        public void PerformCreate(Android.OS.Bundle savedInstanceState) { Phone.AsUi(() => OnCreate(savedInstanceState)); }
        public void PerformResume() { IsResumed = true; Phone.AsUi(OnResume); }
        public void PerformPause() { IsResumed = false; Phone.AsUi(OnPause); }
        public void PerformDestroy() { IsFinishing = true; Phone.AsUi(OnDestroy); }
        public void PerformBackPressed() { Phone.AsUi(OnBackPressed); }
        public void PerformRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { Phone.AsUi(() => OnRequestPermissionsResult(requestCode, permissions, grantResults)); }
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) { Phone.AsUi(() => OnActivityResult(requestCode, resultCode, data)); }

        // A post from an activity of an ended process (an earlier Reset) is dropped: that process is gone.
        readonly int process = Phone.Process;
        public void RunOnUiThread(Action action) { if (process == Phone.Process) Phone.OnUi(action); }

        public void SetContentView(int layoutResID) { SetContentView(new Android.Views.LayoutInflater(this).Inflate(layoutResID, null, false)); }

        public void SetContentView(Android.Views.View view)
        {
            window.RemoveAllViews();
            window.AddView(view);
        }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Phone.Post(() => Phone.Finish(this));
        }

        public void FinishAffinity() { IsFinishing = true; Phone.Post(Phone.FinishAll); }

        /// <summary>
        /// nonRoot is ignored and true always comes back without moving anything; Android returns
        /// false when nonRoot is false and this activity is not the root of its task.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Record("moved to back: " + GetType().Name);
            return true;
        }

        /// <summary>The battery-optimisation request shows a system prompt; the folder chooser waits for
        /// Phone.Pick. The activity is paused while either is open and resumed after the answer.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations)
            {
                string title = "Let app always run in background?";
                foreach (var d in Phone.Dialogs) if (d.IsSystem && d.Title == title) return; // one prompt at a time
                PauseForResult();
                Phone.SystemPrompt(title,
                    "Allow", () => DeliverResult(requestCode, Result.Ok, null),
                    "Deny", () => DeliverResult(requestCode, Result.Canceled, null));
            }
            else if (intent.Action == Intent.ActionOpenDocumentTree)
            {
                PauseForResult();
                Phone.AwaitPick("folder", path => Phone.Post(() => DeliverResult(requestCode,
                    path == null ? Result.Canceled : Result.Ok,
                    path == null ? null : new Intent { Data = Android.Net.Uri.Parse("file://" + path) })));
            }
            else
            {
                // Other intents launch nothing and get Canceled at once; Android would start the
                // matching activity and deliver its result only when it finishes.
                Phone.Record("opened: " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
                Phone.Post(() => DeliverResult(requestCode, Result.Canceled, null));
            }
        }

        bool pausedForResult;

        internal void PauseForResult()
        {
            if (!IsResumed) return;
            pausedForResult = true;
            PerformPause();
        }

        internal void ResumeAfterResult()
        {
            if (!pausedForResult || IsFinishing) return;
            foreach (var d in Phone.Dialogs) if (d.IsSystem) return;
            if (Phone.PendingPick != null || Phone.PendingScan) return;
            pausedForResult = false;
            PerformResume();
        }

        void DeliverResult(int requestCode, Result result, Intent data)
        {
            OnActivityResult(requestCode, result, data);
            ResumeAfterResult();
        }
    }

    public class Dialog : Java.Lang.Object { }

    /// <summary>A dialog with title, message and up to two buttons; Show puts it on the phone's screen.</summary>
    public class AlertDialog : Dialog
    {
        internal readonly PhoneDialog shown = new PhoneDialog();

        public class Builder : Java.Lang.Object
        {
            string title, message;
            EventHandler<DialogClickEventArgs> positive, negative;
            string positiveText, negativeText;

            public Builder(Context context) { }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positiveText = text; positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { negativeText = text; negative = handler; return this; }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                dialog.shown.Title = title;
                dialog.shown.Message = message;
                if (negativeText != null) dialog.shown.buttons.Add(new KeyValuePair<string, Action>(negativeText, Handler(dialog, negative, -2)));
                if (positiveText != null) dialog.shown.buttons.Add(new KeyValuePair<string, Action>(positiveText, Handler(dialog, positive, -1)));
                Phone.ShowDialog(dialog.shown);
                return dialog;
            }

            static Action Handler(AlertDialog dialog, EventHandler<DialogClickEventArgs> h, int which) =>
                h == null ? null : () => h(dialog, new DialogClickEventArgs(which));
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Color { get; internal set; }
        public bool AutoCancel { get; internal set; }
    }

    /// <summary>Posts notifications to the phone's event log.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance = new NotificationManager();
        readonly HashSet<string> channels = new HashSet<string>();

        /// <summary>
        /// Only the id is kept; Android also stores name and importance and updates the name when
        /// an existing id is created again.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels.Add(channel.Id); }

        public void Notify(int id, Notification notification)
        {
            // The id is not used: each call adds a log entry, whereas Android replaces a shown
            // notification that has the same id.
            bool known;
            lock (channels) known = notification.ChannelId != null && channels.Contains(notification.ChannelId);
            if (Phone.Sdk >= 26 && !known)
                Phone.Record("notification not posted (no channel " + notification.ChannelId + ")");
            else
                Phone.Record("notification: " + notification.Title + ": " + notification.Text);
        }
    }
}
