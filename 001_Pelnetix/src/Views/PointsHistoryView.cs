/*
 * Shows a single row of points history, with the date at the left, the amount at the right and the
 * title filling the space between. The constructor copies the UserPoint's date, title and value
 * into the labels, then builds the layout and constrains it. The labels must exist before
 * AddViewsNative adds them, and the layout must hold them before SetupConstraintsNative applies a
 * set to it. The view is built on App.Activity rather than on a context passed in.
 */
using Android.Content;
using Android.Media;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class PointsHistoryView : XContainerView
    {
        /// <summary>
        /// Created in AddViewsNative; SetupConstraintsNative relies on it and on its generated Id.
        /// </summary>
        ConstraintLayout layout;
        ILabel dateLabel;
        ILabel titleLabel;
       
        ILabel amountLabel;

        public PointsHistoryView(UserPoint point) : base(App.Activity)
        {
            Initialise();

            dateLabel.Text = point.Date;
            titleLabel.Text = point.Title;
            // The value is shown as plain ToString output, with no sign or unit added.
            amountLabel.Text = point.Value.ToString();

            AddViewsNative();
            SetupConstraintsNative();
        }

        public void AddViewsNative()
        {
            layout = new ConstraintLayout(Context);
            layout.Id = View.GenerateViewId();

            layout.AddViews(new View[] {
                dateLabel.AsNative(),
                titleLabel.AsNative(),
                amountLabel.AsNative(),
            });

            this.AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);

        }

        private void SetupConstraintsNative()
        {
            var constraintSet = new ConstraintSet();

            // Connecting both top and bottom to the parent centres each label vertically in the
            // row.
            constraintSet.Connect(dateLabel.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(dateLabel.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintSet.Connect(dateLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            constraintSet.ConstrainHeight(dateLabel.AsNative().Id, ConstraintSet.WrapContent);
            // Date and amount wrap their text to keep their natural width, and the title takes
            // what is left.
            constraintSet.ConstrainWidth(dateLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(amountLabel.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(amountLabel.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintSet.Connect(amountLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            constraintSet.ConstrainHeight(amountLabel.AsNative().Id, ConstraintSet.WrapContent);
            constraintSet.ConstrainWidth(amountLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(titleLabel.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            // The title sits between date and amount with a Constants.Padding gap on both sides,
            // so a long date or amount narrows it.
            constraintSet.Connect(titleLabel.AsNative().Id, ConstraintSet.Left, dateLabel.AsNative().Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(titleLabel.AsNative().Id, ConstraintSet.Right, amountLabel.AsNative().Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(titleLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            constraintSet.ConstrainHeight(titleLabel.AsNative().Id, ConstraintSet.WrapContent);
         
            constraintSet.ApplyTo(layout);
        }

        private void Initialise()
        {
            BackgroundColour = BrandColour.Blank;

            dateLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliMedium(16);
                // Each of the three labels is limited to a single line.
                view.MaximumLines = 1;
                view.TextColour = BrandColour.Stone3;
            });

            titleLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(16);
                view.MaximumLines = 1;
                view.TextColour = BrandColour.FieldTextDark;
            });

            amountLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliMedium(16);
                view.MaximumLines = 1;
                // Right gravity keeps the amount text flush with the row's right edge.
                view.HorizontalGravity = HorizontalGravity.Right;
                view.TextColour = BrandColour.FieldTextDark;
            });

        }
    }
}
