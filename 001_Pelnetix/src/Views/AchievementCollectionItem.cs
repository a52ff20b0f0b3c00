/*
 * Builds a white, rounded card for one achievement in a collection, with an image on the left, a
 * bold title beside it and a subtitle of up to two lines beneath the title. The constructor runs
 * in a fixed order. InitialiseViews creates the three child views, then the ConstraintLayout is
 * created, AddViews places the children in it and the layout in the item, and ConfigureConstraints
 * positions them by view id. Bind copies the current Achievement into the views. Unbind clears the
 * image, because LoadImage leaves the old picture in place when the next URL is empty.
 */
#pragma warning disable 649


using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
	public class AchievementCollectionItem : XCollectionViewItem
	{
		/// <summary>
		/// The screen width in points is converted with dp() and three padding widths are
		/// subtracted. Both sizes are static readonly, so they are computed once, when the class is
		/// first used.
		/// </summary>
		public static readonly int DefaultWidth = ((int)Bootstrapper.HostInfo.ScreenWidthPoints).dp() - Constants.Padding * 3;
		public static readonly int DefaultHeight = 128.dp();

		ConstraintLayout layout;
		ILabel subtitle;

		public Achievement Achievement;
		ILabel title;
		IImageView imageView;

		public AchievementCollectionItem(Context context) : base(context)
		{
			InitialiseViews();
			// The layout needs a generated id because ConfigureConstraints attaches the children
			// to it through parentLayout.Id.
			layout = new ConstraintLayout(context) { Id = View.GenerateViewId() };
			AddViews();
			ConfigureConstraints();
		}

		public void AddViews()
		{
			layout.AddViews(
				imageView.AsNative(),
				title.AsNative(),
				subtitle.AsNative()
			);
			View.AddView(layout, DefaultWidth, DefaultHeight);

			// Clipping to the outline makes the children follow the 15dp rounded corners, and the
			// elevation casts its shadow from that same outline.
			ClipToOutline = true;
			OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
			Elevation = 5.dp();
		}

		void SetupViewsNative()
		{
			subtitle = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 2;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliRegular(12);
			});
		}

		private void ConfigureConstraints()
		{
			ConstraintSet constraints = new ConstraintSet();

			var parentLayout = layout;

			// The image is fixed at 50dp square and offset by Constants.Padding2 from the parent's
			// top and left edges.
			constraints.Connect(imageView.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top, parentLayout.Id, (int)ConstraintLayout.LayoutParams.Top, Constants.Padding2);
			constraints.Connect(imageView.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left, parentLayout.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding2);
			constraints.ConstrainWidth(imageView.AsNative().Id, 50.dp());
			constraints.ConstrainHeight(imageView.AsNative().Id, 50.dp());

			// The title and subtitle both start Padding2 to the right of the image and end
			// Padding2 before the parent's right edge. The subtitle sits 10dp below the title.
			constraints.Connect(title.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top, imageView.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top);
			constraints.Connect(title.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left, imageView.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding2);
			constraints.Connect(title.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right, parentLayout.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding2);
			constraints.ConstrainHeight(title.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);

			constraints.Connect(subtitle.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top, title.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, 10.dp());
			constraints.Connect(subtitle.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right, parentLayout.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding2);
			constraints.Connect(subtitle.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left, imageView.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding2);
			constraints.Connect(subtitle.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, parentLayout.Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
			constraints.ConstrainHeight(subtitle.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);

			constraints.ApplyTo(parentLayout);
		}

		void LoadImage(string url)
		{
			if (string.IsNullOrEmpty(url) == false)
			{
				imageView.SetImageFromURL(url);
			}
		}

		void InitialiseViews()
		{
			DynamicDimension = DimensionType.Width;
			BackgroundColour = Colour.White;
			imageView = this.CreateView<IImageView>(view =>
			{
				view.ScaleMode = ImageScaleMode.ScaleAspectFit;
			});
			title = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliBold(18);
			});
			SetupViewsNative();
		}

		public override void Bind()
		{
			// Achievement must be assigned before Bind runs, because a null value throws on this
			// line.
			title.Text = Achievement.Title;
			subtitle.SetHTMLText(Achievement.Intro);
			LoadImage(Achievement.ImageURL);
		}

		public override void Unbind()
		{
			imageView.Image = null;
		}
	}
}
