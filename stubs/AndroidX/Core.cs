// Stand-in for AndroidX Core's NotificationCompat (AndroidX.Core.App).
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        /// <summary>Builds a plain Notification holding what was set.</summary>
        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetLargeIcon(Bitmap icon) { notification.LargeIcon = icon; return this; }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            public Builder SetVisibility(int visibility) { notification.Visibility = visibility; return this; }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Builder SetVibrate(long[] pattern) { notification.Vibrate = pattern; return this; }

            public Builder SetSound(global::Android.Net.Uri sound) { notification.Sound = sound; return this; }

            /// <summary>
            /// Each Build returns the same Notification, so later setter calls change ones already
            /// built, while NotificationCompat.Builder makes a new one each call.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}
