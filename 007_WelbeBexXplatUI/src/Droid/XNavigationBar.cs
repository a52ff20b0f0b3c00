/*
 * A fixed-height bar laid out in a FrameLayout: a full-width title label under left and right item
 * containers, plus a one-pixel bottom separator. Configure sets colours, font and the back image.
 * Show attaches the bar to a controller's navigation item and subscribes to its Changed event, and
 * Refresh rebuilds title and items from that item each time. Back button taps are raised as
 * BackActioned for the navigation controller to handle.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// The bar over a navigation controller's content: the top controller's title, its left and
    /// right bar button items, and a back button (when there is a controller to go back to and no
    /// left item).
    /// </summary>
    public class XNavigationBar : FrameLayout
    {
        /// <summary>
        /// In dp; the navigation controller converts it with dp() when sizing the bar.
        /// </summary>
        internal const int Height = 56;

        readonly LinearLayout leftItems;
        readonly LinearLayout rightItems;
        readonly XLabel titleLabel;
        readonly XImageButton backButton;
        readonly View separator;
        XViewController shown;
        bool canGoBack;
        bool titleCenterAligned;

        public XNavigationBar(Context context) : base(context)
        {
            leftItems = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            rightItems = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            titleLabel = new XLabel(context) { MaximumLines = 1, LineTruncationMode = LineTruncation.End, VerticalGravity = VerticalGravity.Center };
            backButton = new XImageButton(context) { ContentDescription = "Back" };
            backButton.Actioned += (sender, e) => BackActioned?.Invoke(this, EventArgs.Empty);
            separator = new View(context);
            // Added first so it is drawn under the item containers, which overlap its ends.
            this.AddView(titleLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, _ => { });
            this.AddView(leftItems, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, p => p.Gravity = GravityFlags.Left);
            this.AddView(rightItems, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, p => p.Gravity = GravityFlags.Right);
            // Height 1 here is one pixel, not converted to dp.
            this.AddView(separator, ViewGroup.LayoutParams.MatchParent, 1, p => p.Gravity = GravityFlags.Bottom);
            TitleCenterAligned = false;
            Configure(new NavigationBarConfiguration());
        }

        internal event EventHandler BackActioned;

        public NavigationBarConfiguration Configuration { get; private set; }

        public bool TitleCenterAligned
        {
            get => titleCenterAligned;
            set
            {
                titleCenterAligned = value;
                titleLabel.HorizontalGravity = value ? HorizontalGravity.Center : HorizontalGravity.Left;
                // A left-aligned title is padded 72 dp so it starts clear of the left item; a
                // centred title gets no padding.
                titleLabel.SetPadding(value ? 0 : 72.dp(), 0, 0, 0);
            }
        }

        public void Configure(NavigationBarConfiguration configuration)
        {
            Configuration = configuration;
            BackgroundColour = configuration.BackgroundColour;
            titleLabel.TextColour = configuration.TitleColour;
            if (configuration.TitleFont != null)
            {
                titleLabel.Font = configuration.TitleFont;
            }
            // The back image is tinted with the button tint; without a BackButtonImage the back
            // button has no image.
            backButton.Image = configuration.BackButtonImage?.TintedImage(configuration.ButtonTintColour);
            separator.Visibility = configuration.ShowsSeparator ? ViewStates.Visible : ViewStates.Gone;
            separator.Background = configuration.TitleColour.WithAlpha(0.2);
            // Refresh also re-tints the bar button items with the new ButtonTintColour.
            Refresh();
        }

        Colour BackgroundColour
        {
            set => Background = value;
        }

        /// <summary>
        /// Shows the controller's navigation item, and follows its changes while it is shown.
        /// </summary>
        internal void Show(XViewController controller, bool canGoBack)
        {
            if (shown != null)
            {
                // Unsubscribing the previous controller keeps its later changes from redrawing the
                // bar while another controller is shown.
                shown.NavigationItem.Changed -= Refresh;
            }
            shown = controller;
            this.canGoBack = canGoBack;
            controller.NavigationItem.Changed += Refresh;
            Refresh();
        }

        void Refresh()
        {
            if (shown == null)
            {
                return;
            }
            var item = shown.NavigationItem;
            titleLabel.Text = item.Title ?? shown.Title;
            // With two controllers and no left item, the back button shows; at the root, or when a
            // left item exists, it does not.
            SetItem(leftItems, item.LeftBarButtonItem?.NativeView(Context, Configuration.ButtonTintColour) ?? (canGoBack ? backButton : null));
            SetItem(rightItems, item.RightBarButtonItem?.NativeView(Context, Configuration.ButtonTintColour));
        }

        static void SetItem(LinearLayout container, View itemView)
        {
            // Skips the work when the container already holds exactly this view, so repeated
            // refreshes do not detach and re-add it.
            if (container.ChildCount == 1 && container.GetChildAt(0) == itemView)
            {
                return;
            }
            container.RemoveAllViews();
            if (itemView != null)
            {
                (itemView.Parent as ViewGroup)?.RemoveView(itemView);
                container.AddView(itemView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { LeftMargin = 8.dp(), RightMargin = 8.dp() });
            }
        }
    }
}
