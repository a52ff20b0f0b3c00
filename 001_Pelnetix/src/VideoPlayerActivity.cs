/*
 * Shows a VideoViewController for a URL passed in the launching Intent under the VideoUrl extra,
 * and restores playback when the app returns to the foreground. OnPause records whether the video
 * was playing and its position. The app-wide foreground event then either restarts playback at
 * that position or only seeks to it. Handlers are attached to App.Instance in OnCreate and
 * detached in OnDestroy; otherwise the app-level events would keep a reference to the finished
 * activity and keep calling into it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Pelnetix.Controllers;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix
{
    [Activity(Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Sensor)]
    public class VideoPlayerActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra key; a launch without this extra passes null to the controller, because
        /// GetStringExtra returns null for a missing key.
        /// </summary>
        public const string VideoUrl = "VideoUrl";

        bool activityDidPauseWhileVideoWasPlaying;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentController(new VideoViewController(this, Intent.GetStringExtra(VideoUrl)));

            App.Instance.AppEnteredForeground += InstanceOnAppEnteredForeground;
            App.Instance.AppEnteredBackground += InstanceOnAppEnteredBackground;
        }

        /// <summary>
        /// Set in OnPause, in whatever units VideoViewController.CurrentPosition reports, and
        /// replayed by the foreground handler.
        /// </summary>
        int activityPausedVideoPosition;

        protected override void OnPause()
        {
            base.OnPause();

            if (ContentController is VideoViewController videoViewController)
            {
                // Captured only when the content is a VideoViewController; otherwise the earlier
                // values stay.
                activityDidPauseWhileVideoWasPlaying = videoViewController.IsPlaying;
                activityPausedVideoPosition = videoViewController.CurrentPosition;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            App.Instance.AppEnteredForeground -= InstanceOnAppEnteredForeground;
            App.Instance.AppEnteredBackground -= InstanceOnAppEnteredBackground;
        }

        public override void OnBackPressed()
        {
            // Requests portrait before leaving, overriding the Sensor orientation declared on the
            // activity.
            RequestedOrientation = ScreenOrientation.Portrait;

            base.OnBackPressed();

            Finish();
        }

        private void InstanceOnAppEnteredForeground(object sender, EventArgs e)
        {
            if (ContentController is VideoViewController videoViewController)
            {
                if (activityDidPauseWhileVideoWasPlaying)
                {
                    // we need to resume video playback using the position we last saw it
                    videoViewController.StartPlayback(activityPausedVideoPosition);
                }
                else
                {
                    // we can just seek back to the position we stopped at
                    videoViewController.SeekTo(activityPausedVideoPosition);
                }
            }
        }

        private void InstanceOnAppEnteredBackground(object sender, EventArgs e)
        {
        }
    }
}
