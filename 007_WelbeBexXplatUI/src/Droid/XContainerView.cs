using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A plain container of views.
    /// </summary>
    public class XContainerView : FrameLayout, IContainerView
    {
        public XContainerView(Context context) : base(context) { }

        /// <summary>
        /// Transparent unless a plain colour background is set.
        /// </summary>
        public Colour BackgroundColour
        {
            get => Background as ColorDrawable ?? Colour.Transparent;
            set => Background = value;
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        public float WidthFloat => MeasuredWidth;

        public float HeightFloat => MeasuredHeight;

        /// <summary>
        /// Subclasses set their look here; nothing calls it for them.
        /// </summary>
        public virtual void ConfigureDefaults() { }

        public ViewGroup AsNative() => this;

        public void AddView(View child, int width, int height, Action<FrameLayout.LayoutParams> config) => DroidExtensions.AddView(this, child, width, height, config);

        /// <summary>
        /// Makes and configures a view in this view's context (or the given view's, or the
        /// controller's activity); it is not added to any parent.
        /// </summary>
        public T CreateView<T>(ViewConfigurationDelegate<T> config = null) => DroidExtensions.CreateView(this, config);

        public T CreateView<T>(View parent, ViewConfigurationDelegate<T> config) => DroidExtensions.CreateView(parent, config);

        public T CreateView<T>(XViewController controller, ViewConfigurationDelegate<T> config) => controller.CreateView(config);
    }
}
