/*
 * Base for the app's screens: it injects shared services, applies per-screen navigation bar and
 * status bar colours when a screen appears, and tracks the soft keyboard. On load the root view
 * becomes clickable and gets a global layout listener that reports the keyboard opening and
 * closing to OnKeyboardVisibilityChanged. The keyboard is dismissed whenever the screen starts to
 * disappear. Four screen types also get profile and more buttons in the navigation bar and
 * register for user-detail updates between loading and disappearing. Progress, success and error
 * alerts are opened on the main thread.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Android.App;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using Pelnetix.Models;
using Pelnetix.Views;
using Pelnetix.Controllers;
using Pelnetix.Services;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
	public abstract class ViewController : XViewController
	{
		/// <summary>
		/// Uses the app's current activity; both constructors bind the [Dependency] properties
		/// before anything else can read them.
		/// </summary>
		public ViewController () : base ((Android.App.Activity)App.Activity)
		{
			Initialise ();
		}

		protected ViewController (Android.App.Activity activity) : base (activity)
		{
			Initialise ();
		}

		/// <summary>
		/// Subclasses override these to recolour the navigation bar, and OnViewAppearingShared
		/// applies them each time the screen appears.
		/// </summary>
		public virtual Colour NavigationBarBackgroundColour { get; } = BrandColour.Orange1;
		public virtual Colour NavigationBarTintColour { get; } = Colour.White;
		public virtual Colour NavigationBarTitleColour { get; } = Colour.White;
		public virtual bool StatusBarHasLightContent { get; } = true;

		#region Dependencies

		[Dependency]
		protected Microsoft.Extensions.Logging.ILogger Log { get; set; }
		[Dependency]
		protected IRuntime Runtime { get; set; }

		[Dependency]
		protected ISettings Settings { get; set; }

		[Dependency]
		public IAppData AppData { get; protected set; }

		[Dependency]
		protected IAuthManager AuthManager { get; set; }
		[Dependency]
		protected IIAPManager IAPManager { get; set; }

		#endregion

		private void Initialise ()
		{
			this.BindDependencies ();
		}

		#region Lifecycle

		public override void OnAfterViewLoadedNative ()
		{
			base.OnAfterViewLoadedNative ();

			((Android.Views.View)View).Clickable = true;

			((Android.Views.View)View).ViewTreeObserver.AddOnGlobalLayoutListener (new GlobalLayoutListener (this));
		}

		public override void OnViewDisappearingNative (bool animated)
		{
			base.OnViewDisappearingNative (animated);

			DismissKeyboard ();
		}

		public override void OnViewUnloadedNative ()
		{
			// On some older devices (Nexus 5) this controller is not released properly, so we need to ensure we're releasing resources and child controllers ourselves

			var childControllers = this.GetChildControllers ();

			childControllers?.ToList ().ForEach (c =>
			{
				c.OnViewUnloadedShared ();
				c.OnViewUnloadedNative ();
				c.DisposeUsingReflection ();
				c = null;
			});

			Log.Warning ($"{this.GetType ().Name} unloaded {childControllers?.Count ()} child controllers");
			childControllers?.Clear ();
		}

		public override void OnViewLoadedShared ()
		{
			base.OnViewLoadedShared ();

			View.BackgroundColour = BrandColour.ContentBackground;

			// The profile image opens ProfileController and the more button opens MoreController,
			// each presented inside a new NavigationController.
			if (ShowProfileIcon)
			{
				var profileImage = CreateView<ProfileImage> (view => {
					view.Image = null;

					view.Actioned += (s, e) =>
					{
						var nav = new NavigationController (new ProfileController ());
						this.PresentController (nav);
					};
				});

				NavigationItem.RightBarButtonItem = new XBarButtonItem ();
				NavigationItem.RightBarButtonItem.CustomView = profileImage;
				((Pelnetix.Services.AuthManager)AuthManager).UserDetailsUpdatedListeners.Add (UpdateProfileImageIfNeeded);

				var settingsButton = CreateView<IImageButton> (view => {
					view.BackgroundColour = Colour.Transparent;
					view.Image = Image.FromBundle ("tab_more").TintedImage (Colour.White);

					view.Actioned += MoreActioned;
				});

				NavigationItem.LeftBarButtonItem = new XBarButtonItem
				{
					CustomView = settingsButton
				};
			}
		}

		public override void OnViewAppearingShared (bool animated)
		{
			base.OnViewAppearingShared (animated);

			if (NavigationController != null)
			{
				// Starts from the default configuration and overrides only the background, button
				// tint and title colours.
				var navBarConfig = Pelnetix.Controllers.NavigationController.GetDefaultConfiguration ();
				navBarConfig.BackgroundColour = NavigationBarBackgroundColour;
				navBarConfig.ButtonTintColour = NavigationBarTintColour;
				navBarConfig.TitleColour = NavigationBarTitleColour;
				NavigationController.ConfigureNavigationBar (navBarConfig);

				this.SetStatusBar ();
			}
		}

		public override void OnViewDisappearedShared (bool animated)
		{
			base.OnViewDisappearedShared (animated);

			if (ShowProfileIcon)
			{
				((Pelnetix.Services.AuthManager)AuthManager).UserDetailsUpdatedListeners.Remove (UpdateProfileImageIfNeeded);
			}
		}

		/// <summary>
		/// Screens shorter than 685 points are treated as small.
		/// </summary>
		public bool IsSmallScreen => Bootstrapper.HostInfo.ScreenHeightPoints < 685;

		bool ShowProfileIcon => this is ReflectionsController || this is SkillsQuestController || this is DashboardController || this is MiniQuestController;
		void MoreActioned (object sender, EventArgs e)
		{
			var nav = new NavigationController (new MoreController ());
			this.PresentController (nav);
		}

		/// <summary>
		/// Refreshes the profile image set up in OnViewLoadedShared; the null check covers the case
		/// where no custom view is set.
		/// </summary>
		protected void UpdateProfileImageIfNeeded ()
		{
			if (NavigationItem.RightBarButtonItem.CustomView != null)
			{
				(NavigationItem.RightBarButtonItem.CustomView as ProfileImage).ReloadUI ();
			}
		}

		#endregion

		#region Keyboard

		class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			/// <summary>
			/// A weak reference lets the controller be collected while the listener stays
			/// registered with the view tree.
			/// </summary>
			WeakReference<ViewController> controllerRef;
			/// <summary>
			/// Holds the last reported state; the callback fires only when the measured state
			/// differs from it.
			/// </summary>
			bool keyboardIsVisible;

			public GlobalLayoutListener (ViewController controller)
			{
				controllerRef = new WeakReference<ViewController> (controller);
			}

			public void OnGlobalLayout ()
			{
				ViewController controller = null;

				if (controllerRef.TryGetTarget (out controller) && controller.Activity != null && controller.View != null)
				{
					try
					{
						var contentView = (View)controller.View;
						var r = new Rect ();
						contentView.GetWindowVisibleDisplayFrame (r);
						var screenHeight = contentView.RootView.Height;

						// r.bottom is the position above soft keypad or device button.
						// if keypad is shown, the r.bottom is smaller than that before.
						var keypadHeight = screenHeight - r.Bottom;

						if (keypadHeight > screenHeight * 0.15) // 0.15 ratio is perhaps enough to determine keypad height
						{
							// keyboard is opened
							if (!keyboardIsVisible)
							{
								keyboardIsVisible = true;
								controller.OnKeyboardVisibilityChanged (keyboardIsVisible);
							}
						}
						else
						{
							// keyboard is closed
							if (keyboardIsVisible)
							{
								keyboardIsVisible = false;
								controller.OnKeyboardVisibilityChanged (keyboardIsVisible);
							}
						}

					}
					catch (ObjectDisposedException)
					{ }
				}
			}
		}

		#region Methods

		public void PresentKeyboard (View focussedView)
		{
			Async.DoAfter (0.1, () =>
			{
				// we need to delay this method because the text field needs to lay out first
				if (Activity != null)
				{
					focussedView.RequestFocus ();
					InputMethodManager keyboardService = (InputMethodManager)Activity.GetSystemService (Android.Content.Context.InputMethodService);
					keyboardService.ShowSoftInput (focussedView, Android.Views.InputMethods.ShowFlags.Forced);
				}
			});
		}

		public void DismissKeyboard ()
		{
			// Does nothing when no view has focus; otherwise it asks for the keyboard to hide
			// through both the input method and window paths with both hide flags, then clears
			// focus.
			if (Activity?.CurrentFocus != null)
			{
				InputMethodManager keyboardService = (InputMethodManager)Activity.GetSystemService (Android.Content.Context.InputMethodService);

				var windowToken = Activity.CurrentFocus.WindowToken;

				keyboardService.ShowSoftInputFromInputMethod (windowToken, Android.Views.InputMethods.ShowFlags.Implicit);

				keyboardService.HideSoftInputFromInputMethod (windowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
				keyboardService.HideSoftInputFromWindow (windowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);

				keyboardService.HideSoftInputFromInputMethod (windowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
				keyboardService.HideSoftInputFromWindow (windowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);

				Activity.CurrentFocus.ClearFocus ();
			}
		}

		/// <summary>
		/// Called only when the keyboard state changes, with true when it opened; empty by default.
		/// </summary>
		protected virtual void OnKeyboardVisibilityChanged (bool isVisible)
		{

		}

		#endregion

		#endregion

		#region Error Handling

		protected void ShowProgress (string title)
		{
			// Alerts are opened on the main thread, so these helpers may be called from background
			// work.
			Async.DoOnMain (() =>
			{
				new Alert { Title = title, Mode = AlertMode.Progress }.Open (this);
			});
		}

		protected void ShowSuccess (string title)
		{
			Async.DoOnMain (() =>
			{
				new Alert { Title = title, Mode = AlertMode.Success }.Open (this);
			});
		}

		protected void ShowError (string message)
		{
			Async.DoOnMain (() =>
			{
				new Alert
				{
					Title = Strings.AlertTitleUnexpectedError,
					Message = message,
					PrimaryButton = Strings.AlertButtonLabelOK
				}.Open (this);
			});
		}

		#endregion
	}
}
