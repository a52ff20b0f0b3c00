/*
 * Draws one chart legend entry: a small coloured marker next to a quest title, laid out in a
 * horizontal row. The quest field must be set before binding, because Bind and BindNative both
 * read its title and hex colour.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
	public class ChartLegendCollectionItem : XCollectionViewItem
	{
		public Quest quest;
		
		XContainerView indicatorView;
		ILabel title;

		public ChartLegendCollectionItem(Context context) : base(context)
		{
			// InitialiseViews must come first because ConfigureViews adds the views it creates.
			this.InitialiseViews();
			this.ConfigureViews();
		}

		public void ConfigureViews()
		{
			LinearLayout stack = new LinearLayout(this.Context)
			{
				Orientation = Orientation.Horizontal,
			};
			// A fixed 16dp square marker, vertically centred against the title.
			stack.AddView(this.indicatorView.AsNative(), 16.dp(), 16.dp(), (LinearLayout.LayoutParams config) =>
			{
				config.Gravity = GravityFlags.CenterVertical;
			});
			stack.AddView(this.title.AsNative(), -2, 40.dp(), (LinearLayout.LayoutParams config) =>
			{
				config.LeftMargin = 5.dp();
				config.Gravity = GravityFlags.CenterVertical;
			});
			this.AddView(stack, -1, -1);
		}

		public override void BindNative()
		{
			base.BindNative();
			Colour indicatorColour = Colour.FromString(this.quest.ColorHexString);
			Colour indicatorOutlineColour = indicatorColour.LegendIndicatorOutlineForColour();
			// Draws the marker with the fill colour and an outline shade derived from it, passing
			// 8dp (half the 16dp marker size) and 1dp.
			this.indicatorView.AsNative().SetLayerBorderDrawable(8.dp(), 1.dp(), indicatorOutlineColour, indicatorColour);
		}

		void InitialiseViews()
		{
			this.DynamicDimension = DimensionType.Height;
			this.title = this.CreateView<ILabel>((label) =>
			{
				label.Font = BrandFont.MuliLight(10f);
				label.TextColour = BrandColour.Stone1;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.VerticalGravity = VerticalGravity.Center;
				label.LineTruncationMode = LineTruncation.TrailingEllipsis;
				// Long titles wrap to at most three lines within the 40dp row height, then end in
				// an ellipsis.
				label.MaximumLines = 3;
			});

			this.indicatorView = this.CreateView<XContainerView>((view) =>
			{
			});
		}

		public override void Bind()
		{
			this.title.Text = quest.Title;
			this.indicatorView.BackgroundColour = Colour.FromString(this.quest.ColorHexString);
		}

        /// <summary>
        /// Nothing is reset here; the next Bind overwrites the title and colour.
        /// </summary>
        public override void Unbind()
        {
        }
    }
}
