// Stand-in for the Android platform pieces that src/Droid calls (no Android on this machine). Posted
// notifications, channels and window flags are kept so the device can show them and a test can read them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Activity : Content.Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        internal void Create(Bundle bundle) => OnCreate(bundle);
    }

    public class Service : Content.Context { }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public class PendingIntent
    {
        public Content.Intent Intent { get; private set; }

        /// <summary>
        /// Context, requestCode and flags are ignored here and only the intent is kept, whereas
        /// Android registers a system PendingIntent that honours them, such as OneShot.
        /// </summary>
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification
    {
        public string ChannelId { get; private set; }
        public int SmallIcon { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Content.Context context, string channelId) { n.ChannelId = channelId; }
            /// <summary>
            /// This overload leaves ChannelId null in the stub and Notify still stores the
            /// notification, whereas Android 8 and later does not show a notification that has no
            /// channel.
            /// </summary>
            public Builder(Content.Context context) { }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Notification Build() => n;
        }
    }

    public class NotificationManager
    {
        public static NotificationManager Instance { get; } = new NotificationManager();
        /// <summary>The notifications shown, by id: a new one with the same id replaces the old.</summary>
        public ConcurrentDictionary<int, Notification> Posted { get; } = new ConcurrentDictionary<int, Notification>();
        public ConcurrentDictionary<string, NotificationChannel> Channels { get; } = new ConcurrentDictionary<string, NotificationChannel>();
        /// <summary>Counts every Notify, so the device can tell a new post.</summary>
        public int PostCount;

        public static NotificationManager FromContext(Content.Context context) => Instance;
        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) { Posted[id] = notification; Interlocked.Increment(ref PostCount); }
    }

    /// <summary>
    /// The app process's main thread: one thread with its own queue and SynchronizationContext, which
    /// launches activities and runs every UI call. Work that throws there is kept in Crashes (Android
    /// would stop the app).
    /// </summary>
    public static class ActivityThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int pending;
        public static Thread Main { get; }
        public static List<Exception> Crashes { get; } = new List<Exception>();
        /// <summary>The app's private storage folder.</summary>
        public static string FilesDir { get; private set; }
        /// <summary>The installed app: the head's assembly.</summary>
        public static System.Reflection.Assembly App { get; private set; }

        static ActivityThread()
        {
            Main = new Thread(Loop) { IsBackground = true, Name = "main" };
            Main.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { lock (Crashes) Crashes.Add(e); Console.Error.WriteLine("app crashed: " + e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public static bool IsIdle => Volatile.Read(ref pending) == 0;

        public static void Post(Action action) { Interlocked.Increment(ref pending); queue.Add(action); }

        /// <summary>Runs action on the main thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (Thread.CurrentThread == Main) { action(); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new AggregateException(error);
        }

        /// <summary>Starts the app as Android does: the activity marked MainLauncher gets OnCreate.</summary>
        public static Activity Launch(System.Reflection.Assembly app, string filesDir)
        {
            FilesDir = filesDir;
            App = app;
            System.IO.Directory.CreateDirectory(filesDir);
            foreach (var type in app.GetTypes())
                if (type.GetCustomAttributes(typeof(ActivityAttribute), false) is ActivityAttribute[] a && a.Length > 0 && a[0].MainLauncher)
                {
                    Activity activity = null;
                    Run(() => { activity = (Activity)Activator.CreateInstance(type); activity.Create(null); });
                    return activity;
                }
            throw new InvalidOperationException("no activity with MainLauncher = true");
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => ActivityThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        /// <summary>
        /// Only the notification service name gives an object here; any other name gives null,
        /// whereas Android returns the matching system service.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? App.NotificationManager.Instance : null;
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000 }

    public class Intent
    {
        /// <summary>
        /// The context is ignored and only the target type is kept, whereas Android builds an
        /// explicit component from both.
        /// </summary>
        public Intent(Context context, Type type) { Type = type; }
        public Type Type { get; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 26 in this stub, whereas a real device reports its own
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The stand-in device has Google Play services.</summary>
        public int IsGooglePlayServicesAvailable(Content.Context context) => ConnectionResult.Success;
    }
}
