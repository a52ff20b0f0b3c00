/*
 * Builds one Android list row for a quest step, drawn as part of a vertical timeline. The row has
 * a dot or tick indicator between two thin connector lines on the left, a title and a progress
 * subtitle in the middle, and a chevron on the right. The constructor creates the cross-platform
 * views, puts their native views in a ConstraintLayout that fills the row, and applies the
 * constraints. Bind fills the text from Step and from the user's matching quest-step record, and
 * hides the connectors at the ends of the list. It then sets Status, whose setter restyles the
 * row, while IsSelected tints the background.
 */
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Views {
	public class QuestStartedStepCollectionItem : XCollectionViewItem {

		private ConstraintLayout layout;

		public Step Step;
		private bool _isSelected;
		private Status _Status;

		public bool IsFirst;
		public bool IsLast;

		private ILabel title;
		private ILabel subtitle;
		private IContainerView upperLine;
		private IContainerView lowerLine;
		private IImageView indicatorImage;
		private IImageView arrowIcon;

		/// <summary>
		/// The order of the calls matters. The views must exist and the layout must have an id
		/// before AddViews places them. ConfigureConstraints runs last because it refers to the ids
		/// of the views and of the layout.
		/// </summary>
		public QuestStartedStepCollectionItem(Context context) : base(context) {
			InitialiseViews();

			layout = new ConstraintLayout(context);
			// The layout needs an id of its own because every constraint below uses layout.Id as
			// the parent anchor.
			layout.Id = Android.Views.View.GenerateViewId();

			AddViews();
			ConfigureConstraints();
		}

		public void AddViews() {
			layout.AddViews(
				title.AsNative(),
				subtitle.AsNative(),
				upperLine.AsNative(),
				lowerLine.AsNative(),
				indicatorImage.AsNative(),
				arrowIcon.AsNative()
			);

			((ViewGroup) View).AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		private void ConfigureConstraints() {
			// This 20dp value sets the height of the upper connector. It is also the gap above the
			// title and below the subtitle.
			int margin = 20.dp();
			var constraints = new ConstraintSet();

			constraints.Connect(upperLine.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top);
			// The connector starts at Padding + 10dp and is 1dp wide. The 24dp indicator starts at
			// Padding - 1dp, so its centre falls at Padding + 11dp, right on the line.
			constraints.Connect(upperLine.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding + 10.dp());
			constraints.ConstrainHeight(upperLine.AsNative().Id, margin);
			constraints.ConstrainWidth(upperLine.AsNative().Id, 1.dp());

			// The column is stacked top to bottom: upper line, 6dp gap, indicator, 6dp gap, lower
			// line.
			constraints.Connect(indicatorImage.AsNative().Id, (int) ConstraintSet.Top, upperLine.AsNative().Id, (int) ConstraintSet.Bottom, 6.dp());
			constraints.Connect(indicatorImage.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding - 1.dp());
			constraints.ConstrainWidth(indicatorImage.AsNative().Id, 24.dp());
			constraints.ConstrainHeight(indicatorImage.AsNative().Id, ConstraintSet.WrapContent);
			
			constraints.Connect(lowerLine.AsNative().Id, (int) ConstraintSet.Top, indicatorImage.AsNative().Id, (int) ConstraintSet.Bottom, 6.dp());
			constraints.Connect(lowerLine.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left, Constants.Padding + 10.dp());
			// The lower line is anchored to both the indicator and the row's bottom edge, so its
			// length follows the row height rather than a fixed value.
			constraints.Connect(lowerLine.AsNative().Id, (int) ConstraintSet.Bottom, layout.Id, (int) ConstraintSet.Bottom);
			constraints.ConstrainWidth(lowerLine.AsNative().Id, 1.dp());

			constraints.Connect(arrowIcon.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top, Constants.Padding);
			constraints.Connect(arrowIcon.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right, Constants.Padding);
			constraints.ConstrainWidth(arrowIcon.AsNative().Id, 24.dp());
			constraints.ConstrainHeight(arrowIcon.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top, margin);
			constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Left, indicatorImage.AsNative().Id, (int) ConstraintSet.Right, Constants.Padding + Constants.PaddingHalfed);
			constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Right, arrowIcon.AsNative().Id, (int) ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Top, title.AsNative().Id, (int) ConstraintSet.Bottom, 10.dp());
			constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Left, indicatorImage.AsNative().Id, (int) ConstraintSet.Right, Constants.Padding + Constants.PaddingHalfed);
			constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Right, arrowIcon.AsNative().Id, (int) ConstraintSet.Left, Constants.Padding);
			// Title and subtitle are chained from the layout top to the layout bottom with 20dp at
			// each end. This chain is what gives the text block its vertical extent.
			constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Bottom, layout.Id, (int) ConstraintSet.Bottom, margin);
			constraints.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

			constraints.ApplyTo(layout);
		}

		public bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				_isSelected = value;
				// The new background is applied as soon as the value is set, not on the next Bind.
				SetIsChecked(_isSelected);
			}
		}

		private Status Status {
			get {
				return _Status;
			}
			set {
				_Status = value;
				// Every assignment restyles the views, even when the value is unchanged. Bind is
				// the only place that assigns it.
				UpdateUI();
			}
		}

		private void InitialiseViews() {
			// The row's height is the dimension allowed to vary, which matches the text labels
			// wrapping their content.
			DynamicDimension = DimensionType.Height;

			title = this.CreateView<ILabel>(label => {
				label.Font = BrandFont.MuliRegular(20);
				label.TextColour = BrandColour.NormalText;
				label.VerticalGravity = VerticalGravity.Center;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
			});
			
			subtitle = this.CreateView<ILabel>(label => {
				label.Font = BrandFont.MuliRegular(14);
				label.TextColour = BrandColour.FieldTextDark;
				label.VerticalGravity = VerticalGravity.Center;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
			});

			indicatorImage = this.CreateView<IImageView>(view => {
				view.ScaleMode = ImageScaleMode.ScaleAspectFit;
				// The plain dot set here is the initial look until Bind sets a Status.
				view.Image = Image.FromBundle("dot");
			});

			arrowIcon = this.CreateView<IImageView>(view => {
				view.ScaleMode = ImageScaleMode.ScaleAspectFit;
				view.Image = Icon.Image("chevron-right", 25, BrandColour.Stone2);
			});

			upperLine = this.CreateView<IContainerView>(view => {
				view.BackgroundColour = BrandColour.Stone2;
			});

			lowerLine = this.CreateView<IContainerView>(view => {
				view.BackgroundColour = BrandColour.Stone2;
			});

		}

		private void SetIsChecked(bool isChecked) {
			// A selected row gets Sky4 at 30% opacity, and an unselected row goes back to white.
			BackgroundColour = isChecked ? BrandColour.Sky4.WithAlpha(0.3f) : WelbeBex.Xplat.UI.Colour.White;
		}

		private void UpdateUI() {
			var status = Status;
			
			switch (status) {
				// Locked and NotStarted share the same grey Stone4 regular style. A value that
				// matches no case leaves the previous styling in place.
				case Status.Locked: // Locked
				case Status.NotStarted: // Unlocked
					indicatorImage.Image = Image.FromBundle("dot");
					subtitle.TextColour = BrandColour.Stone4;
					title.TextColour = BrandColour.Stone4;
					arrowIcon.Image = Icon.Image("chevron-right", 25, BrandColour.Stone4);
					
					subtitle.Font = BrandFont.MuliRegular(14);
					title.Font = BrandFont.MuliRegular(20);
					break;
				case Status.InProgress: // Active
					// Only the active step gets a tinted dot and semibold text.
					indicatorImage.Image = Image.FromBundle("dot").TintedImage(BrandColour.Electric);
					subtitle.TextColour = BrandColour.Stone1;
					title.TextColour = BrandColour.Stone1;
					arrowIcon.Image = Icon.Image("chevron-right", 25, BrandColour.Stone1);

					subtitle.Font = BrandFont.MuliSemiBold(14);
					title.Font = BrandFont.MuliSemiBold(20);
					break;
				case Status.Complete: // Complete
					indicatorImage.Image = Image.FromBundle("tick");
					subtitle.TextColour = BrandColour.Stone2;
					title.TextColour = BrandColour.Stone2;
					arrowIcon.Image = Icon.Image("chevron-right", 25, BrandColour.Stone2);
					
					subtitle.Font = BrandFont.MuliRegular(14);
					title.Font = BrandFont.MuliRegular(20);
					break;
			}
		}

		/// <summary>
		/// IsFirst, IsLast and Step must be assigned before Bind runs. The user's record is found
		/// by matching Step.ID, and its Points are shown against the step's total: 30 earned of 50
		/// gives "30 / 50".
		/// </summary>
		public override void Bind() {
			title.Text = Step.Title;
			subtitle.Text = $"{Step.Points} POINTS";

			var points = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Points;
			subtitle.Text = $"{points} / {Step.Points}";

			upperLine.IsHidden = IsFirst;
			lowerLine.IsHidden = IsLast;
			
			// Assigning Status last means the colours and fonts are applied after the text is in
			// place.
			Status = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Status;
		}

		public override void Unbind() { }
	}
}
