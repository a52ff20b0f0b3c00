/*
 * A collapsible notification row: a header of optional icon, wrapping title and chevron, with a
 * "RESEND VALIDATION EMAIL" text button and a 1dp separator below. An invisible control laid over
 * the whole header toggles Collapsed on each tap. Every change to Collapsed or Icon runs
 * UpdateUINative, which hides the button while collapsed, swaps the chevron between down and up,
 * and hides the icon when it has no image. Until Collapsed or Icon is first assigned, the button
 * stays visible and the chevron keeps the image set in Initialise. Button taps are forwarded
 * through ButtonActioned, which may be null.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Android.Views;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class NotificationView : XContainerView
    {
        public NotificationView(Context context) : base(context)
        {
            // Creates the child views first, because the AddView calls below dereference them.
            Initialise();
            contentStack = new LinearLayout(context);
            contentStack.Orientation = Orientation.Vertical;

            topStackContainer = new FrameLayout(context);
            topStack = new LinearLayout(context);
            topStack.Orientation = Orientation.Horizontal;

            topStack.AddView(icon.AsNative(), dp(36), dp(36), config => { config.LeftMargin = Constants.Padding2; config.Gravity = GravityFlags.CenterVertical; });
            // Width 0 with weight 1 gives the title all space left between icon and chevron, so
            // long text wraps instead of pushing the chevron off.
            topStack.AddView(title.AsNative(), 0, -2, 1f, config => { config.LeftMargin = Constants.Padding2; config.TopMargin = Constants.Padding2; config.RightMargin = Constants.Padding2; config.BottomMargin = Constants.Padding2; });
            topStack.AddView(arrowIcon.AsNative(), dp(25), dp(25), config => { config.TopMargin = Constants.Padding2; config.RightMargin = Constants.Padding2; });

            topStackContainer.AddView(topStack, -1, -2, config => { });
            // Added after the header stack, so this match-parent control sits on top of it and
            // receives taps anywhere on the header.
            topStackContainer.AddView(clickableView.AsNative(), -1, -1, config => { });

            contentStack.AddView(topStackContainer, -1, -2, config => { });
            // Wrap-content and right gravity keep the button at its text width, aligned to the
            // right edge.
            contentStack.AddView(button.AsNative(), -2, -2, config => { config.TopMargin = dp(4); config.RightMargin = Constants.Padding2; config.BottomMargin = Constants.Padding2; config.Gravity = GravityFlags.Right; });
            contentStack.AddView(separator.AsNative(), -1, dp(1), config => { });

            AddView(contentStack, -1, -1, config => { });
        }

        private void UpdateUINative()
        {
            // Gone, not Invisible, so a collapsed row shrinks to header plus separator.
            button.AsNative().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
            // Chevron points down while collapsed and up while expanded.
            arrowIcon.Image = Pelnetix.Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25, BrandColour.Stone2);
            // A null image removes the icon's 36dp slot so the title moves left.
            icon.AsNative().Visibility = icon.Image == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public bool Collapsed
        {
            get { return _collapsed; }
            set
            {
                _collapsed = value;
                UpdateUINative();
            }
        }

        private void Initialise()
        {
            clickableView = this.CreateView<XControl>(view =>
            {
                view.Actioned += ViewActioned;
            });
            icon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
            title = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(14);
            });
            button = this.CreateView<ITextButton>(view =>
            {
                view.TextColour = BrandColour.Orange1;
                view.BackgroundColour = Colour.Transparent;
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliBold(14);
                view.Text = "RESEND VALIDATION EMAIL";
                view.HighlightedTextColour = BrandColour.Orange1.WithAlpha(0.7f);
                view.BorderWidth = 0;
                view.Actioned += (s, e) => { ButtonActioned?.Invoke(); };
            });
            separator = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            arrowIcon = this.CreateView<IImageView>(view =>
            {
                view.Image = Pelnetix.Icon.Image("chevron-down", 25, BrandColour.Stone3);
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
        }

        private void ViewActioned(object sender, EventArgs e)
        {
            // Starting from the default true, the first tap expands: the button shows and the
            // chevron turns up.
            Collapsed = !Collapsed;
        }

        /// <summary>
        /// Write-only; the text is held only by the label.
        /// </summary>
        public string Title { set => title.Text = value; }
        public Image Icon { set { icon.Image = value; UpdateUINative(); } }

        private LinearLayout contentStack;
        private FrameLayout topStackContainer;
        private LinearLayout topStack;
        private ILabel title;
        private ITextButton button;
        private IImageView icon;
        private IContainerView separator;
        private IImageView arrowIcon;
        /// <summary>
        /// Rows start collapsed.
        /// </summary>
        private bool _collapsed = true;
        private XControl clickableView;

        public Action ButtonActioned;
    }
}
