// Stand-in for the phone that runs the app: its launcher (starts the manifest's launcher activity, or
// delivers BOOT_COMPLETED to the manifest's receivers), its screen (printed as text) and the user's
// touches and keys (commands on standard input). The platform behaviour itself is
// Android.StandIn.Phone's; this program drives it as a user and the system do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace StandIn.Device
{
    /// <summary>The phone's settings, from the command line.</summary>
    public sealed class DeviceOptions
    {
        public string Home;
        public string Locale = "en_US";
        public int Sdk = 33;
        public int Battery = 100;
        public bool Boot;

        public const string Usage = "usage: Device --home DIR [--locale de_DE] [--sdk 33] [--battery 80] [--boot]";

        public static DeviceOptions Parse(string[] args)
        {
            var o = new DeviceOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--home": o.Home = Next(); break;
                    case "--locale": o.Locale = Next(); break;
                    case "--sdk": o.Sdk = int.Parse(Next()); break;
                    case "--battery": o.Battery = int.Parse(Next()); break;
                    case "--boot": o.Boot = true; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (o.Home == null) throw new ArgumentException("--home is required");
            return o;
        }
    }

    /// <summary>The phone: Start() starts the app, Execute() runs one command and prints the screen,
    /// Quit() pauses and destroys the activity. Ended tells that the app has finished or crashed.</summary>
    public sealed class Device
    {
        const int SettleMs = 150;
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        readonly DeviceOptions options;
        readonly TextWriter output;

        public Device(DeviceOptions options, TextWriter output) { this.options = options; this.output = output; }

        public bool Ended { get; private set; }
        /// <summary>0, or 1 when the app crashed.</summary>
        public int ExitCode { get; private set; }

        public static int Main(string[] args)
        {
            DeviceOptions o;
            try { o = DeviceOptions.Parse(args); }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(DeviceOptions.Usage);
                return 2;
            }
            var device = new Device(o, Console.Out);
            device.Start();
            string line;
            while (!device.Ended && (line = Console.ReadLine()) != null) device.Execute(line);
            if (!device.Ended) device.Quit();
            return device.ExitCode;
        }

        /// <summary>Boots the phone with a fresh process and starts the app as the launcher (or, with
        /// Boot, as a restart) does. Returns the screen.</summary>
        public string Start()
        {
            Phone.Reset();
            Phone.Locale = options.Locale;
            Phone.Sdk = options.Sdk;
            Phone.BatteryLevel = options.Battery;
            Phone.Start(options.Home);
            SynchronizationContext.SetSynchronizationContext(new UiContext());

            Assembly app = Assembly.Load("Welsalor");
            string file = new[] { AppContext.BaseDirectory, Path.GetDirectoryName(app.Location) }
                .Select(d => Path.Combine(d, "Properties", "AndroidManifest.xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("Properties/AndroidManifest.xml not found next to the app");
            XElement manifest = XDocument.Load(file).Root;
            string package = (string)manifest.Attribute("package");
            Phone.PackageName = package;
            XElement application = manifest.Element("application");
            Type TypeOf(XElement component)
            {
                string name = (string)component.Attribute(A + "name");
                if (name.StartsWith(".")) name = package + name;
                return app.GetType(name, true);
            }
            bool Has(XElement component, string kind, string value) =>
                component.Elements("intent-filter").Elements(kind).Any(e => (string)e.Attribute(A + "name") == value);

            if (options.Boot)
            {
                // Every receiver whose intent filter names BOOT_COMPLETED gets the broadcast here,
                // without reading the manifest's uses-permission entries, whereas Android delivers
                // this broadcast only to apps that hold the RECEIVE_BOOT_COMPLETED permission.
                foreach (XElement receiver in application.Elements("receiver").Where(r => Has(r, "action", "android.intent.action.BOOT_COMPLETED")))
                {
                    Type type = TypeOf(receiver);
                    Phone.Post(() => Phone.Broadcast(type, "android.intent.action.BOOT_COMPLETED"));
                }
            }
            else
            {
                XElement launcher = application.Elements("activity")
                    .FirstOrDefault(a => Has(a, "action", "android.intent.action.MAIN") && Has(a, "category", "android.intent.category.LAUNCHER"))
                    ?? throw new InvalidOperationException("the manifest has no MAIN/LAUNCHER activity");
                Type type = TypeOf(launcher);
                Phone.Post(() => Phone.Launch(type));
            }
            return Finish("$ start" + (options.Boot ? " (boot)" : ""), null);
        }

        /// <summary>Runs one command line, waits until the UI queue is idle and prints the screen.</summary>
        public string Execute(string commandLine)
        {
            string line = (commandLine ?? "").Trim();
            if (line.Length == 0 || Ended) return "";
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (command == "quit") return Quit();
            string note = null;
            try
            {
                switch (command)
                {
                    case "tap": case "hold": note = Tap(rest, command == "hold"); break;
                    case "type":
                        {
                            int s = rest.IndexOf(' ');
                            string id = s < 0 ? rest : rest.Substring(0, s), text = s < 0 ? "" : rest.Substring(s + 1);
                            var field = Find(id).Select(f => f.View).FirstOrDefault() as TextView;
                            if (field == null) note = "no text field " + id;
                            else Phone.Post(() => field.Text = text);
                            break;
                        }
                    case "check":
                        {
                            var box = Find(rest).Select(f => f.View).FirstOrDefault() as CheckBox;
                            if (box == null) note = "no check box " + rest;
                            else Phone.Post(() => box.PerformClick());
                            break;
                        }
                    case "dialog": if (!Phone.PressDialogButton(rest)) note = "no dialog button " + rest; break;
                    case "back": Phone.Back(); break;
                    case "pick": if (!Phone.Pick(rest)) note = "no file picker open"; break;
                    case "camera": if (!Phone.Camera(rest)) note = "no QR scanner open"; break;
                    case "battery": Phone.BatteryLevel = int.Parse(rest); break;
                    case "wait":
                        {
                            DateTime end = DateTime.UtcNow.AddSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                            while (DateTime.UtcNow < end) { Phone.RunUntilIdle(); Thread.Sleep(20); }
                            break;
                        }
                    case "work":
                        {
                            Task<bool> run = Task.Run(Phone.RunWorkNow);
                            while (!run.Wait(20)) Phone.RunUntilIdle();
                            if (!run.Result) note = "no work enqueued";
                            break;
                        }
                    case "screen": break;
                    default: note = "unknown command " + command; break;
                }
            }
            catch (FormatException) { note = "not a number: " + rest; }
            return Finish("$ " + line, note);
        }

        /// <summary>Pauses and destroys the activity in front, then ends.</summary>
        public string Quit()
        {
            if (Ended) return "";
            Android.App.Activity activity = Phone.CurrentActivity;
            // Only PerformPause (when the activity is resumed) and PerformDestroy are posted here,
            // whereas Android calls onStop between onPause and onDestroy when an activity goes
            // away.
            if (activity != null)
                Phone.Post(() =>
                {
                    if (activity.IsResumed) activity.PerformPause();
                    activity.PerformDestroy();
                });
            string screen = Finish("$ quit", null);
            if (!Ended) Write("-- the app has ended --\n", ref screen);
            Ended = true;
            return screen;
        }

        // ---- tap, hold, find ----

        /// <summary>A view on screen; List and Row are set for a view inside a list row.</summary>
        sealed class Found { public View View; public ListView List; public int Row; }

        string Tap(string what, bool hold)
        {
            string[] words = what.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "row" && int.TryParse(words[1], out int n))
            {
                ListView list = All().Select(f => f.View).OfType<ListView>().FirstOrDefault(l => n >= 0 && n < l.Rows.Count);
                if (list == null) return "no list row " + n;
                Phone.Post(() => list.PerformItemClick(n));
                return null;
            }
            int k = 0;
            if (words.Length > 1 && int.TryParse(words[^1], out int kk)) { k = kk; what = string.Join(" ", words.Take(words.Length - 1)); }
            Found target = Find(what).ElementAtOrDefault(k);
            if (target == null) return "nothing on screen shows " + what + (k > 0 ? " " + k : "");
            Phone.Post(() =>
            {
                // The view itself, else the row of its list, else the clickable view beside it (the
                // image button under a caption).
                if (Press(target.View, hold)) return;
                if (target.List != null && !hold && target.List.PerformItemClick(target.Row)) return;
                if (target.View.Parent != null && target.View.Parent.Children.Any(c => c != target.View && Press(c, hold))) return;
                Phone.Record("device: " + what + " does not react");
            });
            return null;
        }

        static bool Press(View v, bool hold) => hold ? v.PerformLongClick() : v.PerformClick();

        /// <summary>Views that show the text (or drawable name), or that have the id for "#ID".</summary>
        IEnumerable<Found> Find(string what)
        {
            if (what.StartsWith("#"))
            {
                string id = what.Substring(1);
                return All().Where(f => f.View.Id != View.NoId && (f.View.Id.ToString() == id || Phone.ResourceName(f.View.Id) == "id/" + id));
            }
            return All().Where(f => (f.View is TextView t && t.Text == what) || (f.View is ImageView i && Drawable(i) == what));
        }

        IEnumerable<Found> All() => Walk(Phone.ContentView, null, 0);

        static IEnumerable<Found> Walk(View v, ListView list, int row)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return new Found { View = v, List = list, Row = row };
            IReadOnlyList<View> children = v is ListView lv ? lv.Rows : v is ViewGroup g ? g.Children : new View[0];
            for (int i = 0; i < children.Count; i++)
                foreach (Found f in Walk(children[i], v is ListView l ? l : list, v is ListView ? i : row)) yield return f;
        }

        // ---- the screen ----

        string Finish(string echo, string note)
        {
            // A user's next step comes after the background work that this one queued has begun.
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); ThreadPool.PendingWorkItemCount > 0 && DateTime.UtcNow < end; Thread.Sleep(10))
                Phone.RunUntilIdle();
            Phone.RunUntilIdle(SettleMs);
            var s = new StringWriter();
            s.WriteLine(echo);
            if (note != null) s.WriteLine("device: " + note);
            Android.App.Activity activity = Phone.CurrentActivity;
            if (activity != null)
            {
                s.WriteLine("== " + activity.GetType().Name + " ==");
                var lines = new List<string>();
                Render(activity.ContentView, lines);
                foreach (string l in lines) s.WriteLine("  " + l.Replace("\n", "\n    "));
            }
            foreach (PhoneDialog d in Phone.Dialogs)
            {
                s.WriteLine((d.IsSystem ? "system dialog: " : "dialog: ") + d.Title);
                if (!string.IsNullOrEmpty(d.Message)) s.WriteLine("  " + d.Message);
                s.WriteLine("  " + string.Join(" ", d.Buttons.Select(b => "[" + b + "]")));
            }
            if (Phone.PendingPick != null) s.WriteLine(Phone.PendingPick == "folder" ? "folder chooser open (pick PATH)" : "file picker open (pick PATH)");
            if (Phone.PendingScan) s.WriteLine("QR scanner open (camera TEXT)");
            foreach (string e in Phone.DrainEvents()) s.WriteLine("* " + e);
            if (Phone.Crash != null)
            {
                s.WriteLine("-- the app crashed --");
                s.WriteLine(Phone.Crash.ToString());
                Ended = true;
                ExitCode = 1;
            }
            else if (Phone.Finished)
            {
                s.WriteLine("-- the app has finished --");
                Ended = true;
            }
            string text = s.ToString();
            output.Write(text);
            output.Flush();
            return text;
        }

        void Write(string text, ref string screen) { output.Write(text); output.Flush(); screen += text; }

        /// <summary>One line per view; a group of plain views (a button: image and caption) on one line.</summary>
        static void Render(View v, List<string> lines)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            if (v is ListView list)
            {
                IReadOnlyList<View> rows = list.Rows;
                for (int i = 0; i < rows.Count; i++)
                    lines.Add("row " + i + ": " + string.Join("  ", Walk(rows[i], null, 0).Select(f => Token(f.View) is string t ? t + Tint(f.View) : null).Where(t => t != null)));
                return;
            }
            if (v is ViewGroup g)
            {
                var children = g.Children.Where(c => c.Visibility == ViewStates.Visible).ToList();
                if (children.Count > 0 && children.All(c => !(c is ViewGroup)))
                {
                    string line = string.Join("  ", children.Select(Token).Where(t => t != null));
                    if (line.Length > 0) lines.Add(line);
                }
                else foreach (View c in children) Render(c, lines);
                return;
            }
            string token = Token(v);
            if (token != null) lines.Add(token);
        }

        static string Token(View v)
        {
            string id = IdName(v.Id);
            string shown =
                v is EditText e ? "edit \"" + e.Text + "\"" :
                v is CheckBox c ? (c.Checked ? "[x] " : "[ ] ") + c.Text :
                v is TextView t ? (t.Text.Length > 0 ? t.Text : null) :
                v is ImageButton b ? "[" + (Drawable(b) ?? "image") + "]" :
                v is ImageView i && Drawable(i) != null ? "(" + Drawable(i) + ")" : null;
            if (shown == null) return null;
            if (!v.Enabled) shown += " (disabled)";
            return id == null ? shown : id + " " + shown;
        }

        /// <summary>" {#RRGGBB}" of a row text drawn in a colour other than white or black (a row's
        /// marking), else "".</summary>
        static string Tint(View v) =>
            v is TextView t && t.TextColor != Android.Graphics.Color.White.ToArgb() && t.TextColor != Android.Graphics.Color.Black.ToArgb()
                ? " {#" + (t.TextColor & 0xFFFFFF).ToString("X6") + "}" : "";

        /// <summary>"#name" of an app resource id, "#9001" of an id set in code, else null.</summary>
        static string IdName(int id)
        {
            if (id == View.NoId || id <= 0) return null;
            string name = Phone.ResourceName(id);
            if (name != null) return name.StartsWith("id/") ? "#" + name.Substring(3) : null;
            return id < 0x01000000 ? "#" + id : null;
        }

        static string Drawable(ImageView i)
        {
            string name = Phone.ResourceName(i.ImageResource != 0 ? i.ImageResource : i.BackgroundResource);
            return name != null && name.StartsWith("drawable/") ? name.Substring(9) : null;
        }

        /// <summary>The UI thread's looper: continuations of the app's awaits run on the UI queue.</summary>
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
