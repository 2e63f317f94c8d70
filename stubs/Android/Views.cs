// Stand-in for Mono.Android's Android.Views and Android.Widget (views that keep their state, layout
// inflation from the app's Resources/layout/*.xml, adapters and list views), Android.Graphics,
// Android.Text, Android.Util, Android.Runtime, Android.Webkit and Android.Annotation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// A plain CLR cast, so an object whose managed type does not implement TResult throws
        /// InvalidCastException, unlike Mono.Android, which casts on the Java side and wraps the
        /// result in a new managed peer.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
            instance == null ? null : (TResult)instance;
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Webkit
{
    /// <summary>File extension to MIME type.</summary>
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["webp"] = "image/webp", ["heic"] = "image/heic", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["webm"] = "video/webm",
            ["mkv"] = "video/x-matroska", ["mov"] = "video/quicktime", ["txt"] = "text/plain", ["xml"] = "text/xml", ["pdf"] = "application/pdf",
            ["zip"] = "application/zip", ["doc"] = "application/msword", ["xls"] = "application/vnd.ms-excel",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        };

        /// <summary>
        /// Only the twenty extensions in the table are known, and every other extension gives null,
        /// while Android's map knows many more.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && types.TryGetValue(extension.ToLowerInvariant(), out string t) ? t : null;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static Color Argb(int a, int r, int g, int b) => new Color((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the two hex forms are accepted, so a name such as "red" throws here, unlike
            // Android's parseColor, which also accepts colour names.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color: " + colorString);
            uint v = Convert.ToUInt32(colorString.Substring(1), 16);
            return new Color((int)(colorString.Length == 7 ? v | 0xFF000000 : v));
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }
}

namespace Android.Text
{
    public interface IInputFilter : Android.Runtime.IJavaObject { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationPassword = 0x80 }
}

namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        internal static DisplayMetrics OfPhone() => new DisplayMetrics { WidthPixels = Android.StandIn.Phone.DisplayWidth, HeightPixels = Android.StandIn.Phone.DisplayHeight };
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17 }

    public class ContextThemeWrapper : ContextWrapper
    {
        public int ThemeResId { get; private set; }
        public void SetTheme(int resid) { ThemeResId = resid; }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class PhoneWindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Android.StandIn.Phone.DisplayWidth;
            outMetrics.HeightPixels = Android.StandIn.Phone.DisplayHeight;
        }
    }

    /// <summary>A view with its real state. Perform* act as a user's tap: nothing happens on a
    /// view that is disabled or not visible.</summary>
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public int BackgroundResource { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public ViewGroup Parent { get; internal set; }

        /// <summary>Visible itself and every parent visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public bool HasOnClickListeners => Click != null;
        /// <summary>Host side: whether a long-click handler is set.</summary>
        public bool HasOnLongClickListeners => LongClick != null;

        public void SetBackgroundResource(int resid) { BackgroundResource = resid; Background = null; }
        public void RefreshDrawableState() { }

        /// <summary>
        /// A view whose type does not match T gives null through `as`, where Mono.Android's generic
        /// FindViewById throws InvalidCastException.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        public virtual bool PerformClick()
        {
            // Android's performClick runs the listener even on a disabled or hidden view, but this
            // stub returns false there without calling any handler.
            if (!Enabled || Visibility != ViewStates.Visible) return false;
            Android.StandIn.Phone.AsUi(() => Click?.Invoke(this, EventArgs.Empty));
            return Click != null;
        }

        public bool PerformLongClick()
        {
            if (!Enabled || Visibility != ViewStates.Visible || LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            Android.StandIn.Phone.AsUi(() => LongClick(this, e));
            return e.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        public int ChildCount { get { lock (children) return children.Count; } }
        public View GetChildAt(int index) { lock (children) return index >= 0 && index < children.Count ? children[index] : null; }
        public IReadOnlyList<View> Children { get { lock (children) return children.ToList(); } }

        public void AddView(View child) { AddView(child, child.LayoutParameters); }

        public void AddView(View child, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null) child.LayoutParameters = @params;
            lock (children) children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            lock (children) if (!children.Remove(view)) return;
            view.Parent = null;
        }

        public void RemoveAllViews()
        {
            View[] old;
            lock (children) { old = children.ToArray(); children.Clear(); }
            foreach (View v in old) v.Parent = null;
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>Builds views from Resources/layout/&lt;name&gt;.xml of the app's output.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = AppResources.NameOf(resource);
            if (name == null || !name.StartsWith("layout/")) throw new ArgumentException("Resource ID #0x" + resource.ToString("x") + " is not a layout");
            string file = AppResources.File("layout", name.Substring(7) + ".xml");
            View view = Build(XDocument.Load(file).Root);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        View Build(XElement e)
        {
            View v;
            switch (e.Name.LocalName.Split('.').Last())
            {
                case "TextView": v = new Android.Widget.TextView(context); break;
                case "EditText": v = new Android.Widget.EditText(context); break;
                case "Button": v = new Android.Widget.Button(context); break;
                case "CheckBox": v = new Android.Widget.CheckBox(context); break;
                case "ImageView": v = new Android.Widget.ImageView(context); break;
                case "ImageButton": v = new Android.Widget.ImageButton(context); break;
                case "LinearLayout": v = new Android.Widget.LinearLayout(context); break;
                case "RelativeLayout": v = new Android.Widget.RelativeLayout(context); break;
                case "ScrollView": v = new Android.Widget.ScrollView(context); break;
                case "ListView": v = new Android.Widget.ListView(context); break;
                case "View": v = new View(context); break;
                // Any tag not listed above becomes a FrameLayout, unlike Android, which throws an
                // InflateException for a class it cannot find.
                default: v = new Android.Widget.FrameLayout(context); break;
            }
            string Attr(string n) => (string)e.Attribute(A + n);
            v.LayoutParameters = new ViewGroup.LayoutParams(Size(Attr("layout_width")), Size(Attr("layout_height")));
            if (Attr("id") is string id) v.Id = AppResources.IdOf("id", id.Substring(id.IndexOf('/') + 1)) ?? View.NoId;
            if (Attr("visibility") is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr("enabled") == "false") v.Enabled = false;
            if (Attr("background") is string bg && bg.StartsWith("@drawable/")) v.SetBackgroundResource(AppResources.IdOf("drawable", bg.Substring(10)) ?? 0);
            if (v is Android.Widget.TextView tv && Attr("text") is string text) tv.Text = text.StartsWith("@string/") ? AppResources.String(text.Substring(8)) : text;
            if (v is Android.Widget.CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (v is Android.Widget.ImageView iv && Attr("src") is string src && src.StartsWith("@drawable/")) iv.SetImageResource(AppResources.IdOf("drawable", src.Substring(10)) ?? 0);
            if (v is ViewGroup g) foreach (XElement child in e.Elements()) g.AddView(Build(child));
            return v;
        }

        /// <summary>
        /// Units are dropped, not converted: "16dp" and "16sp" both become 16 pixels, with no
        /// density scaling as Android applies, and a value with no leading digits becomes 0.
        /// </summary>
        static int Size(string s) =>
            s == "match_parent" || s == "fill_parent" ? ViewGroup.LayoutParams.MatchParent :
            s == null || s == "wrap_content" ? ViewGroup.LayoutParams.WrapContent :
            int.TryParse(new string(s.TakeWhile(char.IsDigit).ToArray()), out int n) ? n : 0;
    }

    /// <summary>The app's resources: the ids of its generated Resource class (found by reflection over
    /// the loaded assemblies) and the files under Resources/ of its output folder.</summary>
    internal static class AppResources
    {
        static Dictionary<int, string> names;
        static Dictionary<string, int> ids;
        static string folder;

        static void Load()
        {
            if (names != null && names.Count > 0) return;
            Type resource = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != typeof(AppResources).Assembly && !a.IsDynamic)
                .Select(a => a.GetType("de.norrilin.welsalor.Resource", false)).FirstOrDefault(t => t != null);
            var n = new Dictionary<int, string>();
            var i = new Dictionary<string, int>();
            if (resource != null)
                foreach (Type nested in resource.GetNestedTypes())
                    foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        string key = nested.Name.ToLowerInvariant() + "/" + f.Name;
                        int value = (int)f.GetValue(null);
                        n.TryAdd(value, key);
                        i[key] = value;
                    }
            folder = new[] { AppContext.BaseDirectory, resource == null ? null : Path.GetDirectoryName(resource.Assembly.Location) }
                .Where(d => !string.IsNullOrEmpty(d)).Select(d => Path.Combine(d, "Resources"))
                .FirstOrDefault(Directory.Exists);
            ids = i;
            names = n;
        }

        internal static string NameOf(int id) { Load(); return names.TryGetValue(id, out string s) ? s : null; }
        internal static int? IdOf(string kind, string name) { Load(); return ids.TryGetValue(kind + "/" + name, out int v) ? v : (int?)null; }

        internal static string File(string kind, string name)
        {
            Load();
            string path = folder == null ? null : Path.Combine(folder, kind, name);
            if (path == null || !System.IO.File.Exists(path)) throw new FileNotFoundException("App resource not found: " + kind + "/" + name);
            return path;
        }

        internal static string String(string name)
        {
            XElement s = XDocument.Load(File("values", "strings.xml")).Root.Elements("string").FirstOrDefault(x => (string)x.Attribute("name") == name);
            return s?.Value ?? throw new KeyNotFoundException("String resource not found: " + name);
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }

        public virtual string Text { get => text; set => text = value ?? ""; }
        public int TextColor { get; private set; } = Android.Graphics.Color.Black;
        public float TextSize { get; private set; }
        public Android.Graphics.TypefaceStyle TypefaceStyle { get; private set; }
        public bool SingleLine { get; private set; }
        public int Width { get; private set; }
        public bool CursorVisible { get; private set; } = true;
        public Android.Text.InputTypes InputType { get; set; }
        public GravityFlags Gravity { get; set; }
        protected Android.Text.IInputFilter[] Filters { get; private set; } = new Android.Text.IInputFilter[0];

        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { TypefaceStyle = style; }
        public void SetTextColor(Android.Graphics.Color color) { TextColor = color; }
        public void SetTextColor(Android.Content.Res.ColorStateList colors) { TextColor = colors.DefaultColor; }
        /// <summary>
        /// The unit is ignored and the size is stored as given, while Android converts it by unit
        /// and display density, so 14 sp and 14 px read the same here.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { TextSize = size; }
        public void SetSingleLine(bool singleLine) { SingleLine = singleLine; }
        public void SetFilters(Android.Text.IInputFilter[] filters) { Filters = filters ?? new Android.Text.IInputFilter[0]; }
        public void SetWidth(int pixels) { Width = pixels; }
        public void SetCursorVisible(bool visible) { CursorVisible = visible; }
    }

    /// <summary>An edit field: its length filters cut the text, as they cut what the user types.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public override string Text
        {
            get => base.Text;
            set
            {
                string t = value ?? "";
                foreach (var f in Filters.OfType<Android.Text.InputFilterLengthFilter>())
                    if (t.Length > f.Max) t = t.Substring(0, f.Max);
                base.Text = t;
            }
        }
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public abstract class CompoundButton : Button
    {
        protected CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
        public void Toggle() { Checked = !Checked; }

        /// <summary>A click toggles Checked before the Click handlers run.</summary>
        public override bool PerformClick()
        {
            if (!Enabled || Visibility != ViewStates.Visible) return false;
            Toggle();
            base.PerformClick();
            // Always true once the checks pass, unlike Android's CompoundButton.performClick,
            // which returns whether a click listener handled the click.
            return true;
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11,
        AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();
            public void AddRule(LayoutRules verb) { Rules[verb] = -1; }
            public void AddRule(LayoutRules verb, int subject) { Rules[verb] = subject; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }

    public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { Changed?.Invoke(); }
        public void NotifyDataSetInvalidated() { Changed?.Invoke(); }
    }

    /// <summary>Holds a copy of the items; the default row is the layout with the item's text.</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly List<T> items;
        readonly Context context;
        readonly int resource, textViewResourceId;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context; this.resource = resource; this.textViewResourceId = textViewResourceId;
            items = new List<T>(objects);
        }

        public override int Count { get { lock (items) return items.Count; } }
        public void Clear() { lock (items) items.Clear(); NotifyDataSetChanged(); }
        public void Add(T @object) { lock (items) items.Add(@object); NotifyDataSetChanged(); }
        public void AddAll(ICollection<T> collection) { lock (items) items.AddRange(collection); NotifyDataSetChanged(); }
        public T GetItem(int position) { lock (items) return items[position]; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView ?? new LayoutInflater(context).Inflate(resource, parent, false);
            // When the row has no view with textViewResourceId, the row itself is used if it is a
            // TextView and is left blank otherwise, while Android throws when a nonzero field id
            // is not found.
            TextView text = row.FindViewById<TextView>(textViewResourceId) ?? row as TextView;
            if (text != null) text.Text = GetItem(position)?.ToString();
            return row;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>Host side: the user taps row `position`.</summary>
        public bool PerformItemClick(int position)
        {
            if (!Enabled || Visibility != ViewStates.Visible || ItemClick == null) return false;
            var e = new ItemClickEventArgs(this, RowAt(position), position, position);
            Android.StandIn.Phone.AsUi(() => ItemClick(this, e));
            return true;
        }

        internal virtual View RowAt(int position) => null;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>Shows one row per adapter item, built through the adapter's GetView.</summary>
    public class ListView : AdapterView
    {
        IListAdapter adapter;
        List<View> rows;

        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old) old.Changed -= Invalidate;
                adapter = value;
                if (adapter is BaseAdapter b) b.Changed += Invalidate;
                Invalidate();
            }
        }

        void Invalidate() { lock (this) rows = null; }

        /// <summary>Host side: the rows as the list shows them now.</summary>
        public IReadOnlyList<View> Rows
        {
            get
            {
                lock (this)
                {
                    if (rows == null && adapter != null)
                    {
                        var built = new List<View>();
                        // Every row is built at once, one per item, and convertView is always
                        // null, unlike Android, which builds only visible rows and hands recycled
                        // ones back to GetView.
                        for (int i = 0; i < adapter.Count; i++) built.Add(adapter.GetView(i, null, this));
                        rows = built;
                    }
                    return rows ?? new List<View>();
                }
            }
        }

        internal override View RowAt(int position) => position >= 0 && position < Rows.Count ? Rows[position] : null;
    }
}
