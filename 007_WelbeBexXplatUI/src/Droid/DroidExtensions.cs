using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public static class DroidExtensions
    {
        #region Units

        /// <summary>
        /// Density-independent points to pixels, rounded.
        /// </summary>
        public static int dp(this int value) => dp((double)value);
        public static int dp(this float value) => dp((double)value);

        /// <summary>
        /// Not an extension, so that "using static" brings it in to be called as dp(value).
        /// </summary>
        public static int dp(double value) => (int)Math.Round(value * DisplayMetrics.Default.Density);

        /// <summary>
        /// Scale-independent points (text sizes) to pixels, rounded.
        /// </summary>
        public static int sp(this int value) => sp((double)value);
        public static int sp(this float value) => sp((double)value);
        public static int sp(double value) => (int)Math.Round(value * DisplayMetrics.Default.ScaledDensity);

        #endregion

        #region Native views

        /// <summary>
        /// The Android view behind a framework view, after passing it to configure.
        /// </summary>
        public static View AsNative(this IView view) => (View)view;
        public static ViewGroup AsNative(this IContainerView view, Action<ViewGroup> configure = null) => Native(view, configure);
        public static TextView AsNative(this ILabel view, Action<TextView> configure = null) => Native(view, configure);
        public static ImageView AsNative(this IImageView view, Action<ImageView> configure = null) => Native(view, configure);
        public static ImageButton AsNative(this IImageButton view, Action<ImageButton> configure = null) => Native(view, configure);
        public static Button AsNative(this ITextButton view, Action<Button> configure = null) => Native(view, configure);
        public static ProgressBar AsNative(this ISpinner view, Action<ProgressBar> configure = null) => Native(view, configure);

        public static T AsNative<T>(this IView view, Action<T> configure = null) where T : View => Native(view, configure);

        static T Native<T>(object view, Action<T> configure) where T : View
        {
            var native = (T)view;
            configure?.Invoke(native);
            return native;
        }

        #endregion

        #region Creating and adding views

        /// <summary>
        /// Interfaces are made as their framework implementation; any other view type through its
        /// (Context) constructor.
        /// </summary>
        static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>
        {
            [typeof(IContainerView)] = typeof(XContainerView),
            [typeof(ILabel)] = typeof(XLabel),
            [typeof(IImageView)] = typeof(XImageView),
            [typeof(IImageButton)] = typeof(XImageButton),
            [typeof(ITextButton)] = typeof(XTextButton),
            [typeof(ISpinner)] = typeof(XSpinner),
        };

        /// <summary>
        /// Makes a view in the parent's context, gives it an id of its own and configures it. The
        /// view is not added to the parent.
        /// </summary>
        public static T CreateView<T>(this View parent, ViewConfigurationDelegate<T> config = null) => CreateView(parent.Context, config);

        internal static T CreateView<T>(Context context, ViewConfigurationDelegate<T> config)
        {
            var type = implementations.TryGetValue(typeof(T), out var implementation) ? implementation : typeof(T);
            var view = (T)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { context }, null);
            if (view is View native && native.Id == -1) // NO_ID
            {
                native.Id = View.GenerateViewId();
            }
            config?.Invoke(view);
            return view;
        }

        /// <summary>
        /// A new view id, asked for through any view (the controllers' View, a view's own View).
        /// </summary>
        public static int GenerateViewId(this View view) => View.GenerateViewId();

        /// <summary>
        /// Adds the child with new layout params of the parent's kind, set up by configure.
        /// </summary>
        public static void AddView(this FrameLayout parent, View child, int width, int height, Action<FrameLayout.LayoutParams> config) => Add(parent, child, new FrameLayout.LayoutParams(width, height), config);
        public static void AddView(this LinearLayout parent, View child, int width, int height, Action<LinearLayout.LayoutParams> config) => Add(parent, child, new LinearLayout.LayoutParams(width, height), config);
        public static void AddView(this LinearLayout parent, View child, int width, int height, float weight, Action<LinearLayout.LayoutParams> config) => Add(parent, child, new LinearLayout.LayoutParams(width, height, weight), config);
        public static void AddView(this RelativeLayout parent, View child, int width, int height, Action<RelativeLayout.LayoutParams> config) => Add(parent, child, new RelativeLayout.LayoutParams(width, height), config);

        static void Add<T>(ViewGroup parent, View child, T layoutParams, Action<T> config) where T : ViewGroup.LayoutParams
        {
            config?.Invoke(layoutParams);
            parent.AddView(child, layoutParams);
        }

        /// <summary>
        /// The first view of type T under this one (depth first), or null.
        /// </summary>
        public static T FindDescendant<T>(this View view) where T : View
        {
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var child = group.GetChildAt(i);
                    if ((child as T ?? child.FindDescendant<T>()) is T found)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Backgrounds and colours

        /// <summary>
        /// A rounded background of the colour.
        /// </summary>
        public static void SetLayerRoundedDrawable(this View view, int cornerRadius, Colour colour)
        {
            var drawable = new GradientDrawable();
            drawable.SetCornerRadius(cornerRadius);
            drawable.SetColor(colour);
            view.Background = drawable;
        }

        /// <summary>
        /// A rounded background of the fill colour with a border.
        /// </summary>
        public static void SetLayerBorderDrawable(this View view, int cornerRadius, int borderWidth, Colour borderColour, Colour fillColour)
        {
            var drawable = new GradientDrawable();
            drawable.SetCornerRadius(cornerRadius);
            drawable.SetStroke(borderWidth, borderColour);
            drawable.SetColor(fillColour);
            view.Background = drawable;
        }

        /// <summary>
        /// One colour per state (a negative state means "not in that state"), checked in order.
        /// </summary>
        public static ColorStateList CreateColorStateList(this View view, (int State, Colour Colour)[] states)
            => new ColorStateList(states.Select(s => new[] { s.State }).ToArray(), states.Select(s => s.Colour.ToArgb()).ToArray());

        #endregion

        /// <summary>
        /// Opens the alert over the controller; completes when it closes.
        /// </summary>
        public static Task OpenAsync(this Alert alert, XViewController controller) => alert.Show(controller);
    }
}
