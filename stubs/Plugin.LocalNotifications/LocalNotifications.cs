// Stand-in for Plugin.LocalNotifications: keeps the scheduled notifications, as the device's alarm list would.
using System;
using System.Collections.Concurrent;

namespace Plugin.LocalNotifications
{
    public class LocalNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime NotifyTime { get; set; }
    }

    public class LocalNotifications
    {
        /// <summary>Scheduled notifications by id; showing an id again replaces it.</summary>
        public ConcurrentDictionary<int, LocalNotification> Scheduled { get; } = new ConcurrentDictionary<int, LocalNotification>();

        public void Show(string title, string body, int id, DateTime notifyTime) =>
            Scheduled[id] = new LocalNotification { Title = title, Body = body, NotifyTime = notifyTime };

        public void Cancel(int id) => Scheduled.TryRemove(id, out _);
    }

    public static class CrossLocalNotifications
    {
        public static LocalNotifications Current { get; } = new LocalNotifications();
    }
}
