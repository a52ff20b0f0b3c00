/*
 * Builds one rounded, elevated card that shows an offer's title above a fixed-height "request
 * session" button, and passes button taps to whoever sets RedeemActioned. The constructor creates
 * the child views first, then the ConstraintLayout that holds them, then adds them and applies
 * constraints, and each step relies on the previous one. Bind fills in the title from offer, so
 * offer must be assigned before Bind runs.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using DroidExtensions = WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class RedeemPointsCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// Single container for the title and button; every constraint in ConfigureConstraints is
        /// measured against its edges.
        /// </summary>
        ConstraintLayout layout;

        public Offer offer;
        /// <summary>
        /// Raised through a null-conditional call from the button handler, so leaving it unset just
        /// makes taps do nothing.
        /// </summary>
        public Action RedeemActioned;

        ILabel title;
        BigButton subscribeButton;

        public RedeemPointsCollectionItem(Context context) : base(context)
        {
            // Must run before AddViews, which passes title and subscribeButton to the layout and
            // would otherwise get nulls.
            InitialiseViews();

            layout = new ConstraintLayout(context);
            layout.Id = View.GenerateViewId();

            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            layout.AddViews(title.AsNative(),
                            subscribeButton.AsNative());

            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            ClipToOutline = true;
            OutlineProvider = new RoundedCornerOutlineProvider(DroidExtensions.dp(15));
            AsNative().Elevation = DroidExtensions.dp(5);
        }

        /// <summary>
        /// The title wraps its text under the top edge and the button sits below it with a fixed
        /// 58dp height pinned to the bottom, so the card's height is Padding2 + title height +
        /// Padding + 58dp + Padding2.
        /// </summary>
        void ConfigureConstraints()
        {
            var set = new ConstraintSet();
            var parent = layout;

            set.Connect(title.AsNative().Id, ConstraintSet.Top, parent.Id, ConstraintSet.Top, Constants.Padding2);
            set.Connect(title.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(title.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(subscribeButton.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(subscribeButton.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(subscribeButton.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding2);
            set.Connect(subscribeButton.AsNative().Id, ConstraintSet.Bottom, parent.Id, ConstraintSet.Bottom, Constants.Padding2);
            set.ConstrainHeight(subscribeButton.AsNative().Id, DroidExtensions.dp(58));

            // Works only because AddViews already made both views children of the layout, since
            // the set finds them by Id.
            set.ApplyTo(parent);
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Height;

            title = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;

                view.TextColour = BrandColour.Orange1;
                view.Font = BrandFont.MuliExtraBold(24);
            });

            subscribeButton = this.CreateView<BigButton>((view) =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Text = "request session";

                view.Actioned += (s, e) =>
                {
                    RedeemActioned?.Invoke();
                };
            });
        }

        public override void Bind()
        {
            BackgroundColour = BrandColour.Orange5;
            
            title.Text = offer.Title;
        }

        public override void Unbind()
        {
            // Drops the subscriber so a recycled card cannot fire the previous owner's handler.
            RedeemActioned = null;
        }
    }
}
