/*
 * Plays a named MP3 from the app's bundled Sounds assets using Android's MediaPlayer, and offers a
 * lazily created shared instance.
 */
namespace Pelnetix.Services
{
    using System;
    using Android.App;
    using Android.Media;

    public class SoundsManager : ISoundsManager
    {
        private static SoundsManager _instance;
        public SoundsManager() { }
        /// <summary>
        /// Builds the shared instance on first read; the public constructor still allows separate
        /// instances.
        /// </summary>
        public static SoundsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SoundsManager();
                }
                return _instance;
            }
        }

        public async void PlaySound(string soundName)
        {
            var mediaPlayer = new MediaPlayer();
            try
            {
                // For soundName "click", this opens the asset "Sounds/click.mp3".
                using (var afd = Application.Context.Assets.OpenFd($"Sounds/{soundName}.mp3"))
                {
                    // Handlers are attached before the source is set; when playback ends, the
                    // player releases itself.
                    mediaPlayer.Prepared += (s, e) => mediaPlayer.Start();
                    mediaPlayer.Completion += (s, e) => mediaPlayer.Release();
                    mediaPlayer.SetDataSource(afd);
                    mediaPlayer.Prepare();
                }
            }
            catch (Exception e)
            {
                Log.Debug($"Failed to play sound '{soundName}'.", e);
                // No playback ran, so no Completion event will release this player.
                mediaPlayer.Release();
            }
        }

    }
}
