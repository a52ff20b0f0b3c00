// Stand-in for Android.App notifications (Mono.Android): NotificationManager keeps what is posted in a public list a host or test can show and tap.
using Android.Content;
using Android.Graphics;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public Bitmap LargeIcon { get; set; }
        public bool AutoCancel { get; set; }
        public int Visibility { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public long[] Vibrate { get; set; }
        public Net.Uri Sound { get; set; }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public bool LightsEnabled { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public Net.Uri Sound { get; private set; }
        public Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;
        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;
        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes) { Sound = sound; AudioAttributes = audioAttributes; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private static readonly List<(int Id, Notification Notification)> posted = new List<(int, Notification)>();
        private static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager() { }

        /// <summary>The notifications showing, by id (host- and test-facing); a new one with the same id replaces the old.</summary>
        public static IReadOnlyList<(int Id, Notification Notification)> Posted { get { lock (posted) return posted.ToList(); } }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // With an existing id the first channel is kept unchanged; real Android updates some
            // settings, such as the name, when a channel is created again.
            lock (channels) channels.TryAdd(channel.Id, channel);
        }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                posted.RemoveAll(p => p.Id == id);
                posted.Add((id, notification));
            }
        }

        public void Cancel(int id) { lock (posted) posted.RemoveAll(p => p.Id == id); }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728, Immutable = 67108864 }

    /// <summary>An intent to start later; Send() starts it as tapping the notification would.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, flags);

        public void Send() => Context.StartActivity(Intent);
    }
}
