// Stand-in for Android's layout inflation (Mono.Android's LayoutInflater): builds views from the app's Resources/layout XML by their class names.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Reads Resources/layout/NAME.xml (NAME from the app's Resource.Layout ids) and makes each element's view: a bare name is looked
    /// for in Android.Widget, Android.Views and Android.Webkit, a dotted one by its full name (case aside) among the loaded assemblies.
    /// android:id takes the app's Resource.Id value of that name; the common attributes (size, margins, gravity, text, hint, visibility,
    /// orientation, progress) are applied.
    /// </summary>
    internal static class LayoutXml
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            var name = ResourceNames.Name("Layout", resource) ?? throw new InflateException($"Resource ID #0x{resource:x} is not a layout");
            var path = Path.Combine(HostPaths.ResourcesFolder, "layout", name + ".xml");
            var element = XDocument.Load(path).Root;
            var view = Create(context, element);
            if (root != null)
            {
                var lp = root.GenerateInflatedLayoutParams(Size(element, "layout_width"), Size(element, "layout_height"));
                ApplyLayoutAttributes(lp, element);
                if (attachToRoot)
                {
                    root.AddView(view, lp);
                    return root;
                }
                view.LayoutParameters = lp;
            }
            return view;
        }

        private static View Create(Context context, XElement element)
        {
            var type = FindType(element.Name.LocalName) ?? throw new InflateException($"Binary XML file: Error inflating class {element.Name.LocalName}");
            // Only the Context constructor is called, so a view's (Context, IAttributeSet)
            // constructor never runs, while Android's inflater calls that one.
            var view = (View)Activator.CreateInstance(type, context);
            Apply(view, element);
            if (view is ViewGroup group)
            {
                foreach (var childElement in element.Elements())
                {
                    var child = Create(context, childElement);
                    var lp = group.GenerateInflatedLayoutParams(Size(childElement, "layout_width"), Size(childElement, "layout_height"));
                    ApplyLayoutAttributes(lp, childElement);
                    group.AddView(child, lp);
                }
            }
            return view;
        }

        private static Type FindType(string name)
        {
            // Android treats merge and include elements specially; here their names go through
            // this lookup like any class name.
            var candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
            foreach (var candidate in candidates)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    var type = types.FirstOrDefault(t => string.Equals(t.FullName, candidate, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
                    if (type != null) return type;
                }
            }
            return null;
        }

        private static string Attr(XElement element, string name) => (string)element.Attribute(AndroidNs + name);

        private static int Size(XElement element, string name) => Dimension(Attr(element, name)) ?? ViewGroup.LayoutParams.WrapContent;

        private static int? Dimension(string value)
        {
            switch (value)
            {
                case null: return null;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
            }
            var metrics = Util.DisplayMetrics.Default;
            foreach (var (suffix, scale) in new[] { ("dip", metrics.Density), ("dp", metrics.Density), ("sp", metrics.ScaledDensity), ("px", 1f) })
            {
                // Only dip, dp, sp, px and a bare integer are read, and @dimen references are not
                // resolved; Android also accepts pt, in and mm and resolves references.
                if (value.EndsWith(suffix) && float.TryParse(value[..^suffix.Length], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number))
                {
                    return (int)Math.Round(number * scale);
                }
            }
            return int.TryParse(value, out var plain) ? plain : null;
        }

        private static GravityFlags? Gravity(string value)
        {
            if (value == null) return null;
            GravityFlags flags = 0;
            foreach (var part in value.Split('|'))
            {
                var name = string.Concat(part.Trim().Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
                if (Enum.TryParse<GravityFlags>(name, out var flag)) flags |= flag;
            }
            return flags;
        }

        private static void ApplyLayoutAttributes(ViewGroup.LayoutParams lp, XElement element)
        {
            if (lp is ViewGroup.MarginLayoutParams m)
            {
                var all = Dimension(Attr(element, "layout_margin"));
                m.SetMargins(
                    Dimension(Attr(element, "layout_marginLeft") ?? Attr(element, "layout_marginStart")) ?? all ?? 0,
                    Dimension(Attr(element, "layout_marginTop")) ?? all ?? 0,
                    Dimension(Attr(element, "layout_marginRight") ?? Attr(element, "layout_marginEnd")) ?? all ?? 0,
                    Dimension(Attr(element, "layout_marginBottom")) ?? all ?? 0);
            }
            var gravity = Gravity(Attr(element, "layout_gravity"));
            if (gravity != null)
            {
                if (lp is FrameLayout.LayoutParams f) f.Gravity = gravity.Value;
                if (lp is LinearLayout.LayoutParams l) l.Gravity = gravity.Value;
            }
            if (lp is LinearLayout.LayoutParams weighted && float.TryParse(Attr(element, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight))
            {
                weighted.Weight = weight;
            }
        }

        private static void Apply(View view, XElement element)
        {
            var id = Attr(element, "id");
            if (id != null)
            {
                var idName = id.Substring(id.IndexOf('/') + 1);
                var value = ResourceNames.Id("Id", idName);
                view.Id = value != 0 ? value : View.GenerateViewId();
            }
            switch (Attr(element, "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            // Only the single padding attribute is applied; Android also applies paddingLeft,
            // paddingTop, paddingRight, paddingBottom, paddingStart and paddingEnd.
            var padding = Dimension(Attr(element, "padding"));
            if (padding != null) view.SetPadding(padding.Value, padding.Value, padding.Value, padding.Value);
            var background = Attr(element, "background");
            if (background != null && background.StartsWith('#')) view.SetBackgroundColor(Graphics.Color.ParseColor(background));
            else if (background != null && background.StartsWith("@drawable/")) view.SetBackgroundResource(ResourceNames.Id("Drawable", background.Substring(10)));
            if (view is TextView text)
            {
                // The text is set as written, so an @string/ reference is shown literally instead
                // of being resolved to the string resource as Android does.
                var value = Attr(element, "text");
                if (value != null) text.Text = value;
                text.Hint = Attr(element, "hint") ?? text.Hint;
                var gravity = Gravity(Attr(element, "gravity"));
                if (gravity != null) text.Gravity = gravity.Value;
            }
            if (view is LinearLayout linear && Attr(element, "orientation") == "vertical") linear.Orientation = Orientation.Vertical;
            if (view is ProgressBar progress)
            {
                if (int.TryParse(Attr(element, "max"), out var max)) progress.Max = max;
                if (int.TryParse(Attr(element, "progress"), out var value)) progress.Progress = value;
                if (Attr(element, "indeterminate") == "true") progress.Indeterminate = true;
            }
        }
    }

    public class InflateException : Java.Lang.Throwable
    {
        public InflateException(string message) : base(message) { }
    }
}
