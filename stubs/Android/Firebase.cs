// Stand-in for Firebase Cloud Messaging as the head calls it: the subscribed topics are kept, and a push
// message reaches the app's messaging service (the class with the MESSAGING_EVENT intent filter).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public ConcurrentDictionary<string, bool> Topics { get; } = new ConcurrentDictionary<string, bool>();

        public void SubscribeToTopic(string topic) => Topics[topic] = true;
        public void UnsubscribeFromTopic(string topic) => Topics.TryRemove(topic, out _);

        /// <summary>A message from the server reaches the service that the app declares for it.</summary>
        public static void Deliver(RemoteMessage message)
        {
            var type = ActivityThread.App.GetTypes()
                .First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && ((IntentFilterAttribute[])t.GetCustomAttributes(typeof(IntentFilterAttribute), false))
                    .Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            ((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(message);
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string p0) { }
    }

    public class RemoteMessage
    {
        readonly Notification notification;

        /// <summary>A message with a notification part (body not null) and/or data.</summary>
        public RemoteMessage(string notificationBody, IDictionary<string, string> data = null)
        {
            if (notificationBody != null) notification = new Notification { Body = notificationBody };
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification
        {
            public string Body { get; set; }
        }
    }
}
