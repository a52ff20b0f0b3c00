/*
 * Draws one step of a mini quest as a fixed-width collection item: a one-line title above a
 * horizontal track made of a left line, a status indicator and a right line. The constructor
 * creates the views, nests them (indicator images in a FrameLayout, the track in a LinearLayout,
 * title and track in a ConstraintLayout) and then applies constraints. Bind reads Step, IsFirst
 * and IsLast, so these must be set before it is called. It hides the outer lines on the first and
 * last items and looks up the step's status in App.UserData.QuestSteps. Setting Status restyles
 * the item through UpdateUI.
 */
using AndroidX.ConstraintLayout.Widget;
using Android.Content;
using WelbeBex.Graphics.Icons.MaterialDesign;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using System.Linq;
using static Android.Views.ViewGroup;
using Constraints = AndroidX.ConstraintLayout.Widget.ConstraintSet;
using Pelnetix.Models;
using Android.Widget;
using Android.Content.Res;
using Android.Views;

namespace Pelnetix.Views
{
	public class MiniQuestStepCollectionItem : XCollectionViewItem
	{
        ConstraintLayout layout;
        FrameLayout indicatorLayout;
        LinearLayout progressStack;

        /// <summary>
        /// A quarter of the screen width in points, converted with dp(), less half of Padding2,
        /// giving about four items per screen width with a small gap.
        /// </summary>
        public static readonly int DefaultWidth = (WelbeBex.Xplat.Bootstrapper.HostInfo.ScreenWidthPoints / 4f).dp() - Constants.Padding2 / 2;

        public Step Step;

        Status _Status;
        /// <summary>
        /// Every assignment runs UpdateUI, so the assignment in Bind restyles the item each time it
        /// is bound.
        /// </summary>
        Status Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Read by Bind to hide the left line on the first step and the right line on the last.
        /// </summary>
        public bool IsFirst;
        public bool IsLast;

        ILabel title;

        IContainerView leftLine;
        IContainerView rightLine;
        IImageView indicatorImage;
        IImageView inProgressIcon;

        public MiniQuestStepCollectionItem(Context context) : base(context)
        {
            // Views must exist before AddViews and ConfigureConstraints use them, and layout needs
            // its generated Id so the constraints can refer to it.
            InitialiseViews();

            layout = new ConstraintLayout(context);
            layout.Id = Android.Views.View.GenerateViewId();

            progressStack = new LinearLayout(Context);
            progressStack.Orientation = Android.Widget.Orientation.Horizontal;

            indicatorLayout = new FrameLayout(Context);

            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            // Both images share the FrameLayout: the 24 dp circle sits behind, and the 24 by 8 dp
            // dot or tick is drawn over it because it is added later.
            indicatorLayout.AddView(inProgressIcon.AsNative(), 24.dp(), 24.dp(), (config) => {
				config.Gravity = GravityFlags.CenterVertical;
			});

            indicatorLayout.AddView(indicatorImage.AsNative(), 24.dp(), 8.dp(), (config) => {
                config.Gravity = GravityFlags.Center;
            });

            // Width 0 with weight 1 on both lines splits the space beside the indicator equally,
            // which keeps the indicator centred in the item.
            progressStack.AddView(leftLine.AsNative(), 0, 1.dp(), (float)1, (config) => {
                config.Gravity = GravityFlags.CenterVertical;
            });
            progressStack.AddView(indicatorLayout, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, (config) => {
                config.Gravity = GravityFlags.CenterVertical;
            });
            progressStack.AddView(rightLine.AsNative(), 0, 1.dp(), (float)1, (config) => {
                config.Gravity = GravityFlags.CenterVertical;
            });

            layout.AddViews(title.AsNative(), progressStack);

            ((ViewGroup)View).AddView(layout, DefaultWidth, ViewGroup.LayoutParams.MatchParent);
        }

        void ConfigureConstraints()
        {
			var constraints = new Constraints();

            constraints.Connect(title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraints.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            // The track sits 4 dp under the title and spans the full width, while the title is
            // inset Padding2 on each side.
            constraints.Connect(progressStack.Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, 4.dp());
            constraints.Connect(progressStack.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraints.Connect(progressStack.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraints.ConstrainHeight(progressStack.Id, ViewGroup.LayoutParams.WrapContent);


            constraints.ApplyTo(layout);
        }
        
        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Height;

            title = this.CreateView<ILabel>(label =>
            {
				label.Font = BrandFont.MuliRegular(12);
                label.TextColour = BrandColour.NormalText;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                // One line only, so a long step name cannot push the track down.
                label.MaximumLines = 1;
            });

            indicatorImage = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
                view.Image = Image.FromBundle("dot");
            });
            inProgressIcon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
                view.Image = Image.FromBundle("indicator_circle");
            });
            leftLine = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Stone2;
            });
            rightLine = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Stone2;
            });
        }

        void UpdateUI()
        {
            // Locked and NotStarted look the same: plain dot, Stone4 title, no circle. InProgress
            // tints the dot Electric, makes the title semibold Stone1 and shows the circle.
            // Complete shows a tick with a Stone2 title. Any other value keeps the previous
            // styling.
            switch (Status)
            {
                case Status.Locked:
                case Status.NotStarted:
                    indicatorImage.Image = Image.FromBundle("dot");
                    title.TextColour = BrandColour.Stone4;
                    title.Font = BrandFont.MuliRegular(12);
                    inProgressIcon.IsHidden = true;
                    break;
                case Status.InProgress:
                    indicatorImage.Image = Image.FromBundle("dot").TintedImage(BrandColour.Electric);
                    title.TextColour = BrandColour.Stone1;
                    title.Font = BrandFont.MuliSemiBold(12);
                    inProgressIcon.IsHidden = false;
                    break;
                case Status.Complete:
                    indicatorImage.Image = Image.FromBundle("tick");
                    title.TextColour = BrandColour.Stone2;
                    title.Font = BrandFont.MuliRegular(12);
                    inProgressIcon.IsHidden = true;
                    break;
                default:
                    break;
            }
        }

        public override void Bind()
        {
            title.Text = Step.Type.FriendlyName();

            leftLine.IsHidden = IsFirst;
            rightLine.IsHidden = IsLast;

            // The first saved step whose ID matches this Step supplies the status.
            Status = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Status;
        }

        public override void Unbind()
        {

        }
    }
}
