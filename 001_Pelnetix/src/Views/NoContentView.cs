/*
 * A full-area placeholder that stacks an image, title, subtitle and an optional button centred
 * vertically, or shows a spinner over them while loading. Init creates every child view, hides the
 * whole view and sets the button's visibility before PostInit builds the stack, so the button
 * starts Gone while no button title is set. ShowLoading makes the view visible with the stack
 * invisible and the spinner running; HideLoading restores the stack and stops the spinner but also
 * hides the whole view again. Button taps are forwarded through the ButtonActioned delegate, which
 * may be left null.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Android.Util;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Android.Graphics;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class NoContentView : XContainerView
    {
        public NoContentView(Context context) : base(context) { Init(); }
        public Action ButtonActioned;

        private LinearLayout contentStack;

        private XSpinner loadingIndicator;
        public XLabel titleLabel;
        public XLabel subtitleLabel;
        public IImageView imageView;
        public BigButton button;

        /// <summary>
        /// Writing this field directly leaves the button's text and visibility unchanged; the
        /// ButtonTitle property keeps all three in step.
        /// </summary>
        public string buttonTitle;
        private void PostInit()
        {
            contentStack = new LinearLayout(Context);
            contentStack.Orientation = Orientation.Vertical;
            // -1, -2 is match-parent width and wrap-content height, so the stack is as tall as its
            // content and centred in this view.
            this.AddView(contentStack, -1, -2, config =>
            {
                config.Gravity = GravityFlags.Center;
            });

            // The image is a fixed 55dp square centred horizontally above the labels.
            contentStack.AddView(imageView.AsNative(), dp(55), dp(55), layout =>
            {
                layout.Gravity = GravityFlags.Center;
            });
            contentStack.AddView(titleLabel, -1, -2, layout =>
             {
                 layout.TopMargin = Constants.Padding;
                 layout.LeftMargin = Constants.Padding;
                 layout.RightMargin = Constants.Padding;
             });
            contentStack.AddView(subtitleLabel, -1, -2, layout =>
            {
                layout.TopMargin = Constants.Padding;
                layout.LeftMargin = Constants.Padding;
                layout.RightMargin = Constants.Padding;
            });

            // The button takes full width less margins, at a fixed 58dp height.
            contentStack.AddView(button, -1, dp(58), layout =>
            {
                layout.TopMargin = Constants.Padding;
                layout.LeftMargin = Constants.Padding;
                layout.RightMargin = Constants.Padding;
            });
            // Added to this view after the stack, so the 28dp spinner is drawn above it at the
            // centre.
            this.AddView(loadingIndicator, dp(28), dp(28), layout =>
            {
                layout.Gravity = GravityFlags.Center;
            });
        }

        public void ShowLoading()
        {
            // Invisible rather than Gone keeps the stack's space, so the spinner's position does
            // not shift the layout.
            contentStack.Visibility = ViewStates.Invisible;
            loadingIndicator.Start();
            IsHidden = false;
        }
        public void HideLoading()
        {
            contentStack.Visibility = ViewStates.Visible;
            loadingIndicator.Stop();
            // Setting IsHidden to true makes the whole placeholder Gone; showing content
            // afterwards needs IsHidden set back to false.
            IsHidden = true;
        }


        private void ReloadViewsNative()
        {
            // Null or empty title makes the button Gone, so it takes no space in the stack; any
            // other text shows it.
            if (string.IsNullOrEmpty(buttonTitle))
            {
                button.Visibility = ViewStates.Gone;
            }
            else { button.Visibility = ViewStates.Visible; }
        }

        public float WidthFloat => Width;
        public float HeightFloat => Height;

        public WelbeBex.Xplat.UI.Colour BackgroundColour
        {
            get
            {
                // Only a solid ColorDrawable background is read back as a colour; any other
                // background, or none, reads as transparent.
                if (Background is ColorDrawable drawable) { return drawable; }
                else { return Colour.Transparent; }
            }
            set
            {
                Background = value;
            }
        }

        public bool IsHidden
        {
            // Only Gone counts as hidden; an Invisible view reports false.
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Empty here and not called within this class; subclasses can override it.
        /// </summary>
        public virtual void ConfigureDefaults()
        { }

        private void Init()
        {

            imageView = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
            titleLabel = this.CreateView<XLabel>(view =>
            {
                view.TextColour = BrandColour.Stone2;

                view.Font = BrandFont.MuliRegular(20);
                view.HorizontalGravity = HorizontalGravity.Center;
                // 999 lines lets titles wrap to practically any length.
                view.MaximumLines = 999;
            });
            subtitleLabel = this.CreateView<XLabel>(view =>
            {
                view.TextColour = BrandColour.Stone2;
                view.Font = SystemFont.Light(14);
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 999;
            });
            loadingIndicator = this.CreateView<XSpinner>(view =>
            {
                view.Colour = BrandColour.Stone2;
            });
            button = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += (s, e) => { ButtonActioned?.Invoke(); };
            });
            // The placeholder starts hidden, before any content or loading state is shown.
            IsHidden = true;
            ReloadViewsNative();
            PostInit();
        }
        public string ButtonTitle
        {
            get { return buttonTitle; }
            // Text and visibility are updated together, e.g. setting "" blanks the text and hides
            // the button.
            set { buttonTitle = value; button.Text = value; ReloadViewsNative(); }
        }
    }
}
