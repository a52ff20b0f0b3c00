/*
 * A rounded, elevated card showing the user's leaderboard message beside an icon. The constructor
 * builds the icon in Initialise, then the label, and puts both in a horizontal stack. The message
 * is read once from App.UserData here, while the icon is only loaded when Status is set, which
 * calls ReloadUI.
 */
using Android.Content;
using Android.Text;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;
using static Pelnetix.Constants;

namespace Pelnetix.Views {
	public class LeaderboardStatusView : XContainerView {

		private Android.Widget.LinearLayout contentStack;
		private ILabel textLabel;
		private IImageView imageView;

		public LeaderboardStatusView(Context context) : base(context) {

			// Must come first, since imageView is created here and added to the stack below.
			Initialise();

			this.AsNative().ClipToOutline = true;
			this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());

			this.AsNative().Elevation = 5.dp();

			contentStack = new Android.Widget.LinearLayout(context);

			textLabel = this.CreateView<ILabel>(config => {
				config.TextColour = BrandColour.Stone1;
				config.Font = BrandFont.MuliBold(16);
				config.MaximumLines = 999;
			});

			var native = (Android.Widget.TextView)textLabel.AsNative();

			var attr = "Last 30 days: " + App.UserData.Leaderboard.Message;
			var spanString = new SpannableString(attr);
			// Indices 0 to 12 cover the prefix "Last 30 days", drawn in the regular weight while
			// the message keeps the label's bold font.
			spanString.SetSpan(new TypefaceSpan(BrandFont.MuliRegular(16)), 0, 12, SpanTypes.ExclusiveExclusive);
			native.SetText(spanString, Android.Widget.TextView.BufferType.Spannable);

			contentStack.AddView(imageView.AsNative(), 32.dp(), 32.dp(), config => {
				config.LeftMargin = Padding2;
				config.TopMargin = Padding2;
			});
			// Width 0 with weight 1 lets the label take whatever width the 32dp icon leaves.
			contentStack.AddView(textLabel.AsNative(), 0, LayoutParams.WrapContent, 1, config => {
				config.LeftMargin = Padding2;
				config.TopMargin = Padding2;
				config.RightMargin = Padding2;
				config.BottomMargin = Padding2;
			});

			AddView(contentStack, LayoutParams.MatchParent, LayoutParams.WrapContent, config => {

			});
			
		}

		void Initialise() {
			imageView = this.CreateView<IImageView>(cfg => {
				cfg.ScaleMode = ImageScaleMode.AspectFit;
			});
		}

		public UserDataStatus Status {
			get { return status; }
			set {
				status = value;
				ReloadUI();
			}
		}

		private void ReloadUI() {
			// First place is passed separately so the icon helper can tell it apart from the
			// percentile alone.
			var isNumberOneValue = App.UserData.Leaderboard.Pos == 1;

			string name = Extensions.IconNameForPercentile(App.UserData.Leaderboard.Percentile, isNumberOneValue);
			imageView.Image = Image.FromBundle(name);
		}

		UserDataStatus status;
	}

}
