/*
 * Handles Firebase Cloud Messaging callbacks. A refreshed token is saved in the settings store
 * under the name of ISettings.NativePushToken. Each incoming message's "body" data value is shown
 * as a notification titled "Pelnetix" that opens AppActivity when tapped. Every notification uses
 * the same id, so a new message replaces the one still showing.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;

using Firebase.Messaging;

using WelbeBex.Xplat;

namespace Pelnetix
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PelnetixFirebaseMessagingService : FirebaseMessagingService
    {
        // Read once when the class is first used, so Bootstrapper.SettingsStore must already be
        // set when Firebase starts this service.
        static readonly ISettingsStore SettingsStore = Bootstrapper.SettingsStore;
        
        private NotificationManager notificationManager;

        private const string notificationTitle = "Pelnetix";
        private const string pelnetixGeneralNotificationChannelID = "1";
        private const string pelnetixGeneralNotificationChannelDescription = "General Notifications for Pelnetix";

        /// <summary>
        /// Called when Firebase issues a new token; the token is saved to the settings store.
        /// </summary>
        /// <param name="newToken"></param>
        public override void OnNewToken(string newToken)
        {
            base.OnNewToken(newToken);

            Log.Info("Firebase Token refreshed.");

            SettingsStore.SetString(nameof(Services.ISettings.NativePushToken), newToken);
        }

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            base.OnMessageReceived(remoteMessage);

            // Only the "body" entry is read, and when it is missing the notification is built with
            // null text.
            remoteMessage.Data.TryGetValue("body", out string message);

            Log.Debug($"From:    {remoteMessage.From}");
            Log.Debug($"Message: {message}");

            SendNotification(notificationTitle, message);
        }

        private void SendNotification(string title, string message)
        {
            var intent = new Intent(this, typeof(App.AppActivity));
            // SingleTop reuses AppActivity when it is already on top instead of starting another
            // copy.
            intent.AddFlags(ActivityFlags.SingleTop);

            // OneShot lets the intent be sent only once, and Immutable keeps its contents fixed
            // after creation.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            notificationManager = (NotificationManager)GetSystemService(NotificationService);

            Notification notification;

            // From Android 8 (API 26), the channel controls importance, sound, vibration and
            // lights, so it is created before each notification. On older versions the builder's
            // sound and vibration settings apply instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationChannel = new NotificationChannel(pelnetixGeneralNotificationChannelID, pelnetixGeneralNotificationChannelDescription, NotificationImportance.High);
                notificationChannel.EnableLights(true);
                notificationChannel.LightColor = Color.Red.ToArgb();
                notificationChannel.EnableVibration(true);

                notificationChannel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.Notification)
                    .Build());


                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            notification = new NotificationCompat.Builder(this, pelnetixGeneralNotificationChannelID)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Mipmap.ic_launcher_round))
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetVisibility(0)
                .SetContentIntent(pendingIntent)
                .SetVibrate(vibrationPattern)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .Build();

            notificationManager.Notify(0, notification);
        }

        // Durations in milliseconds, alternating off and on: wait 500 ms, then vibrate for 500 ms.
        private long[] vibrationPattern = new long[] { 500, 500 };
    }

}
