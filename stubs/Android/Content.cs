// Stand-in for Mono.Android's Android.Content (Context, Intent, receivers, ContentResolver),
// Android.Content.PM, Android.Content.Res, Android.OS, Android.Net (Uri), Android.Database
// (ICursor) and Android.Provider (MediaStore over the files of the phone's storage folder,
// Settings, DocumentsContract).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content
{
    /// <summary>Everything a context gives is answered by the phone (Android.StandIn.Phone).</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly ContentResolver resolver = new ContentResolver();

        internal static void ResetReceivers() { lock (receivers) receivers.Clear(); }

        internal static BroadcastReceiver[] ReceiversFor(string action)
        {
            lock (receivers) return receivers.Where(r => r.Value.Actions.Contains(action)).Select(r => r.Key).ToArray();
        }

        public ContentResolver ContentResolver => resolver;
        public Context ApplicationContext => Android.App.Application.Instance;
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public string PackageName => Phone.PackageName;

        public Java.IO.File[] GetExternalMediaDirs() => new[] { Folder("Android", "media", Phone.PackageName) };
        public Java.IO.File[] GetExternalCacheDirs() => new[] { Folder("Android", "data", Phone.PackageName, "cache") };

        static Java.IO.File Folder(params string[] parts)
        {
            string path = Path.Combine(new[] { Phone.RequireHome }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case NotificationService: return Android.App.NotificationManager.Instance;
                default: return null;
            }
        }

        /// <summary>Registers the receiver; for ACTION_BATTERY_CHANGED returns the sticky intent.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null) lock (receivers) receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            if (!filter.Actions.Contains(Intent.ActionBatteryChanged)) return null;
            var sticky = new Intent(Intent.ActionBatteryChanged);
            sticky.extras["level"] = Phone.BatteryLevel;
            sticky.extras["scale"] = 100;
            return sticky;
        }

        /// <summary>An intent naming an activity type starts that activity; any other is recorded
        /// as opened by another app ("opened: action data").</summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                // Android throws AndroidRuntimeException here; this stub throws
                // InvalidOperationException.
                if (!(this is Android.App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                    throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
                Type type = intent.Component;
                Phone.OnUi(() => Phone.Launch(type));
                return;
            }
            Phone.Record("opened: " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
        }
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";

        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        /// <summary>The activity (or receiver) type an explicit intent names.</summary>
        public Type Component { get; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { Actions.Add(action); }
        public void AddAction(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Put(string key, string value) { values[key] = value; }
        public void Put(string key, long value) { values[key] = value; }
        internal string GetAsString(string key) => values.TryGetValue(key, out object v) ? v?.ToString() : null;
    }

    /// <summary>Resolves content:// URIs of the MediaStore stand-in to files under the phone's home.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public string GetType(Android.Net.Uri url) => Android.Provider.MediaStoreHost.MimeType(url);
        /// <summary>
        /// where and selectionArgs are ignored, so the row named by the URI is always removed;
        /// ContentResolver applies the selection to decide which rows go.
        /// </summary>
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs) => Android.Provider.MediaStoreHost.Delete(url);
        public Stream OpenInputStream(Android.Net.Uri uri) => new FileStream(Android.Provider.MediaStoreHost.FileOf(uri), FileMode.Open, FileAccess.Read);
        public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(Android.Provider.MediaStoreHost.FileOf(uri), FileMode.Create, FileAccess.Write);
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => Android.Provider.MediaStoreHost.Insert(url, values);
        /// <summary>
        /// Only the projection is used; selection, its arguments and sortOrder are ignored, whereas
        /// ContentResolver filters and orders the rows with them.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Android.Provider.MediaStoreHost.Query(uri, projection);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration => new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.OfPhone();
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Android.OS.LocaleList Locales => new Android.OS.LocaleList(Java.Util.Locale.ForName(Phone.Locale));
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color) { DefaultColor = color; }
        public Android.Graphics.Color DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes
    {
        M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
    }

    public class Build
    {
        public static string Model => Phone.Model;
        public class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Sdk;
        }
    }

    public class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.RequireHome);
    }

    public sealed class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] locales;
        public LocaleList(params Java.Util.Locale[] list) { locales = list; }
        /// <summary>
        /// A negative index throws IndexOutOfRangeException in this stub; Android's LocaleList
        /// returns null for any index out of range.
        /// </summary>
        public Java.Util.Locale Get(int index) => index < locales.Length ? locales[index] : null;
        public int Size() => locales.Length;
    }
}

namespace Android.Net
{
    /// <summary>A URI as its text: scheme ':' scheme-specific part.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public abstract string Scheme { get; }
        public abstract string SchemeSpecificPart { get; }
        public abstract string Path { get; }
        public abstract string LastPathSegment { get; }

        sealed class StringUri : Uri
        {
            readonly string text;
            public StringUri(string text) { this.text = text; }

            int Colon => text.IndexOf(':') is int c && c > 0 && text.IndexOf('/') is int s && (s < 0 || c < s) ? c : -1;
            public override string Scheme => Colon < 0 ? null : text.Substring(0, Colon);
            public override string SchemeSpecificPart => StripFragment(text.Substring(Colon + 1));

            /// <summary>
            /// Returns the path as written, %-escapes included; Android's getPath decodes them.
            /// </summary>
            public override string Path
            {
                get
                {
                    string ssp = SchemeSpecificPart;
                    int q = ssp.IndexOf('?');
                    if (q >= 0) ssp = ssp.Substring(0, q);
                    if (ssp.StartsWith("//"))
                    {
                        int slash = ssp.IndexOf('/', 2);
                        return slash < 0 ? null : ssp.Substring(slash);
                    }
                    return Scheme == null || ssp.StartsWith("/") ? ssp : null;
                }
            }

            public override string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);

            static string StripFragment(string s) { int h = s.IndexOf('#'); return h < 0 ? s : s.Substring(0, h); }
            public override string ToString() => text;
            public override bool Equals(object obj) => obj is StringUri u && u.text == text;
            public override int GetHashCode() => text.GetHashCode();
        }
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject, IDisposable
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public interface IMediaColumns
        {
            public const string Title = "title";
            public const string Size = "_size";
            public const string DisplayName = "_display_name";
            public const string RelativePath = "relative_path";
        }

        public sealed class Downloads
        {
            public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/downloads");
        }

        public sealed class Images
        {
            public sealed class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); }
        }

        public sealed class Video
        {
            public sealed class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); }
        }
    }

    /// <summary>Target of `using static`: constants only, no nested types.</summary>
    public sealed class Settings
    {
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
    }

    /// <summary>Target of `using static`: no nested types.</summary>
    public class DocumentsContract
    {
        public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
    }

    /// <summary>The MediaStore table: one row per file under the phone's home, ids kept in
    /// &lt;home&gt;/.phone/media so that URIs stay valid when the phone restarts. Images and Video are
    /// the files under DCIM/Camera (owner_package_name null); inserted rows are owned by the app.</summary>
    internal static class MediaStoreHost
    {
        sealed class Row { public long Id; public string RelPath; public string Owner; }

        static readonly object gate = new object();
        static readonly List<Row> rows = new List<Row>();
        static long nextId = 1;

        static readonly string[] ImageExt = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" };
        static readonly string[] VideoExt = { ".mp4", ".3gp", ".mkv", ".webm", ".mov" };
        static readonly string[] Columns = { "_id", "_display_name", "_size", "datetaken", "owner_package_name", "relative_path", "title", "mime_type" };

        static string Home => Phone.RequireHome;
        static string Store => System.IO.Path.Combine(Home, ".phone", "media");

        internal static void Reset() { lock (gate) { rows.Clear(); nextId = 1; } }

        internal static void Load()
        {
            lock (gate)
            {
                Reset();
                if (!File.Exists(Store)) return;
                string[] lines = File.ReadAllLines(Store);
                nextId = long.Parse(lines[0]);
                foreach (string line in lines.Skip(1))
                {
                    string[] f = line.Split('\t');
                    rows.Add(new Row { Id = long.Parse(f[0]), RelPath = f[1], Owner = f[2].Length == 0 ? null : f[2] });
                }
            }
        }

        static void Save()
        {
            File.WriteAllLines(Store, new[] { nextId.ToString() }.Concat(rows.Select(r => r.Id + "\t" + r.RelPath + "\t" + r.Owner)));
        }

        static string FullPath(Row r) => System.IO.Path.Combine(Home, r.RelPath);

        static Row RowOf(Android.Net.Uri uri)
        {
            if (uri?.Scheme != "content" || !long.TryParse(uri.LastPathSegment, out long id)) return null;
            lock (gate) return rows.FirstOrDefault(r => r.Id == id);
        }

        internal static string FileOf(Android.Net.Uri uri) =>
            RowOf(uri) is Row r ? FullPath(r) : throw new FileNotFoundException("No content provider row for " + uri);

        internal static string MimeType(Android.Net.Uri uri)
        {
            Row r = RowOf(uri);
            if (r == null || !File.Exists(FullPath(r))) return null;
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(r.RelPath).TrimStart('.')) ?? "application/octet-stream";
        }

        internal static int Delete(Android.Net.Uri uri)
        {
            Row r = RowOf(uri);
            if (r == null) return 0;
            lock (gate) { rows.Remove(r); Save(); }
            if (File.Exists(FullPath(r))) File.Delete(FullPath(r));
            return 1;
        }

        /// <summary>A new file &lt;home&gt;/&lt;relative_path&gt;/&lt;_display_name&gt; (renamed "name (1).ext"
        /// when taken, as MediaStore does) owned by the app.</summary>
        internal static Android.Net.Uri Insert(Android.Net.Uri collection, Android.Content.ContentValues values)
        {
            string rel = (values.GetAsString("relative_path") ?? "Download").Trim('/');
            string name = values.GetAsString("_display_name") ?? values.GetAsString("title") ?? "file";
            Directory.CreateDirectory(System.IO.Path.Combine(Home, rel));
            string stem = System.IO.Path.GetFileNameWithoutExtension(name), ext = System.IO.Path.GetExtension(name);
            lock (gate)
            {
                for (int n = 1; File.Exists(System.IO.Path.Combine(Home, rel, name)) || rows.Any(r => r.RelPath == rel + "/" + name); n++)
                    name = stem + " (" + n + ")" + ext;
                File.WriteAllBytes(System.IO.Path.Combine(Home, rel, name), new byte[0]);
                var row = new Row { Id = nextId++, RelPath = rel + "/" + name, Owner = Phone.PackageName };
                rows.Add(row);
                Save();
                return Android.Net.Uri.Parse(collection.ToString().TrimEnd('/') + "/" + row.Id);
            }
        }

        internal static Android.Database.ICursor Query(Android.Net.Uri collection, string[] projection)
        {
            string text = collection.ToString();
            string[] exts = text.Contains("/images/") ? ImageExt : text.Contains("/video/") ? VideoExt : null;
            var found = new List<Row>();
            lock (gate)
            {
                if (exts != null)
                {
                    // Pick up new camera files, forget camera rows whose file is gone.
                    string camera = System.IO.Path.Combine(Home, "DCIM", "Camera");
                    bool changed = rows.RemoveAll(r => r.Owner == null && !File.Exists(FullPath(r))) > 0;
                    if (Directory.Exists(camera))
                        foreach (string file in Directory.GetFiles(camera).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            string rel = System.IO.Path.GetRelativePath(Home, file).Replace('\\', '/');
                            if (rows.Any(r => r.RelPath == rel)) continue;
                            rows.Add(new Row { Id = nextId++, RelPath = rel, Owner = null });
                            changed = true;
                        }
                    if (changed) Save();
                    // Only files under DCIM/Camera count as images or videos here; MediaStore
                    // indexes media throughout shared storage.
                    found.AddRange(rows.Where(r => r.RelPath.StartsWith("DCIM/Camera/") && exts.Contains(System.IO.Path.GetExtension(r.RelPath).ToLowerInvariant())));
                }
                else if (text.Contains("/downloads"))
                    found.AddRange(rows.Where(r => r.RelPath.StartsWith("Download/")));
            }
            string[] cols = projection ?? Columns;
            var table = new List<string[]>();
            foreach (Row r in found)
            {
                var file = new FileInfo(FullPath(r));
                if (!file.Exists) continue;
                var all = new Dictionary<string, string>
                {
                    ["_id"] = r.Id.ToString(), ["_display_name"] = file.Name, ["_size"] = file.Length.ToString(),
                    ["datetaken"] = new DateTimeOffset(file.LastWriteTimeUtc).ToUnixTimeMilliseconds().ToString(),
                    ["owner_package_name"] = r.Owner, ["relative_path"] = System.IO.Path.GetDirectoryName(r.RelPath).Replace('\\', '/') + "/",
                    ["title"] = System.IO.Path.GetFileNameWithoutExtension(file.Name), ["mime_type"] = MimeType(Android.Net.Uri.Parse("content://media/external/file/" + r.Id)),
                };
                table.Add(cols.Select(c => all.TryGetValue(c, out string v) ? v : null).ToArray());
            }
            return new Cursor(cols, table);
        }

        sealed class Cursor : Java.Lang.Object, Android.Database.ICursor
        {
            readonly string[] columns;
            readonly List<string[]> table;
            int position = -1;
            public Cursor(string[] columns, List<string[]> table) { this.columns = columns; this.table = table; }
            public int Count => table.Count;
            public bool MoveToNext() { if (position < table.Count) position++; return position < table.Count; }
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
            public string GetString(int columnIndex) => table[position][columnIndex];
            public void Close() { }
        }
    }
}
