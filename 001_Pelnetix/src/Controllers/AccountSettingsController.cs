/*
 * Builds and refreshes an Android account screen that shows the user's account type, sponsorship
 * validity, a header image, an upgrade button, warnings and a support contact line. CreateViews
 * builds the shared views first. The native pass then puts them in a ConstraintLayout inside a
 * NestedScrollView and chains them top to bottom with a ConstraintSet. ReloadUI fills in text from
 * App.UserData, then ReloadUINative sets which views are visible and moves the help text to match.
 * ReloadUI runs once after layout and again each time the user-data listeners fire, from shared
 * load until unload.
 */
using System;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Java.Net;
using Java.Lang;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Views;
using Android.Widget;

namespace Pelnetix.Controllers
{
	public class AccountSettingsController : ViewController
	{
		ConstraintLayout layout;
		NestedScrollView scrollView;
		TextView helpLabel;
		ILabel title;
		ILabel typeTitle;
		ILabel typeValue;
		IImageView image;
		BigButton upgradeButton;
		ILabel appVersionLabel;
		ILabel validityLabel;
		ILabel lowerInfoText;
		IImageView warningIcon;
		ILabel warningText;

		/// <summary>
		/// These flags read App.UserData on every access, so each reload sees the current user data
		/// rather than a snapshot.
		/// </summary>
		bool IsSubscribed => App.UserData.Subscriber;
		bool IsSponsored => App.UserData.Partner.Enabled;
		bool IsSubscribedAndSponsored => IsSubscribed && IsSponsored;
		bool IsTasterPlate => App.UserData.Partner.IsTasterPlate;
		/// <summary>
		/// True only for a sponsored user whose expiry falls before a week from today; for example,
		/// an expiry five days away is earlier than today plus seven, so it is true, while one ten
		/// days away is not.
		/// </summary>
		bool IsExpiringSoon => System.DateTime.Today.AddDays(7) > App.UserData.Partner.Expires && IsSponsored;
		bool HasExpiredSponsorship = System.DateTime.Today > App.UserData.Partner.Expires;
		/// <summary>
		/// DateTime.MaxValue is how an open-ended sponsorship is recognised here; it switches the
		/// validity label off and makes the warning text read "indefinitely".
		/// </summary>
		bool SponsorshipDoesNotExpire => App.UserData.Partner.Expires == System.DateTime.MaxValue;
		public override void OnViewLoadedNative()
		{
			// Subviews and constraints use the shared views by reference, so CreateViews must
			// already have assigned them, or AsNative would run on null fields.
			base.OnViewLoadedNative();
			AddSubviewsNative();
			ConfigureConstraintsNative();
			ReloadUI();
		}

		void AddSubviewsNative()
		{
			layout = new ConstraintLayout(Activity);
			// ConstraintSet links views by id, so every view that takes part in the layout needs a
			// generated id before any constraints are applied.
			layout.Id = Android.Views.View.GenerateViewId();

			scrollView = new NestedScrollView(Activity);
			scrollView.Id = Android.Views.View.GenerateViewId();

			helpLabel = new TextView(Activity);
			helpLabel.Id = Android.Views.View.GenerateViewId();
			helpLabel.Typeface = BrandFont.MuliRegular(16);
			helpLabel.TextAlignment = TextAlignment.Center;
			SpannableString supportString = new SpannableString("Need help with your account?\nContact us at\nsupport@helpdesk.example");
			CustomTypefaceSpan span = new CustomTypefaceSpan(Typeface.CreateFromAsset(App.Activity.Assets, "Fonts/Muli-Bold.ttf"));
			// The bold face covers only the first line, from index 0 to that sentence's length.
			supportString.SetSpan(span, 0, "Need help with your account?".Length, SpanTypes.ExclusiveExclusive);
			// Offset 43 is the length of the first line plus newline (29) and the second line plus
			// newline (14), so the clickable span covers only the address on the third line.
			supportString.SetSpan(new LinkClickableSpan(), 43, supportString.Length(), SpanTypes.ExclusiveExclusive);
			helpLabel.SetText(supportString, TextView.BufferType.Spannable);
			// Without LinkMovementMethod the TextView would not pass taps to the clickable span.
			helpLabel.MovementMethod = LinkMovementMethod.Instance;

			layout.AddViews(
				title.AsNative(),
				typeTitle.AsNative(),
				typeValue.AsNative(),
				image.AsNative(),
				upgradeButton.AsNative(),
				helpLabel,
				appVersionLabel.AsNative(),
				validityLabel.AsNative(),
				warningIcon.AsNative(),
				warningText.AsNative(),
				lowerInfoText.AsNative());
			// The layout sits in a NestedScrollView, so content taller than the screen scrolls
			// instead of being clipped.
			scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			LinearLayout linearLayout = new LinearLayout(Activity);
			linearLayout.Orientation = Orientation.Vertical;

			image.AsNative().ClipToOutline = true;
			// ClipToOutline makes the image clip its drawing to the outline that the provider
			// supplies, sized at 15 dp.
			image.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
		}

		void ConfigureConstraintsNative()
		{
			ConstraintSet constraints = new ConstraintSet();

			// Each view is placed below the one before it, with left and right margins, forming
			// one column: title, type title, type value, validity, image, button, lower info,
			// help, version.
			constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);
			constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(typeTitle.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
			constraints.Connect(typeTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(typeTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(typeTitle.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(typeValue.AsNative().Id, (int)ConstraintSet.Top, typeTitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(typeValue.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.Connect(typeValue.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.ConstrainHeight(typeValue.AsNative().Id, ConstraintSet.WrapContent);

			// The validity label has no top margin and is constrained only on the left, so it sits
			// flush under the type value and wraps to its own width.
			constraints.Connect(validityLabel.AsNative().Id, (int)ConstraintSet.Top, typeValue.AsNative().Id, (int)ConstraintSet.Bottom);
			constraints.Connect(validityLabel.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(validityLabel.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(image.AsNative().Id, (int)ConstraintSet.Top, validityLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(image.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(image.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			// The 16:9 ratio ties height to width; a 320-pixel width, for example, pairs with a
			// 180-pixel height.
			constraints.SetDimensionRatio(image.AsNative().Id, "16:9");

			constraints.Connect(upgradeButton.AsNative().Id, (int)ConstraintSet.Top, image.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(upgradeButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(upgradeButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(upgradeButton.AsNative().Id, 58.dp());

			constraints.Connect(lowerInfoText.AsNative().Id, (int)ConstraintSet.Top, upgradeButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(lowerInfoText.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(lowerInfoText.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(lowerInfoText.AsNative().Id, 58.dp());
			// This starting anchor for the help label is replaced on each reload by
			// ReloadUINative.
			constraints.Connect(helpLabel.Id, (int)ConstraintSet.Top, lowerInfoText.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect(helpLabel.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(helpLabel.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(helpLabel.Id, ConstraintSet.WrapContent);

			// The warning icon and text share the spot under the button with the lower info text;
			// the reload rules make them exclusive, since the warning needs a sponsorship and the
			// lower text needs none.
			constraints.Connect(warningIcon.AsNative().Id, (int)ConstraintSet.Top, upgradeButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(warningIcon.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			constraints.ConstrainHeight(warningIcon.AsNative().Id, 25.dp());
			constraints.ConstrainWidth(warningIcon.AsNative().Id, 25.dp());
			constraints.Connect(warningText.AsNative().Id, (int)ConstraintSet.Top, warningIcon.AsNative().Id, (int)ConstraintSet.Top);
			constraints.Connect(warningText.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(warningText.AsNative().Id, (int)ConstraintSet.Left, warningIcon.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.ConstrainHeight(warningText.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(appVersionLabel.AsNative().Id, (int)ConstraintSet.Top, helpLabel.Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			constraints.Connect(appVersionLabel.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
			constraints.Connect(appVersionLabel.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
			// Tying the version label to the layout's bottom closes the vertical chain, so the
			// layout's height follows its content.
			constraints.Connect(appVersionLabel.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			constraints.ConstrainHeight(appVersionLabel.AsNative().Id, ConstraintSet.WrapContent);

			//Hide breaking view
			lowerInfoText.AsNative().Visibility = ViewStates.Gone;

			constraints.ApplyTo(layout);
		}

		void ReloadUINative()
		{
			// Hidden for unsponsored users and for sponsorships that never expire; shown only for
			// a sponsorship with a real end date.
			validityLabel.AsNative().Visibility = !IsSponsored || SponsorshipDoesNotExpire ? ViewStates.Gone : ViewStates.Visible;

			warningIcon.AsNative().Visibility = !IsExpiringSoon && !IsSubscribedAndSponsored ? ViewStates.Gone : ViewStates.Visible;
			warningText.AsNative().Visibility = !IsExpiringSoon && !IsSubscribedAndSponsored ? ViewStates.Gone : ViewStates.Visible;

			// Shown only when the user is not sponsored and is either subscribed or past the
			// sponsorship's end; otherwise it is gone.
			lowerInfoText.AsNative().Visibility = (!IsSubscribed && !HasExpiredSponsorship) || IsSponsored ? ViewStates.Gone : ViewStates.Visible;
			// Sponsored users get no upgrade button; anything anchored below it then lines up
			// where the gone button collapses.
			upgradeButton.AsNative().Visibility = IsSponsored ? ViewStates.Gone : ViewStates.Visible;

			//place help below the warning text when it is shown
			ConstraintSet constraints = new ConstraintSet();
			// Cloning copies the layout's current constraints, so only the help label's top anchor
			// changes and every other link stays as ConfigureConstraintsNative set it.
			constraints.Clone(layout);
			// Clearing the old top anchor first keeps the label from holding two top connections
			// from earlier reloads.
			constraints.Clear(helpLabel.Id, (int)ConstraintSet.Top);
			// The icon's visibility is checked because it was just set from the same rule as the
			// warning text.
			if (warningIcon.AsNative().Visibility == ViewStates.Visible)
			{
				constraints.Connect(helpLabel.Id, (int)ConstraintSet.Top, warningText.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			}
			else
			{
				constraints.Connect(helpLabel.Id, (int)ConstraintSet.Top, lowerInfoText.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
			}
			constraints.ApplyTo(layout);
		}

		void ScrollToTopNative()
		{
			scrollView.SmoothScrollTo(0, 0);
		}

		void LoadImage(string url)
		{
			// A null or empty URL leaves whatever image is already set untouched.
			if (!string.IsNullOrEmpty(url))
			{
				image.SetImageFromURL(url);
			}
		}

		public AccountSettingsController() : base() { }

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();

			CreateViews();

			// ReloadUI is added here and removed on unload, so updates reach only a loaded screen
			// and the listener list does not keep the controller.
			FlowManager.UserDataUpdatedListeners.Add(ReloadUI);
		}

		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();

			FlowManager.UserDataUpdatedListeners.Remove(ReloadUI);
		}

		void CreateViews()
		{
			View.BackgroundColour = BrandColour.Blank;

			title = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliBold(24);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.FieldTextDark;
				view.Text = "Account settings";
			}));

			typeTitle = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliSemiBold(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone3;
				view.Text = "Type of account";
			}));

			typeValue = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliSemiBold(16);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = Colour.Black;
				// This text is an initial value; ReloadUI overwrites it with the sponsored,
				// subscribed, taster or freemium label.
				view.Text = App.UserData.Subscriber ? "Subscribed" : "Freemium";
			}));

			image = this.CreateView(new ViewConfigurationDelegate<IImageView>((view) =>
			{
				view.Image = Image.FromBundle("account_settings_bg");
				view.ScaleMode = ImageScaleMode.AspectFill;
			}));

			upgradeButton = this.CreateView(new ViewConfigurationDelegate<Views.BigButton>((view) =>
			{
				view.Style = ButtonStyle.FilledElectricWithShadow;
				// ReloadUI sets this same text again, so it stays current after a subscription
				// change.
				view.Text = App.UserData.Subscriber ? "VIEW ALL PURCHASE OPTIONS" : "UPGRADE TO SUBSCRIBER";
				view.Actioned += UpgradeActioned;
			}));

			appVersionLabel = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliRegular(10);
				view.TextColour = BrandColour.Stone3;
				view.BackgroundColour = Colour.Transparent;
				view.HorizontalGravity = HorizontalGravity.Center;
				IAppInfo appInfo = Bootstrapper.AppInfo;
				// Display name and version are joined with " v" between them, so the label reads
				// as a name followed by a version.
				view.Text = appInfo.DisplayName + " v" + appInfo.DisplayVersion();

				warningIcon = this.CreateView(new ViewConfigurationDelegate<IImageView>((view) =>
				{
					view.Image = Icon.Image("alert-circle", 25, BrandColour.Pepper);
					view.ScaleMode = ImageScaleMode.AspectFill;
				}));
			}));

			validityLabel = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliSemiBold(14);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone2;
			}));

			lowerInfoText = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliRegular(13);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				view.TextColour = BrandColour.Pepper;
				view.Text = "To cancel or change your subscription type, go to your subscription settings on your device.";
				view.IsHidden = true;
			}));

			warningIcon = this.CreateView(new ViewConfigurationDelegate<IImageView>((view) =>
			{
				view.Image = Icon.Image("alert-circle", 25, BrandColour.Pepper);
				view.ScaleMode = ImageScaleMode.AspectFill;
			}));

			warningText = this.CreateView(new ViewConfigurationDelegate<ILabel>((view) =>
			{
				view.Font = BrandFont.MuliSemiBold(13);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Pepper;
				view.Text = Strings.AccountSponsorshipExpiring;
			}));
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);
			AnalyticsHelper.LogScreenView("Account settings");
		}

		void ReloadUI()
		{
			// The short date string depends on the device's culture settings.
			var Expires = App.UserData.Partner.Expires.ToShortDateString();
			// For an open-ended sponsorship this yields " indefinitely"; otherwise " until " plus
			// the date, added to the sponsored-and-subscribed warning.
			var timeSpan = SponsorshipDoesNotExpire ? " indefinitely" : " until " + Expires;

			validityLabel.Text = "Valid to " + Expires;
			// Order sets priority: sponsorship wins over subscription, then taster plate, then
			// freemium; a user who is both sponsored and subscribed is shown as "Sponsored by"
			// plus the partner title.
			typeValue.Text = IsSponsored ? "Sponsored by " + App.UserData.Partner.Title : IsSubscribed ? "Subscribed" : IsTasterPlate ? "Taster Plate" : "Freemium";
			// Subscribed and sponsored users get the combined message with its time span; any
			// other case uses the expiry warning, which is shown only when IsExpiringSoon holds.
			warningText.Text = IsSubscribedAndSponsored ? Strings.AccountSponsoredAndSubscribed + timeSpan : Strings.AccountSponsorshipExpiring;
			lowerInfoText.Text = IsSubscribed ? Strings.CancelOrChangeSubscriptionLabel : App.UserData.Partner.Title + " sponsorship expired: " + Expires;
			lowerInfoText.TextColour = IsSubscribed ? BrandColour.Stone2 : BrandColour.Pepper;
			// The large extra-bold font is used only for the sponsor name.
			typeValue.Font = IsSponsored ? BrandFont.MuliExtraBold(30) : BrandFont.MuliSemiBold(16);
			upgradeButton.Text = IsSubscribed ? "VIEW ALL PURCHASE OPTIONS" : "UPGRADE TO SUBSCRIBER";

			// Sponsored users see the partner's image; others get the bundled background, which
			// also replaces a partner image after a sponsorship ends.
			if (IsSponsored)
			{
				LoadImage(App.UserData.Partner.ImageURL);
			}
			else
			{
				image.Image = Image.FromBundle("account_settings_bg");
			}

			// The native step runs last because its visibility and anchor choices depend on the
			// flags and text set above.
			ReloadUINative();
		}

		void UpgradeActioned(object sender, EventArgs e)
		{
			// Each tap builds a new purchase controller and pushes it animated onto this
			// controller's navigation stack.
			IAPController iapController = new IAPController(false);
			this.NavigationController.PushController(iapController, true);
		}
	}
}
