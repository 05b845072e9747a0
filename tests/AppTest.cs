// Test harness: the server replacement on a free port of 127.0.0.1, and the app launched through the Android
// head's main activity on the stand-in, from empty app storage, driven by the text-mode device's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Firebase.Messaging;
using Plugin.LocalNotifications;
using TextDevice;
using uCongress.Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace uCongress.Tests
{
    public abstract class AppTest : IDisposable
    {
        readonly string storage = Directory.CreateTempSubdirectory().FullName;
        protected EventServer Server;
        HttpListener answering;
        protected int Port;
        protected Phone Phone;

        protected AppTest()
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Browser.Opened.Clear();
            CrossLocalNotifications.Current.Scheduled.Clear();
            NotificationManager.Instance.Posted.Clear();
            NotificationManager.Instance.PostCount = 0;
            FirebaseMessaging.Instance.Topics.Clear();
            ActivityThread.Crashes.Clear();
        }

        protected string Root => $"http://127.0.0.1:{Port}/xEvent/vws/";
        protected static IDictionary<string, object> Props => Xamarin.Forms.Application.Current.Properties;
        protected static string Text(string key) => (string)Xamarin.Forms.Application.Current.Resources[key];

        /// <summary>Starts the server on the sample event, changed by edit, then the app.</summary>
        protected void Start(Action<XDocument> edit = null)
        {
            StartServer(edit);
            Launch();
        }

        /// <summary>(Re)starts the server on a changed copy of the sample event, on the same port once it has one.</summary>
        protected void StartServer(Action<XDocument> edit = null)
        {
            Server?.Dispose();
            var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "data", "DEMO.xml"));
            edit?.Invoke(doc);
            var folder = Directory.CreateDirectory(Path.Combine(storage, "server" + Guid.NewGuid())).FullName;
            doc.Save(Path.Combine(folder, "DEMO.xml"));
            if (Port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Server = new EventServer(folder, Port);
        }

        /// <summary>Puts in the server's place on its port one that answers every request with text.</summary>
        protected void Answer(string text)
        {
            Server.Dispose();
            answering = new HttpListener();
            answering.Prefixes.Add($"http://127.0.0.1:{Port}/");
            answering.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var response = answering.GetContext().Response;
                        response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(text));
                        response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Launches the app as a new process: Forms' and the app's static state anew, its storage kept.</summary>
        protected void Launch()
        {
            typeof(MainPage).GetField("AdvSeen", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var clear = typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            clear.Invoke(clear.IsStatic ? null : MessagingCenter.Instance, null);
            Xamarin.Forms.Forms.Alerts.Clear();
            Xamarin.Forms.Forms.Timers.Clear();
            Phone = new Phone(Path.Combine(storage, "app"));
            ActivityThread.Run(() => Xamarin.Forms.Application.Current.Resources["WebServiceRootUrl"] = Root);
        }

        /// <summary>Runs device commands; returns the last screen. The app must not crash.</summary>
        protected string Do(params string[] commands)
        {
            var screen = commands.Length == 0 ? Phone.Screen() : null;
            foreach (var command in commands) screen = Phone.Do(command);
            Assert.Empty(ActivityThread.Crashes);
            return screen;
        }

        /// <summary>Signs in to the sample event as a user does, and closes the welcome message.</summary>
        protected string SignIn(string visitor = "1001")
        {
            Do("type EvtCode DEMO", "type VisCode " + visitor, "tap BtLogin");
            return Phone.Page is MsgDataPage ? Do("back") : Phone.Screen();
        }

        protected static string[] Rows(string screen) =>
            Regex.Matches(screen, @"^  \d+\. (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.TrimEnd('\r')).ToArray();

        protected string Url(string webView) => Assert.IsType<UrlWebViewSource>(Phone.Find<WebView>(webView).Source).Url;

        /// <summary>Moves a session of the sample data to run from an hour ago to an hour from now.</summary>
        protected static Action<XDocument> RunningNow(string id) => doc =>
        {
            var ses = doc.Descendants("xSes").Single(s => (string)s.Attribute("Id") == id);
            ses.SetAttributeValue("sh", DateTime.Now.AddHours(-1).ToString("s"));
            ses.SetAttributeValue("eh", DateTime.Now.AddHours(1).ToString("s"));
        };

        public void Dispose()
        {
            Server?.Dispose();
            answering?.Close();
            try { Directory.Delete(storage, true); } catch (IOException) { }
        }
    }
}
