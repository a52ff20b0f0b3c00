/*
 * A collection-view cell showing one achievement: an image, date, title and HTML intro, and, when
 * expanded, HTML content plus the matching quest's percentage score in a circle. The constructor
 * creates the cross-platform views, puts them in a native ConstraintLayout and pins them in a
 * vertical stack, with date and title beside a square image at the top right. Bind reads the
 * Achievement and Quest fields, which must be set first, fills the views, then applies the
 * Collapsed flag. Setting Collapsed only stores the flag, so visibility and the chevron change on
 * the next Bind.
 */
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix;
using Pelnetix.Models;
using static Pelnetix.Extensions;

namespace Pelnetix.Views
{
	public class AchievementDetailCollectionItem : XCollectionViewItem
	{
		private ConstraintLayout layout;

		private ILabel subtitle;
		private ILabel description;


		// MARK: - Properties.

		public Achievement Achievement;

		/// <summary>
		/// Supplies the ID used to find the user's own quest in Bind and the background colour of
		/// the score circle.
		/// </summary>
		public Quest Quest;

		/// <summary>
		/// Starts true, matching the Gone visibility and down chevron set during construction.
		/// </summary>
		bool _collapsed = true;

		ILabel date;
		ILabel title;
		IImageView imageView;

		IImageView arrowView;
		ILabel scoreLabel;
		ILabel scoreValue;

		// MARK: - Constructors.

		public AchievementDetailCollectionItem (Context context) : base (context)
		{
			// Views must exist before AddViews and ConfigureConstraints use their native views and
			// Ids.
			InitialiseViews ();

			layout = new ConstraintLayout (context);
			// The layout needs an Id because every parent-edge constraint below targets layout.Id.
			layout.Id = View.GenerateViewId ();

			AddViews ();
			ConfigureConstraints ();
		}

		// MARK: - LifeCycle.

		public void AddViews ()
		{
			// Children must already be inside the layout when ConfigureConstraints runs, since
			// ConstraintSet.ApplyTo only affects the layout's own children.
			layout.AddViews (
				imageView.AsNative (),
				date.AsNative (),
				title.AsNative (),
				subtitle.AsNative (),
				description.AsNative (),
				arrowView.AsNative (),
				scoreValue.AsNative (),
				scoreLabel.AsNative ());

			(View as ViewGroup).AddView (layout, -1, -1);

			// Clips the whole cell to 15dp rounded corners; the 4dp elevation draws a shadow
			// around that outline.
			ClipToOutline = true;
			OutlineProvider = new RoundedCornerOutlineProvider (15.dp ());
			Elevation = 4.dp ();

			scoreValue.AsNative ().ClipToOutline = true;
			// A 40dp radius on the 80dp-square score label makes it a circle.
			scoreValue.AsNative ().OutlineProvider = new RoundedCornerOutlineProvider (40.dp ());
		}

		void SetupViewsNative ()
		{
			// Called at the end of InitialiseViews, so subtitle and description are the last views
			// created.
			subtitle = (this as View).CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliBold(16);
				view.LineTruncationMode = LineTruncation.None;
			});

			description = (this as View).CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.VerticalGravity = VerticalGravity.Top;
				view.TextColour = BrandColour.Stone2;
				view.Font = BrandFont.MuliRegular(14);
				view.LineTruncationMode = LineTruncation.None;
			});
		}

		private void ConfigureConstraints()
		{
			var Constraints = new ConstraintSet ();
			var layout = this.layout;

			// The image sits in the top-right corner, 70dp square; date and title run from the
			// left edge to the image's left side so their text wraps before it.
			Constraints.Connect(imageView.AsNative ().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
			Constraints.Connect (imageView.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			Constraints.ConstrainWidth (imageView.AsNative ().Id, 70.dp ());
			Constraints.ConstrainHeight (imageView.AsNative ().Id, 70.dp ());

			Constraints.Connect(date.AsNative ().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
			Constraints.Connect (date.AsNative ().Id, ConstraintSet.Right, imageView.AsNative ().Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.Connect(date.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.ConstrainHeight (date.AsNative ().Id, ConstraintSet.WrapContent);


			Constraints.Connect(title.AsNative ().Id, ConstraintSet.Top, date.AsNative ().Id, ConstraintSet.Bottom, 5.dp ());
			Constraints.Connect (title.AsNative ().Id, ConstraintSet.Right, imageView.AsNative ().Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.Connect(title.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.ConstrainHeight (title.AsNative ().Id, ConstraintSet.WrapContent);

			// Subtitle and description span the full width, since the image is short enough to sit
			// beside date and title above them.
			Constraints.Connect(subtitle.AsNative ().Id, ConstraintSet.Top, title.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding);
			Constraints.Connect (subtitle.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			Constraints.Connect(subtitle.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.ConstrainHeight (subtitle.AsNative ().Id, ConstraintSet.WrapContent);

			Constraints.Connect(description.AsNative ().Id, ConstraintSet.Top, subtitle.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			Constraints.Connect (description.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			Constraints.Connect(description.AsNative ().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.ConstrainHeight (description.AsNative ().Id, ConstraintSet.WrapContent);

			// When description and scoreValue are Gone, ConstraintLayout treats them as zero-size,
			// so the arrow rises to sit under the subtitle and the cell shrinks.
			Constraints.Connect(scoreValue.AsNative ().Id, ConstraintSet.Top, description.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			Constraints.Connect (scoreValue.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			Constraints.ConstrainHeight (scoreValue.AsNative ().Id, 80.dp ());
			Constraints.ConstrainWidth (scoreValue.AsNative ().Id, 80.dp ());

			// The "Overall score:" label is centred on the circle's vertical middle, just left of
			// it.
			Constraints.CenterVertically (scoreLabel.AsNative ().Id, scoreValue.AsNative ().Id);
			Constraints.Connect(scoreLabel.AsNative ().Id, ConstraintSet.Right, scoreValue.AsNative ().Id, ConstraintSet.Left, Constants.Padding2);
			Constraints.ConstrainHeight (scoreLabel.AsNative ().Id, ConstraintSet.WrapContent);

			Constraints.Connect(arrowView.AsNative ().Id, ConstraintSet.Top, scoreValue.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			Constraints.Connect (arrowView.AsNative ().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
			// Pinning the arrow to both scoreValue and the layout bottom closes the vertical
			// chain, so the stacked content sets the cell's height.
			Constraints.Connect (arrowView.AsNative ().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
			Constraints.ConstrainHeight (arrowView.AsNative ().Id, 25.dp ());
			Constraints.ConstrainWidth (arrowView.AsNative ().Id, 25.dp ());

			Constraints.ApplyTo (layout);

			// Hidden at start to match the default collapsed state; UpdateUINative later toggles
			// these same three views.
			description.AsNative ().Visibility = ViewStates.Gone;
			scoreValue.AsNative ().Visibility = ViewStates.Gone;
			scoreLabel.AsNative ().Visibility = ViewStates.Gone;
		}

		void LoadImage(string url)
		{
			// A null or empty URL leaves the image as it is; Unbind has cleared it when called
			// before this Bind.
			if (!string.IsNullOrEmpty(url))
			{
				imageView.SetImageFromURL (url);
			}
		}

		private void UpdateUINative ()
		{
			description.AsNative ().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
			scoreValue.AsNative ().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
			scoreLabel.AsNative ().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;

			// Down chevron while collapsed, up while expanded.
			arrowView.Image = Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25.0f, BrandColour.Stone2);
		}

		public bool Collapsed
        {
            get
            {
				return _collapsed;
            }

            set
            {
				_collapsed = value;
            }
        }

		private void InitialiseViews()
		{
			DynamicDimension = DimensionType.None;
			BackgroundColour = Colour.White;

			imageView = this.CreateView<IImageView>(view =>
			{
				view.ScaleMode = ImageScaleMode.ScaleAspectFill;
			});

			date = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone3;
				view.Font = BrandFont.MuliBold(13);
			});

			title = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliBold(24);
			});

			arrowView = this.CreateView<IImageView>(view =>
			{
				// The default down chevron matches the initial collapsed state.
				view.Image = Icon.Image("chevron-down", 25.0f, BrandColour.Stone2);
				view.ScaleMode = ImageScaleMode.ScaleAspectFill;
			});

			scoreLabel = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliBold(16);
				view.Text = "Overall score:";
				});

			scoreValue = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				view.TextColour = Colour.White;
				view.Font = BrandFont.MuliExtraBold(24);
			});

			SetupViewsNative ();
		}

		// MARK: - Methods.

		public override void Bind ()
		{
			date.Text = Achievement.DateFormatted ();
			title.Text = Achievement.Title;
			subtitle.SetHTMLText (Achievement.Intro);
			description.SetHTMLText (Achievement.Content);

			// Matches the user's quest by comparing its ID as a string with Quest.ID; a match must
			// exist, as the result is used without a null check.
			var quest = App.UserData.Quests.FirstOrDefault (q => q.ID.ToString () == Quest.ID);
			// Progress comes from the user's copy, for example PointsPercent 75 shows "75%", while
			// the colour comes from the Quest field.
			scoreValue.Text = $"{quest.PointsPercent}%";
			scoreValue.BackgroundColour = Colour.FromString (Quest.ColorHexString);

			LoadImage (Achievement.ImageURL);

			// Applies the current Collapsed value to visibility and the arrow, so a recycled cell
			// reflects the flag set before this Bind.
			UpdateUINative ();
		}

		public override void Unbind ()
		{
			// Only the image is cleared; every text field is overwritten by the next Bind.
			imageView.Image = null;
		}
	}
}
