/*
 * Shows the partner's schedule as HTML in a web view above two stacked buttons. Each button
 * dismisses this screen and then raises GoToQuestActioned: false for the skills quest, true for
 * mini quests. OnViewLoadedShared creates the spinner, the buttons and a close bar button, and
 * OnViewLoadedNative lays them out. On each appearance the shared side fills the HTML template,
 * and the native side loads it into the web view half a second later.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using ConstraintLayout = AndroidX.ConstraintLayout.Widget.ConstraintLayout;

using Constraints = AndroidX.ConstraintLayout.Widget.ConstraintSet;
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Pelnetix.Views;
using Pelnetix.Models;

namespace Pelnetix.Controllers
{
	public class ScheduleController : ViewController
	{
		ConstraintLayout	layout;

		Android.Webkit.WebView webView;
		Page page;
		string preparedHTML;
		ISpinner dataLoadSpinner;
		/// <summary>
		/// Raised after this screen is dismissed; the bool is true for mini quests and false for
		/// the skills quest.
		/// </summary>
		public EventHandler<bool> GoToQuestActioned;

		BigButton goToSkillsQuestButton;
		BigButton goToMiniQuestButton;

		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();
			layout = new ConstraintLayout(Activity);
			layout.Id = Android.Views.View.GenerateViewId();

			webView = new Android.Webkit.WebView(Activity);
			webView.Settings.JavaScriptEnabled = true;
			// Starts fully transparent; the web view and the spinner are both handed to the chrome
			// client once loading begins.
			webView.Alpha = 0f;

			layout.AddViews(webView, goToSkillsQuestButton.AsNative(), goToMiniQuestButton.AsNative());
			((Android.Views.ViewGroup)layout).SetClipChildren(false);

			View.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

			// The spinner goes on the root view rather than the constraint layout. It is 40dp
			// square, centred horizontally, PaddingDoubled * 2 from the top, and starts at once.
			dataLoadSpinner.AsNative(view =>
			{
				View.AddView(view, 40.dp(), 40.dp(), (config) => 
				{
					config.SetMargins(0, (Constants.PaddingDoubled * 2), 0, Constants.Padding);
					config.Gravity = Android.Views.GravityFlags.CenterHorizontal;
				});
			});
			dataLoadSpinner.Start();

			ConfigureConstraintsNative();
		}

		/// <summary>
		/// The buttons stack at the bottom, each 58dp tall with Padding2 side margins and
		/// PaddingHalfed apart. The lower one sits Padding2 above the bottom. The web view fills
		/// the space above them and ends Padding2 above the skills button.
		/// </summary>
		void ConfigureConstraintsNative()
		{
			var constraints = new Constraints();

			constraints.Connect(webView.Id, Constraints.Top, layout.Id, Constraints.Top);
			constraints.Connect(webView.Id, Constraints.Right, layout.Id, Constraints.Right);
			constraints.Connect(webView.Id, Constraints.Left, layout.Id, Constraints.Left);
			constraints.Connect(webView.Id, Constraints.Bottom, goToSkillsQuestButton.AsNative().Id, Constraints.Top, Constants.Padding2);

			constraints.Connect(goToSkillsQuestButton.AsNative().Id, Constraints.Right, layout.Id, Constraints.Right, Constants.Padding2);
			constraints.Connect(goToSkillsQuestButton.AsNative().Id, Constraints.Left, layout.Id, Constraints.Left, Constants.Padding2);
			constraints.Connect(goToSkillsQuestButton.AsNative().Id, Constraints.Bottom, goToMiniQuestButton.AsNative().Id, Constraints.Top, Constants.PaddingHalfed);
			constraints.ConstrainHeight(goToSkillsQuestButton.AsNative().Id, DroidExtensions.dp(58));

			constraints.Connect(goToMiniQuestButton.AsNative().Id, Constraints.Right, layout.Id, Constraints.Right, Constants.Padding2);
			constraints.Connect(goToMiniQuestButton.AsNative().Id, Constraints.Left, layout.Id, Constraints.Left, Constants.Padding2);
			constraints.Connect(goToMiniQuestButton.AsNative().Id, Constraints.Bottom, layout.Id, Constraints.Bottom, Constants.Padding2);
			constraints.ConstrainHeight(goToMiniQuestButton.AsNative().Id, DroidExtensions.dp(58));

			constraints.ApplyTo(layout);
		}

		public override void OnViewAppearedNative(bool animated)
		{
			base.OnViewAppearedNative(animated);
			// Reads preparedHTML when the 0.5 s delay ends, so SetupHTMLString must have run by
			// then. Both clients are attached in the same callback, right after the load call.
			WelbeBex.Xplat.Async.DoAfter(0.5, () => 
			{
				webView.LoadDataWithBaseURL("fake-url", preparedHTML, "text/html", "UTF-8", null);

				var chromeClient = new CustomWebChromeClient(dataLoadSpinner, webView);
				webView.SetWebChromeClient(chromeClient);

				var webViewClient = new CustomWebViewClient();
				webView.SetWebViewClient(webViewClient);
			});
		}

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();

			dataLoadSpinner = this.CreateView<ISpinner>(view => 
			{
				view.Colour = BrandColour.GreyBorder;
			});

			goToSkillsQuestButton = this.CreateView<BigButton>(view => 
			{
				view.Text = "GO TO SKILLS QUEST";
				view.Style = ButtonStyle.TransparentOrangeBorder;
				view.Actioned += GoToSkillsTapped;
			});

			goToMiniQuestButton = this.CreateView<BigButton>(view =>
			{
				view.Text = "GO TO MINI QUESTS";
				view.Style = ButtonStyle.TransparentOrangeBorder;
				view.Actioned += GoToMiniTapped;
			});


			var rightButton = this.CreateView<IImageButton>(view => 
			{
				view.BackgroundColour = Colour.Transparent;
				view.Image = Icon.Image("close", 25, WelbeBex.Xplat.UI.Colour.White);
				view.Actioned += CloseButtonTapped;
			});
			// The close button goes on the left side of the navigation bar.
			NavigationItem.LeftBarButtonItem = new XBarButtonItem { CustomView = rightButton };
			NavigationItem.Title = "Schedule";
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);

			SetupHTMLString();
		}

		/// <summary>
		/// Rebuilt on each appearance from AppData.HTMLTemplate, with every {{html}} token replaced
		/// by the partner's ScheduleRtf; a null ScheduleRtf removes the token.
		/// </summary>
		private void SetupHTMLString()
		{
			preparedHTML = AppData.HTMLTemplate;
			preparedHTML = preparedHTML.Replace("{{html}}", App.UserData.Partner.ScheduleRtf);
		}

		private void CloseButtonTapped(object sender, EventArgs e)
		{
			DismissController(true);
		}

		private void GoToSkillsTapped(object s, EventArgs e)
		{
			// Dismisses without animation, then waits 0.05 s before raising the event. The null
			// check lets the tap work even when nothing is subscribed.
			DismissController(false, () =>
			{
				WelbeBex.Xplat.Async.DoAfter(0.05f, () =>
				{
					GoToQuestActioned?.Invoke(s, false);
				});
			});
		}

		private void GoToMiniTapped(object s, EventArgs e)
		{
			DismissController(false, () =>
			{
				WelbeBex.Xplat.Async.DoAfter(0.05f, () =>
				{
					GoToQuestActioned?.Invoke(s, true);
				});
			});
		}
	}
}
