/*
 * Builds a square collection cell that shows a quest's title on a coloured, rounded-corner
 * background. The constructor creates a container and a label through CreateView, places both in a
 * ConstraintLayout, and sizes the container to a fixed square while the label fills it inside
 * padding. Quest and Sidekick must be assigned before Bind runs. Bind applies the quest's theme
 * colour only when both are set, but always sets the title and picks its font size from the title
 * length.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Logging;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Bootstrapper = WelbeBex.Xplat.Bootstrapper;
using R = Pelnetix.Resource;

namespace Pelnetix.Views
{
    public class RemainingQuestCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// Half the screen width in points, converted with dp(), minus Padding2.
        /// ConfigureConstraints uses it for both width and height, so the cell is square.
        /// </summary>
        public static readonly int DefaultWidth = ((int)Bootstrapper.HostInfo.ScreenWidthPoints / 2).dp() - Constants.Padding2;

        private ConstraintLayout layout;
        public Quest Quest;
        public Sidekick Sidekick;
        private ILabel title;
        private IContainerView container;

        public RemainingQuestCollectionItem(Context context) : base(context)
        {
            // Must run before the outline lines below, because they read container.
            InitialiseViews();
            Elevation = 5.dp();
            (container as IView).AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            (container as IView).AsNative().ClipToOutline = true;
            layout = new ConstraintLayout(context);
            // The layout needs an id because ConstraintSet.Connect refers to it by id.
            layout.Id = View.GenerateViewId();
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            Extensions.AddViews(layout, (container as IView).AsNative(), (title as IView).AsNative());
            ((ViewGroup)View).AddView(layout, -1, -1);
        }

        private void ConfigureConstraints()
        {
            var set = new ConstraintSet();

            set.Connect((container as IView).AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
            set.Connect((container as IView).AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect((container as IView).AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
            set.Connect((container as IView).AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            // Giving the container the same width and height keeps the cell square.
            set.ConstrainWidth((container as IView).AsNative().Id, DefaultWidth);
            set.ConstrainHeight((container as IView).AsNative().Id, DefaultWidth);

            // With margins on all four sides, the label is centred and inset by Padding2 from
            // every edge of the square.
            set.Connect((title as IView).AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);
            set.Connect((title as IView).AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect((title as IView).AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect((title as IView).AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);

            set.ApplyTo(layout);
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Width;
            container = CreateView<IContainerView>(this, view => { });
            title = CreateView<ILabel>(this, view =>
            {
                view.Font = BrandFont.MuliRegular(20f);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.TextColour = BrandColour.FieldTextDark;
            });
        }

        public override void Bind()
        {
            if (Sidekick != null && Quest != null)
            {
                (container as IView).BackgroundColour = Quest.ThemeColour();
                // The text colour comes from the same theme colour as the background.
                title.TextColour = Quest.ThemeColour().TextColourForBrandColour();

            }
            title.Text = Quest?.Title;
            // For example, a 20-character title gets size 18 and a 10-character title gets 22.
            // This replaces the size 20 set in InitialiseViews.
            var size = title.Text.Length >= 16 ? 18 : 22;
            title.Font = BrandFont.MuliRegular(size);
        }

        public override void Unbind()
        {
        }
    }

    public class RoundedCornerOutlineProvider : ViewOutlineProvider
    {
        int radius;

        public RoundedCornerOutlineProvider(int radius)
        {
            this.radius = radius;
        }

        public override void GetOutline(View view, Outline outline)
        {
            // The view's current size is read on each call, so the rounded outline follows the
            // view whenever its size changes.
            outline.SetRoundRect(0, 0, view.Width, view.Height, radius);
        }
    }
}
