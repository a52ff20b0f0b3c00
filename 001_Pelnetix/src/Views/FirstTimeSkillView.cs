/*
 * Builds a bordered card with an orange extra-bold title above a tappable, underlined orange text
 * button, laid out in a ConstraintLayout. As in the quest card, the constructor calls Initialise
 * to create both children before adding them and wiring constraints, since SetConstraints relies
 * on their ids. The title and button text are set through write-only properties. A tap on the text
 * button raises Actioned with this card as sender.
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
using Android.Util;
using Android.Animation;
using static Google.Android.Material.Shape.ShapeAppearanceModel;
using Android.Views;
using Android.Text;

namespace Pelnetix.Views
{
    public class FirstTimeSkillView : XContainerView
    {

        private ConstraintLayout constraintLayout;

        private ILabel titleLabel;
        private ITextButton subtitle;

        public FirstTimeSkillView(Context context) : base(context)
        {
            Initialise();
            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = GenerateViewId();
            constraintLayout.Id = GenerateViewId();
            AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            constraintLayout.AddViews(titleLabel.AsNative(), subtitle.AsNative());
            this.AsNative().ClipToOutline = true;
            // Instead of an elevation shadow, this card gets its frame from a border layer built
            // from 15dp, 1dp, Orange1 and a transparent colour. ClipToOutline keeps the children
            // inside the view's outline.
            this.AsNative().SetLayerBorderDrawable(15.dp(), 1.dp(), BrandColour.Orange1, Colour.Transparent);
            // Left gravity is set on the native XTextButton after it is created, alongside the
            // TextAlignment chosen in Initialise.
            subtitle.AsNative<XTextButton>().Gravity = GravityFlags.Left;
            SetConstraints();
        }

        private void SetConstraints()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();

            // Every edge here uses Padding2. The text button's bottom is tied to the layout's
            // bottom, so the two wrap-height views together set the content height: Padding2 +
            // title + Padding2 + button + Padding2.
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, Constants.Padding2);
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, Constants.Padding2);
            constraints.Connect(titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, Constants.Padding2);
            constraints.ConstrainHeight(titleLabel.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.WrapContent);

            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, titleLabel.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Start, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.End, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, constraintLayout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding2);
            constraints.ConstrainHeight(subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.WrapContent);

            constraints.ApplyTo(constraintLayout);
        }

        private void Initialise()
        {
            titleLabel = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                view.TextColour = BrandColour.Orange1;
                view.Font = BrandFont.MuliExtraBold(24);
            });

            subtitle = this.CreateView<XTextButton>(view =>
            {
                view.TextColour = BrandColour.Orange1;
                // When pressed, the text only fades to half alpha over a transparent background,
                // so the button reads as a plain link. The Subtitle setter reuses these same two
                // colours.
                view.HighlightedTextColour = BrandColour.Orange1.WithAlpha(0.5);
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliSemiBold(16);
                view.BorderWidth = 0;
                // This lambda forwards taps with this card as sender and empty arguments. Because
                // it is anonymous, it cannot be unsubscribed later.
                view.Actioned += (s, e) =>
                {
                    Actioned?.Invoke(this, EventArgs.Empty);
                };
                view.TextAlignment = Android.Views.TextAlignment.Center;
                view.MaximumLines = 0;
            });
        }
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
                // Each set rebuilds the text as underlined attributed text, using the current
                // TextColour for the normal state and its half-alpha version for the highlighted
                // state. A TextColour changed after Initialise is picked up on the next set.
                subtitle.SetUnderlinedAttributedButtonText(value, subtitle.TextColour, subtitle.TextColour.WithAlpha(0.5));
            }
        }
        /// <summary>
        /// Only the text button's tap raises this event, and the title label has no handler.
        /// </summary>
        public event EventHandler Actioned;
    }
}
