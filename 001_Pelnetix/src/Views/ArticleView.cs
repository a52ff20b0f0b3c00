/*
 * Builds a rounded, elevated card that shows an article module: a header image, a bold title, a
 * clock icon with a reading-time line, and an HTML intro text. The constructor first creates the
 * child views, then nests them in a constraint layout inside a white container, and then applies
 * the constraints that stack them top to bottom. Assigning Module fills the views through
 * UpdateUI, so the card shows nothing until a module is set.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Newtonsoft.Json;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
	public class ArticleView : XControl
	{
		Models.Module _module;
		
		ConstraintLayout constraintLayout;
		IContainerView containerView;

		IImageView imageView;
		ILabel title;
		ILabel timeTitle;
		ILabel description;
		IImageView timeIcon;

		public ArticleView (Context context) : base (context)
		{
			// Must run before the views are added to the layout below, because it creates the
			// child views and those fields are null until then.
			Initialise ();

			constraintLayout = new ConstraintLayout (context);
			constraintLayout.Id = GenerateViewId ();
			constraintLayout.Id = GenerateViewId ();

			containerView = this.CreateView<IContainerView> (view => {
				view.BackgroundColour = Colour.White;
			});
			// Both sizes of -1 mean match-parent, so the white container and the constraint layout
			// fill the card.
			AddView (containerView.AsNative (), -1, -1);
			containerView.AsNative<WelbeBex.Xplat.UI.Droid.XContainerView> ().AddView (constraintLayout, -1, -1);

			constraintLayout.AddViews (new View[] {
				imageView.AsNative (),
				title.AsNative (),
				timeIcon.AsNative (),
				timeTitle.AsNative (),
				description.AsNative ()
			});
			
			// Content is clipped to the 15dp rounded outline so the header image follows the
			// corners, and the 5dp elevation casts a shadow from that outline.
			ClipToOutline = true;
			OutlineProvider = new RoundedCornerOutlineProvider (15.dp ());
			Elevation = 5.dp ();
			SetClipToPadding (false);
			SetClipChildren (false);

			// Runs last because the constraints refer to the native ids of views that are already
			// children of the layout.
			SetConstraints ();
		}

		void InitViewsNative()
        {
			description = this.CreateView<ILabel>(label =>
			{
				label.VerticalGravity = VerticalGravity.Top;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
				label.Font = BrandFont.MuliRegular(13f);
				label.TextColour = BrandColour.Stone1;
				label.LineTruncationMode = LineTruncation.TailTruncation;
				// Taps on the description label are passed on as a click on the whole card.
				label.AsNative().Click += (s, e) =>
				{
					PerformClick();
				};
			});
		}

		/// <summary>
		/// Stacks the views vertically: a full-width 194dp image, the title, a 24x24 clock icon
		/// with the reading time to its right, then the description. The description's bottom is
		/// tied to the layout's bottom, so the card's height follows the wrapped text.
		/// </summary>
		void SetConstraints ()
		{
			var set = new ConstraintSet ();
			var ctx = constraintLayout;
			set.Connect (imageView.AsNative ().Id, ConstraintSet.Top, ctx.Id, ConstraintSet.Top);
			set.Connect (imageView.AsNative ().Id, ConstraintSet.Left, ctx.Id, ConstraintSet.Left);
			set.Connect (imageView.AsNative ().Id, ConstraintSet.Right, ctx.Id, ConstraintSet.Right);
			set.ConstrainHeight (imageView.AsNative ().Id, 194.dp ());

			set.Connect (title.AsNative ().Id, ConstraintSet.Top, imageView.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect (title.AsNative ().Id, ConstraintSet.Left, ctx.Id, ConstraintSet.Left, Constants.Padding2);
			set.Connect (title.AsNative ().Id, ConstraintSet.Right, ctx.Id, ConstraintSet.Right, Constants.Padding2);
			set.ConstrainHeight (title.AsNative ().Id, ConstraintSet.WrapContent);

			set.Connect (timeIcon.AsNative ().Id, ConstraintSet.Top, title.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect (timeIcon.AsNative ().Id, ConstraintSet.Left, ctx.Id, ConstraintSet.Left, Constants.Padding2);
			set.ConstrainHeight (timeIcon.AsNative ().Id, 24.dp ());
			set.ConstrainWidth (timeIcon.AsNative ().Id, 24.dp ());

			// The reading time lines up with the icon's top edge, not its centre, and sits 5dp to
			// the right of it.
			set.Connect (timeTitle.AsNative ().Id, ConstraintSet.Top, timeIcon.AsNative ().Id, ConstraintSet.Top);
			set.Connect (timeTitle.AsNative ().Id, ConstraintSet.Left, timeIcon.AsNative ().Id, ConstraintSet.Right, 5.dp ());
			set.Connect (timeTitle.AsNative ().Id, ConstraintSet.Right, ctx.Id, ConstraintSet.Right, Constants.Padding2);
			set.ConstrainHeight (timeTitle.AsNative ().Id, ConstraintSet.WrapContent);

			set.Connect (description.AsNative ().Id, ConstraintSet.Top, timeTitle.AsNative ().Id, ConstraintSet.Bottom, Constants.Padding2);
			set.Connect (description.AsNative ().Id, ConstraintSet.Left, ctx.Id, ConstraintSet.Left, Constants.Padding2);
			set.Connect (description.AsNative ().Id, ConstraintSet.Right, ctx.Id, ConstraintSet.Right, Constants.Padding2);
			set.Connect (description.AsNative ().Id, ConstraintSet.Bottom, ctx.Id, ConstraintSet.Bottom, Constants.Padding2);
			set.ConstrainHeight (description.AsNative ().Id, ConstraintSet.WrapContent);

			set.ApplyTo (ctx);
		}

		void LoadImage (string url)
		{
			// A null or empty URL skips loading, so the image view keeps whatever it showed
			// before.
			if (!string.IsNullOrEmpty (url))
				imageView.SetImageFromURL (url);
		}
		public Models.Module Module {
			get {
				return _module;
			}
			// Each assignment refreshes every view at once. UpdateUI reads the module's
			// properties, so assigning null here would throw.
			set {
				_module = value;
				UpdateUI ();
			}
		}


		void Initialise ()
		{
			InitViewsNative ();
			this.imageView = this.CreateView<IImageView> (view => {
				view.ScaleMode = ImageScaleMode.AspectFill;
			});


			this.title = this.CreateView<ILabel> (label => {
				label.Font = BrandFont.MuliExtraBold (16f);
				label.TextColour = BrandColour.Stone1;
				label.VerticalGravity = VerticalGravity.Top;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
			});

			this.timeTitle = this.CreateView<ILabel> (label => {
				label.Font = BrandFont.MuliSemiBold (13f);
				label.TextColour = BrandColour.Stone3;
				label.VerticalGravity = VerticalGravity.Top;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
			});

			this.timeIcon = this.CreateView<IImageView> (view => {
				view.ScaleMode = ImageScaleMode.Center;
				view.Image = Icon.Image ("clock-outline", 24, BrandColour.Stone3);
			});
		}

		void UpdateUI ()
		{
			title.Text = Module.QuestionTitle;
			// For example, a Minutes value of "5" shows "5 min read". A null or empty value shows
			// "Unknown duration".
			timeTitle.Text = string.IsNullOrEmpty (Module.Minutes) ? "Unknown duration" : $"{Module.Minutes} min read";
			LoadImage (Module.ImageURL);
			// The intro is rendered as HTML, and each tapped link is passed to the app-wide
			// handler.
			description.SetHTMLText (Module.Intro, e => {
				App.Instance.HtmlLinkActioned (e.Link);
			});
		}
	}
}
