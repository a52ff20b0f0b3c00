/*
 * A rounded, clickable row that shows a tinted icon on the left and a bold title beside it.
 * Initialise creates the three child views, the constructor adds them to a ConstraintLayout, and
 * SetConstraints then positions them by their native ids, so it has to run after they are added.
 * Clicks are not taken by the label or icon but by a transparent button laid over the row, whose
 * Actioned event is re-raised as this view's Actioned.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.View;
using static Android.Widget.RadioGroup;
using static Pelnetix.Constants;

namespace Pelnetix.Views {
	public class LeftAlignedIconButton : XContainerView {

		readonly ConstraintLayout constraintLayout;

		public LeftAlignedIconButton(Context context) : base(context) {
			Initialise();

			constraintLayout = new ConstraintLayout(context) { Id = GenerateViewId() };
			constraintLayout.Id = GenerateViewId();
			// -1 is MATCH_PARENT for both dimensions, so the layout fills this container.
			this.AddView(constraintLayout, -1, -1);

			// The button is listed last so it is drawn above the label and icon and receives the
			// touches.
			var views = new Android.Views.View[] { 
				TitleLabel.AsNative(), IconView.AsNative(), button.AsNative() 
			};
			constraintLayout.AddViews(views);
			this.AsNative().ClipToOutline = true;
			this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(10.dp());

			SetConstraints();
		}

		void SetConstraints() {
			// All constraints are collected in one set and only take effect when ApplyTo runs at
			// the end.
			var constraints = new ConstraintSet();
			var nativeViewGroup = constraintLayout;

			// Icon view position
			constraints.Connect(IconView.AsNative().Id, (int)ConstraintSet.Top, nativeViewGroup.Id, (int)ConstraintSet.Top, Padding2);
			constraints.Connect(IconView.AsNative().Id, (int)ConstraintSet.Left, nativeViewGroup.Id, (int)ConstraintSet.Left, Padding2);
			constraints.Connect(IconView.AsNative().Id, (int)ConstraintSet.Bottom, nativeViewGroup.Id, (int)ConstraintSet.Bottom, Padding2);

			constraints.ConstrainHeight(IconView.AsNative().Id, ConstraintSet.WrapContent);
			constraints.ConstrainWidth(IconView.AsNative().Id, ConstraintSet.WrapContent);

			// Title constraints
			constraints.Connect(TitleLabel.AsNative().Id, (int)ConstraintSet.Top, nativeViewGroup.Id, (int)ConstraintSet.Top);
			constraints.Connect(TitleLabel.AsNative().Id, (int)ConstraintSet.Bottom, nativeViewGroup.Id, (int)ConstraintSet.Bottom);
			// Top and bottom pins with MatchParent height let the centred label span the row
			// vertically, while its left edge follows the icon's right edge.
			constraints.Connect(TitleLabel.AsNative().Id, (int)ConstraintSet.Left, IconView.AsNative().Id, (int)ConstraintSet.Right, PaddingHalfed);

			constraints.ConstrainHeight(TitleLabel.AsNative().Id, Android.Views.ViewGroup.LayoutParams.MatchParent);
			constraints.ConstrainWidth(TitleLabel.AsNative().Id, ConstraintSet.WrapContent);

			// Button constraints
			constraints.Connect(button.AsNative().Id, (int)ConstraintSet.Top, nativeViewGroup.Id, (int)ConstraintSet.Top);
			constraints.Connect(button.AsNative().Id, (int)ConstraintSet.Left, nativeViewGroup.Id, (int)ConstraintSet.Left);
			constraints.Connect(button.AsNative().Id, (int)ConstraintSet.Right, nativeViewGroup.Id, (int)ConstraintSet.Right);
			constraints.Connect(button.AsNative().Id, (int)ConstraintSet.Bottom, nativeViewGroup.Id, (int)ConstraintSet.Bottom);
			constraints.ApplyTo(nativeViewGroup);
		}

		/// <summary>
		/// The underline span covers the text present at this call.
		/// </summary>
		void SetUnderlineNative(bool isUnderlined) {
			if (isUnderlined) {
				var native = (Android.Widget.TextView)TitleLabel.AsNative();
				var content = new SpannableString(TitleLabel.Text);
				content.SetSpan(new Android.Text.Style.UnderlineSpan(), 0, content.Length(), SpanTypes.ExclusiveExclusive);
				native.SetText(content, Android.Widget.TextView.BufferType.Spannable);
			}
		}
		
		public string Title {
			get { return TitleLabel.Text; }
			set { TitleLabel.Text = value; }
		}

		public Image Icon {
			get => IconView.Image;
			// The image is tinted with Stone2 on each set, so the getter returns the tinted copy
			// rather than the image passed in.
			set => IconView.Image = value.TintedImage(BrandColour.Stone2);
		}

		bool _isUnderlined;

		public bool isUnderlined {
			get { return _isUnderlined; }
			set {
				_isUnderlined = value;
				SetUnderlineNative(value);
			}
		}

		public event EventHandler Actioned;

		ILabel TitleLabel;
		IImageView IconView;
		IImageButton button;

		void Initialise() {

			IconView = this.CreateView<IImageView>(cfg => {
				cfg.ScaleMode = ImageScaleMode.AspectFit;
			});
			TitleLabel = this.CreateView<ILabel>(cfg => {
				cfg.MaximumLines = 0;
				cfg.HorizontalGravity = HorizontalGravity.Center;
				cfg.TextColour = BrandColour.Stone2;
				cfg.Font = BrandFont.MuliBold(16);
			});

			// Button for detecting clicks
			button = this.CreateView<IImageButton>(cfg => {
				cfg.BackgroundColour = Colour.Transparent;
				// Re-raises the button's event with the button as sender.
				cfg.Actioned += (sender, e) => {
					Actioned?.Invoke(sender, e);
				};
			});

		}

	}

}
