/*
 * Shows a rounded card with a title, a 1dp separator and a large gradient-coloured points number,
 * stacked from top to bottom. The constructor creates the three child views, places them in a
 * constraint layout that fills the card, clips to 15dp rounded corners and then chains them
 * vertically. TitleText and Points are write-only: the title goes straight to its label, and
 * Points sets the number's text and shrinks its font as the number gets longer.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class PointsView : XControl
    {
        ConstraintLayout constraintLayout;
        ILabel TitleLabel;
        /// <summary>
        /// A 1dp bar between the title and the points, coloured Orange1.
        /// </summary>
        XContainerView SeparatorView;
        
        /// <summary>
        /// Its gradient start and end colours are set in Initialise.
        /// </summary>
        GradientLabel PointsLabel;

        public PointsView(Context context): base(context)
        {
            Initialise();

            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = View.GenerateViewId();

            constraintLayout.Id = View.GenerateViewId();
            this.AddView(constraintLayout, LayoutParams.MatchParent, LayoutParams.MatchParent);

            constraintLayout.AddViews(new View[] {
                TitleLabel.AsNative(),
                PointsLabel.AsNative(),
                SeparatorView.AsNative()
            });

            // Clipping to the outline rounds the card's corners to 15dp and cuts any child drawing
            // that crosses them.
            this.AsNative().ClipToOutline = true;
            this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());

            // Runs last because ApplyTo sets constraints on children already placed in the layout.
            SetConstraints();
        }

        private void SetConstraints()
        {
            var constraintSet = new ConstraintSet();

            // The title is pinned to the top with side padding only, with no top margin.
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Top, constraintLayout.Id, ConstraintSet.Top);
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Right, constraintLayout.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Left, constraintLayout.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.ConstrainHeight(TitleLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Top, TitleLabel.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Left, constraintLayout.Id, ConstraintSet.Left);
            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Right, constraintLayout.Id, ConstraintSet.Right);
            // The height is fixed at 1dp, and the width comes from the left and right connections.
            constraintSet.ConstrainHeight(SeparatorView.AsNative().Id, 1.dp());

            constraintSet.Connect(PointsLabel.AsNative().Id, ConstraintSet.Top, SeparatorView.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(PointsLabel.AsNative().Id, ConstraintSet.Right, constraintLayout.Id, ConstraintSet.Right);
            constraintSet.Connect(PointsLabel.AsNative().Id, ConstraintSet.Left, constraintLayout.Id, ConstraintSet.Left);
            // Only the points label reaches the bottom, which closes the vertical chain of title,
            // separator and points that sets the card's height.
            constraintSet.Connect(PointsLabel.AsNative().Id, ConstraintSet.Bottom, constraintLayout.Id, ConstraintSet.Bottom);
            constraintSet.ConstrainHeight(PointsLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(constraintLayout);
        }

        private void Initialise()
        {
            TitleLabel = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                // MaximumLines 0 and centred gravity are given to the title, while the points
                // label below is kept to one line.
                view.HorizontalGravity = HorizontalGravity.Centered;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliBold(25);
            });

            SeparatorView = this.CreateView<XContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Orange1;
            });

            PointsLabel = this.CreateView<GradientLabel>(view =>
            {
                view.MaximumLines = 1;
                view.HorizontalGravity = HorizontalGravity.Centered;
                view.StartColour = Colour.FromString("#FF2F00");
                view.EndColour = Colour.FromString("#276AFF");
            });
        }

        public string TitleText
        {
            set
            {
                TitleLabel.Text = value;
            }
        }

        public int Points
        {
            set
            {
                ((TextView)PointsLabel).Text = value.ToString();

                int fontSize = 65;

                // Length counts a minus sign too, so -12 is 3 characters and gets 60. Six or more
                // characters get the smallest size, 50.
                switch (value.ToString().Length)
                {
                    case 1: fontSize = 65; break;
                    case 2: fontSize = 65; break;
                    case 3: fontSize = 60; break;
                    case 4: fontSize = 55; break;
                    case 5: fontSize = 50; break;
                    default: fontSize = 50; break;
                }

                // The font is rebuilt on every assignment; for example, 1500 has four characters
                // and gets size 55.
                PointsLabel.Font = BrandFont.MuliRegular(fontSize);
            }
        }
    }
}
