/*
 * Receives Firebase push messages and shows the notification part of each one as a local Android
 * notification. Tapping the notification opens MainActivity. Messages without a notification
 * payload are ignored.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

namespace uCongress.Droid
{
    [Service(Name = "packageName.MyFirebaseMessagingService")]
    [IntentFilter(new String[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // The null-conditional check skips both a null message and a data-only message.
            if (message?.GetNotification() != null)
            {
                SendLocalNotification(message.GetNotification().Body);
            }
        }
        private void SendLocalNotification(string messageBody)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            // ClearTop reuses an existing MainActivity by clearing the activities above it,
            // instead of stacking another copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            // From Android 8.0 uses the channel created in MainActivity, so the channel id must
            // stay the same in both places; older versions have no channels.
            Notification.Builder notificationBuilder = (Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(this, "UC_CHAN_ID") : new Notification.Builder(this))
                .SetSmallIcon(Resource.Drawable.notification)
                .SetContentTitle("uCongress Notification")                
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);
            
            NotificationManager notificationManager = NotificationManager.FromContext(this);
            // Every notification uses id 0, so a new message replaces the one still shown instead
            // of adding a second.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
        // Only calls the base class; the new token is not stored or sent anywhere here.
        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
        }
    }
}
