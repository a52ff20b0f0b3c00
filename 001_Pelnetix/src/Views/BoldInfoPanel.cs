/*
 * Shows a padded, rounded orange panel with a centred heading above centred body text. Both labels
 * start with fixed default wording that callers can replace through the public labels.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using WelbeBex.Xplat.UI;
using XLabel = WelbeBex.Xplat.UI.Droid.XLabel;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
	public class BoldInfoPanel : XContainerView
	{
		readonly LinearLayout contentStack;
		
		public XLabel HeadingLabel;
		public XLabel ContentLabel;

		public BoldInfoPanel(Context context) : base(context)
		{
			// Must run before the stack is built because it creates the two labels that are added
			// to it below.
			this.Initialise();

			// Configure appearance
			this.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
			// Clips the content to the 15dp rounded outline, so the background corners come out
			// rounded.
			this.ClipToOutline = true;
			
			// Add subviews
			this.contentStack = new LinearLayout(context)
			{
				Orientation = Orientation.Vertical,
			};
			// Width -1 fills the stack and height -2 wraps the text, so the panel grows with the
			// length of the labels.
			contentStack.AddView(this.HeadingLabel, -1, -2, (LinearLayout.LayoutParams layout) => { });
			contentStack.AddView(this.ContentLabel, -1, -2, (LinearLayout.LayoutParams layout) => {
				layout.TopMargin = Constants.Padding;
			});
			
			// The stack gets equal padding on all four sides, and the content label also sits one
			// padding below the heading.
			this.AddView(contentStack, -1, -2, (FrameLayout.LayoutParams layout) =>
			{
				layout.LeftMargin = Constants.Padding;
				layout.TopMargin = Constants.Padding;
				layout.RightMargin = Constants.Padding;
				layout.BottomMargin = Constants.Padding;
			});
		}
		
		private void Initialise()
		{
			// Configure subviews
			this.BackgroundColour = BrandColour.Orange5;
			
			this.HeadingLabel = this.CreateView<XLabel>(view =>
			{
				view.Text = "The skills you need now";
				view.TextColour = BrandColour.Orange1;
				view.Font = BrandFont.MuliExtraBold(36);
				
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
			});

			this.ContentLabel = this.CreateView<XLabel>(view =>
			{
				view.Text = "Win potions and power-ups after completing mini quests. They'll be displayed here.";
				view.TextColour = BrandColour.Orange1;
				view.Font = BrandFont.MuliRegular(16);
				
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
			});
		}
	}
}
