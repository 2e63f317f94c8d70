// Stand-in for the AndroidX bindings: Core (ContextCompat, ActivityCompat, NotificationCompat) and
// Work (WorkManager, periodic work requests, Worker). Permission prompts and work runs are the
// phone's (Android.StandIn.Phone); periodic work runs on background threads, once at enqueue and
// then every interval.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Phone.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>Granted permissions and those this SDK level lacks (refused) answer at once;
        /// otherwise the system prompt (Allow / Deny) is shown and its answer reaches OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            string[] missing = permissions.Where(p => !Phone.IsGranted(p) && Phone.Exists(p)).ToArray();
            Android.Content.PM.Permission[] Results() => permissions.Select(p => Phone.IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            if (missing.Length == 0)
            {
                Phone.Post(() => activity.PerformRequestPermissionsResult(requestCode, permissions, Results()));
                return;
            }
            activity.PauseForResult();
            Phone.SystemPrompt("Allow access: " + string.Join(", ", missing.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?",
                "Allow", () =>
                {
                    foreach (string p in missing) Phone.SetGranted(p, true);
                    activity.PerformRequestPermissionsResult(requestCode, permissions, Results());
                    activity.ResumeAfterResult();
                },
                "Deny", () =>
                {
                    activity.PerformRequestPermissionsResult(requestCode, permissions, Results());
                    activity.ResumeAfterResult();
                });
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification n = new Android.App.Notification();
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetColor(int argb) { n.Color = argb; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Android.App.Notification Build() => n;
        }
    }
}

namespace AndroidX.Work
{
    public sealed class Configuration : Java.Lang.Object
    {
        Configuration() { }
        public sealed class Builder : Java.Lang.Object
        {
            public Configuration Build() => new Configuration();
        }
    }

    public enum BackoffPolicy { Exponential, Linear }
    public enum ExistingPeriodicWorkPolicy { Replace, Keep }

    public sealed class Constraints : Java.Lang.Object
    {
        public static Constraints None { get; } = new Constraints();
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(IEnumerable<string> tags) { Tags = tags.ToList(); }
        public IList<string> Tags { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context context, WorkerParameters workerParams) { ApplicationContext = context; }
        public Context ApplicationContext { get; }

        internal virtual Result Run() => throw new NotSupportedException("Only Worker subclasses are run");

        public abstract class Result : Java.Lang.Object
        {
            sealed class Outcome : Result { public Outcome(string name) { Name = name; } }
            internal string Name { get; private set; }
            public static Result InvokeSuccess() => new Outcome("Success");
            public static Result InvokeFailure() => new Outcome("Failure");
            public static Result InvokeRetry() => new Outcome("Retry");
            public override string ToString() => Name;
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
        public abstract Result DoWork();
        internal override Result Run() => DoWork();
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType;
        internal List<string> Tags = new List<string>();
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        internal TimeSpan Interval;

        public sealed class Builder : Java.Lang.Object
        {
            readonly PeriodicWorkRequest request = new PeriodicWorkRequest();

            /// <summary>The interval is at least 15 minutes, as WorkManager clamps it.</summary>
            public static Builder From<TWorker>(long repeatInterval, Java.Util.Concurrent.TimeUnit unit) where TWorker : ListenableWorker
            {
                var b = new Builder();
                b.request.WorkerType = typeof(TWorker);
                b.request.Interval = TimeSpan.FromMilliseconds(Math.Max(unit.ToMillis(repeatInterval), 15 * 60000));
                return b;
            }

            /// <summary>
            /// Backoff and constraints are dropped in this stub, so work runs every interval
            /// whatever the device state; WorkManager applies both, holding work until constraints
            /// hold and retrying after the backoff delay.
            /// </summary>
            public Builder SetBackoffCriteria(BackoffPolicy policy, TimeSpan delay) => this;
            public Builder SetConstraints(Constraints constraints) => this;
            public Builder AddTag(string tag) { request.Tags.Add(tag); return this; }
            public PeriodicWorkRequest Build() => request;
        }
    }

    public class WorkManager : Java.Lang.Object
    {
        static readonly object gate = new object();
        static readonly WorkManager instance = new WorkManager();
        static bool initialized;
        static Timer timer;
        static readonly object running = new object();

        /// <summary>Host side: the enqueued unique periodic work, or null.</summary>
        internal static PeriodicWorkRequest Enqueued { get; private set; }
        static string enqueuedName;

        WorkManager() { }

        internal static void ResetProcess()
        {
            lock (gate) { initialized = false; Stop(); }
        }

        static void Stop()
        {
            timer?.Dispose();
            timer = null;
            Enqueued = null;
            enqueuedName = null;
        }

        public static void Initialize(Context context, Configuration configuration)
        {
            lock (gate)
            {
                if (initialized)
                    throw new Java.Lang.IllegalStateException("WorkManager is already initialized.  Did you try to initialize it manually without disabling WorkManagerInitializer?");
                initialized = true;
            }
        }

        public static WorkManager GetInstance(Context context) => instance;

        public void CancelAllWorkByTag(string tag)
        {
            lock (gate) if (Enqueued != null && Enqueued.Tags.Contains(tag)) Stop();
        }

        /// <summary>Runs the work on a background thread now and then every interval.</summary>
        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest work)
        {
            lock (gate)
            {
                if (Enqueued != null && enqueuedName == uniqueWorkName && existingPeriodicWorkPolicy == ExistingPeriodicWorkPolicy.Keep) return;
                Stop();
                Enqueued = work;
                enqueuedName = uniqueWorkName;
                timer = new Timer(_ => RunOnce(work), null, TimeSpan.Zero, work.Interval);
            }
        }

        static void RunOnce(PeriodicWorkRequest work)
        {
            lock (running)
            {
                lock (gate) if (Enqueued != work) return;
                string name = work.WorkerType.Name;
                Phone.Record("work started: " + name);
                try
                {
                    var worker = (ListenableWorker)Activator.CreateInstance(work.WorkerType, Android.App.Application.Instance, new WorkerParameters(work.Tags));
                    // The result is only recorded here and the next run waits for the timer;
                    // WorkManager would reschedule a Retry result after the backoff delay.
                    Phone.Record("work ended: " + name + " " + worker.Run());
                }
                catch (Exception e)
                {
                    Phone.Record("work ended: " + name + " Failure (" + (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message + ")");
                }
            }
        }

        internal static bool RunNow()
        {
            PeriodicWorkRequest work;
            lock (gate) work = Enqueued;
            if (work == null) return false;
            var thread = new Thread(() => RunOnce(work)) { IsBackground = true, Name = "WorkManager" };
            thread.Start();
            thread.Join();
            return true;
        }
    }
}

namespace AndroidX.Work.Impl.Utils.Futures
{
    /// <summary>A future whose value is set later.</summary>
    public sealed class SettableFuture : Java.Lang.Object
    {
        readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object> source = new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>();
        SettableFuture() { }
        public static SettableFuture Create() => new SettableFuture();
        public bool Set(Java.Lang.Object value) => source.TrySetResult(value);
        public Java.Lang.Object Get() => source.Task.Result;
    }
}
