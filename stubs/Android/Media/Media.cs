// Stand-in for Android.Media (Mono.Android): players keep what they were given; Start() marks them playing; no sound is made.
using Android.Content.Res;

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public enum AudioUsageKind { Unknown = 0, Media = 1, Notification = 5, Game = 14 }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes() { }

        public AudioContentType ContentType { get; private set; }

        public AudioUsageKind Usage { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType) { attributes.ContentType = contentType; return this; }

            public Builder SetUsage(AudioUsageKind usage) { attributes.Usage = usage; return this; }

            public AudioAttributes Build() => attributes;
        }
    }

    /// <summary>Keeps its data source; Prepare() raises Prepared (as a prepared player would), Start() marks it playing.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public string DataSource { get; private set; }

        public bool IsPlaying { get; private set; }

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(AssetFileDescriptor afd) => DataSource = afd.FilePath;

        public void Prepare() => Prepared?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Playback never ends here: IsPlaying stays true and Completion is never raised, whereas
        /// Android raises it when a sound that does not loop finishes.
        /// </summary>
        public void Start() => IsPlaying = true;

        public void Release() => IsPlaying = false;
    }
}
