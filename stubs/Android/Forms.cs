// Stand-in for the Android pieces of Xamarin.Forms, Xamarin.Essentials and ZXing.Net.Mobile that the head calls.
// Forms.Init installs the Forms platform as the real one does: platform services on the main thread, a ticker,
// Application.Properties in a file of the app's storage folder, alerts, and Device.StartTimer timers, which are
// kept until the device's tick command (or a test) fires them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool installed;
        static int inFlight;
        /// <summary>Open alerts, the newest last; answering one sets its result.</summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        /// <summary>Timers started with Device.StartTimer, each kept until its callback returns false.</summary>
        public static List<Func<bool>> Timers { get; } = new List<Func<bool>>();
        internal static bool Animating;

        /// <summary>True when the main thread is idle, no animation runs and no HTTP request is open.</summary>
        public static bool IsIdle => ActivityThread.IsIdle && !Animating && Volatile.Read(ref inFlight) == 0 && ThreadPool.PendingWorkItemCount == 0;

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, args) => { lock (Alerts) Alerts.Add(args); });
            if (installed) return;
            installed = true;
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith(".Start")) Interlocked.Increment(ref inFlight);
                        else if (e.Key.EndsWith(".Stop")) Interlocked.Decrement(ref inFlight);
                    }), (name, a, b) => true);
            }));
        }

        /// <summary>Fires every started timer once, on the main thread.</summary>
        public static void Tick() => ActivityThread.Post(() =>
        {
            foreach (var timer in Timers.ToArray())
                if (!timer()) Timers.Remove(timer);
        });

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PropertiesFile : IDeserializer
        {
            static string Path => System.IO.Path.Combine(ActivityThread.FilesDir, "PropertyStore.forms");
            static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(Path)) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                using var stream = File.OpenRead(Path);
                return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using var stream = File.Create(Path);
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        class FormsTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() { Animating = true; timer = new Timer(_ => ActivityThread.Post(() => SendSignals()), null, 16, 16); }
            protected override void DisableTimer() { timer?.Dispose(); timer = null; Animating = false; }
        }

        /// <summary>The app's storage folder, where Forms keeps its image cache.</summary>
        class AppStore : IIsolatedStorageFile
        {
            static string Full(string path) => System.IO.Path.Combine(ActivityThread.FilesDir, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != ActivityThread.Main;
            /// <summary>
            /// Always Light here, whereas Android reports the system's dark or light setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => ActivityThread.Post(action);
            public Ticker CreateTicker() => new FormsTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            /// <summary>
            /// Every named size gives 14 here, unlike Android, where each NamedSize maps to its own
            /// font size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
            /// <summary>
            /// Throws here, whereas on Android the uri is handed to another app to open.
            /// </summary>
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            /// <summary>
            /// The interval is ignored: the callback runs only when Tick fires, not once per
            /// interval as in Forms.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Timers.Add(callback);
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures as 100 by 20 whatever the constraints, unlike Android, which
            /// measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Shows the app's main page: its pages get IsPlatformEnabled and navigation sends Appearing and Disappearing.</summary>
        protected void LoadApplication(Application application)
        {
            application.DescendantAdded += (s, e) => { if (e.Element is Page p) p.IsPlatformEnabled = true; };
            Enable(application.MainPage);
            if (application.MainPage is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = e.Page.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                nav.Popped += (s, e) => { e.Page.SendDisappearing(); nav.CurrentPage.SendAppearing(); };
            }
            application.SendStart();
            application.MainPage.SendAppearing();
        }

        static void Enable(Element element)
        {
            if (element is Page page) page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren) Enable(child);
        }

        /// <summary>The hardware Back key.</summary>
        public virtual void OnBackPressed() => Application.Current.MainPage.SendBackButtonPressed();
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
