/*
 * Builds a rounded, elevated card that stacks a white bold title, a white regular subtitle and an
 * orange filled button inside a ConstraintLayout. The constructor creates the three children
 * first, then adds them, styles the card and connects them with a ConstraintSet, because the
 * constraints read the children's ids. Text comes in through write-only properties. A tap on the
 * button is passed on to listeners through ButtonActioned, with the card as sender.
 */
using System;
using Android.Content;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.View;
using Android.Views.Animations;
using Android.Graphics.Drawables;
using View = Android.Views.View;
using Android.Graphics;
using AndroidX.ConstraintLayout.Widget;

namespace Pelnetix.Views
{

    public class FirstTimeQuestView : XContainerView
    {

        private ConstraintLayout constraintLayout;

        private ILabel titleLabel;
        private ILabel subtitle;
        private BigButton button;
        /// <summary>
        /// This is a public delegate field rather than an event, so callers can assign or invoke it
        /// directly. It always receives this card as sender and empty arguments, never the button
        /// or the original arguments.
        /// </summary>
        public EventHandler ButtonActioned;

        public FirstTimeQuestView(Context context) : base(context)
        {
            // This must run first, because AddViews and SetConstraints below read titleLabel,
            // subtitle and button, which stay null until Initialise assigns them.
            Initialise();
            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = GenerateViewId();
            constraintLayout.Id = GenerateViewId();
            AddView(constraintLayout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            constraintLayout.AddViews(titleLabel.AsNative(), subtitle.AsNative(), button.AsNative());
            // Clipping to the outline trims the children to the provider's 15dp rounded corners,
            // and the 5dp elevation casts a shadow shaped by that same outline.
            this.AsNative().ClipToOutline = true;
            this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            this.AsNative().Elevation = (float)5.dp();
            SetConstraints();
        }

        private void SetConstraints()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();

            // The title is pinned to the layout's top, start and end with Padding and wraps its
            // height, so a long title grows downward and pushes the views below it down.
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, Constants.Padding);
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, Constants.Padding);
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, Constants.Padding);
            constraints.ConstrainHeight(titleLabel.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.WrapContent);

            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, Constants.Padding);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, Constants.Padding);
            constraints.ConstrainHeight(subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.WrapContent);

            // The button sits PaddingDoubled below the subtitle, which gives a wider gap than the
            // Padding used between title and subtitle.
            constraints.Connect(button.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.PaddingDoubled);
            constraints.Connect(button.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, Constants.Padding);
            constraints.Connect(button.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, Constants.Padding);
            // Tying the button's bottom to the layout's bottom closes the vertical chain. The
            // content then needs Padding + title + Padding + subtitle + PaddingDoubled + 58dp +
            // Padding of height.
            constraints.Connect(button.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(button.AsNative().Id, 58.dp());

            // None of the Connect or ConstrainHeight calls take effect until ApplyTo copies them
            // onto the layout's children.
            constraints.ApplyTo(constraintLayout);
        }

        private void Initialise()
        {
            titleLabel = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliBold(21);
            });

            subtitle = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                view.TextColour = Colour.White;
                view.Font = BrandFont.MuliRegular(16);
            });

            button = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += buttonActioned;
            });
        }

        private void buttonActioned(object sender, EventArgs e)
        {
            ButtonActioned?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Title, Subtitle and ButtonTitle are set-only. Each writes straight to its child view,
        /// and there is no getter to read the text back.
        /// </summary>
        public string Title
        {
            set
            {
                titleLabel.Text = value;
            }
        }
        public string Subtitle
        {
            set
            {
                subtitle.Text = value;
            }
        }
        public string ButtonTitle { set => button.Text = value; }
    }
}
