/*
 * Plays one video URL full screen with the platform VideoView and MediaController, plus a close
 * button over the top-left corner. Everything is built in OnViewLoadedNative, so StartPlayback,
 * SeekTo and StopPlayback may be called only after that, while IsPlaying and CurrentPosition
 * return false and 0 before then. A CustomMediaController ties the close button's visibility to
 * the playback controls, and pressing close sends a back press to the activity.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Android.Net;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using Pelnetix.Services;
using Pelnetix.Views;
using Java.Lang;
using Android.App;
using Object=Java.Lang.Object;
using Pelnetix.Models;
using VideoView = Android.Widget.VideoView;

namespace Pelnetix.Controllers
{
	public class VideoViewController : ViewController
	{
		private VideoView videoView;
		private MediaController mediaController;
		private XImageButton closeButton;

		private const int buttonSize = 44;
		string url;

		public bool IsPlaying => videoView?.IsPlaying ?? false;
		public int CurrentPosition => videoView?.CurrentPosition ?? 0;

		/// <summary>
		/// Shown in the given activity, the player's own.
		/// </summary>
		public VideoViewController(Activity activity, string url) : base(activity)
		{
			this.url = url;
		}

		public override void OnViewLoadedNative ()
		{
			base.OnViewLoadedNative ();

			View.BackgroundColour = Colour.Black;
			// The fullscreen flag is added to the player activity's own window.
			Activity.Window.AddFlags (WindowManagerFlags.Fullscreen);

			videoView = new VideoView (Activity);

			videoView.SetVideoURI(Android.Net.Uri.Parse(url));

			((FrameLayout)View).AddView (videoView, -1, -1, (config) =>
			{
				config.Gravity = GravityFlags.Center;
			});

			closeButton = CreateView<XImageButton> (view =>
			{
				view.Image = Image.FromBundle ("icon_close").TintedImage(Colour.White);

				view.Actioned += CloseActioned;
			});

			((FrameLayout)View).AddView (closeButton, WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(buttonSize), WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(buttonSize), (config => {
				config.LeftMargin = Constants.Padding;
				config.TopMargin = Constants.Padding;

				config.Gravity = GravityFlags.Top | GravityFlags.Left;

			}));

			mediaController = new CustomMediaController (Activity, closeButton);
			mediaController.SetAnchorView(videoView);
			videoView.SetMediaController(mediaController);
			videoView.Start();
		}

		void CloseActioned(object sender, EventArgs e)
		{
			Activity.OnBackPressed ();
		}

		/// <summary>
		/// Positions are in milliseconds, as the VideoView API uses them; the default of 0 restarts
		/// from the beginning.
		/// </summary>
		public void StartPlayback (int position = 0)
		{
			videoView.SeekTo (position);
			videoView.Start ();
		}

		public void SeekTo (int position)
		{
			videoView.SeekTo (position);
		}

		public void StopPlayback ()
		{
			videoView.StopPlayback ();
		}
	}

	class CustomMediaController : MediaController
	{
		XImageButton closeButton;

		public CustomMediaController (Activity activity, XImageButton closebutton) : base (activity)
		{
			closeButton = closebutton;
		}

		/// <summary>
		/// Calling base first keeps the platform's own hide behaviour; the close button is then set
		/// to Gone, so it is neither drawn nor touchable while the controls are hidden.
		/// </summary>
		public override void Hide ()
		{
			base.Hide ();
			closeButton.Visibility = ViewStates.Gone;
		}

		public override void Show ()
		{
			base.Show ();
			closeButton.Visibility = ViewStates.Visible;
		}
	}
}
