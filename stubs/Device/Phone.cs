// The text-mode device: it launches the app's MainLauncher activity on the stand-in Android platform, takes
// the commands a user's touches would give, and prints the current page once the app has settled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Views;
using Firebase.Messaging;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace TextDevice
{
    public class Phone
    {
        static readonly HttpClient web = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        int notifications, browsed, crashes;
        string reminders = "";

        public Activity Activity { get; }

        /// <summary>Starts the app with its private storage in the given folder.</summary>
        public Phone(string storage)
        {
            Activity = ActivityThread.Launch(Assembly.Load("uCongress.Droid"), storage);
            Settle();
        }

        public Page Page => ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage;

        /// <summary>The view or page field that the current page's XAML names (x:Name) or its code holds.</summary>
        public T Find<T>(string name) where T : class =>
            Page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(Page) as T
            ?? throw new ArgumentException("no " + typeof(T).Name + " named " + name + " on " + Page.GetType().Name);

        /// <summary>Runs one command line and returns the screen once the app has settled.</summary>
        public string Do(string line)
        {
            var parts = line.Trim().Split(' ', 3);
            string arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument: " + line);
            var said = "";
            switch (parts[0])
            {
                case "type":
                    var text = parts.Length > 2 ? parts[2] : "";
                    ActivityThread.Run(() => Find<InputView>(arg(1)).Text = text);
                    break;
                case "tap":
                    ActivityThread.Run(() =>
                    {
                        var view = Find<View>(arg(1));
                        if (!view.IsEnabled || !view.IsVisible) throw new InvalidOperationException(arg(1) + " is disabled or hidden");
                        if (view is Button button) ((IButtonController)button).SendClicked();
                        else view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
                    });
                    break;
                case "pick":
                    ActivityThread.Run(() => Pick(Find<ListView>(arg(1)), int.Parse(arg(2))));
                    break;
                case "link":
                    ActivityThread.Run(() => Link(Find<WebView>(arg(1)), arg(2)));
                    break;
                case "back":
                    ActivityThread.Run(() => ((Xamarin.Forms.Platform.Android.FormsAppCompatActivity)Activity).OnBackPressed());
                    break;
                case "answer":
                    AlertArguments alert;
                    lock (Xamarin.Forms.Forms.Alerts) { alert = Xamarin.Forms.Forms.Alerts.LastOrDefault() ?? throw new InvalidOperationException("no alert is open"); Xamarin.Forms.Forms.Alerts.Remove(alert); }
                    ActivityThread.Post(() => alert.SetResult(arg(1) == "yes" && alert.Accept != null));
                    break;
                case "scan":
                    var scanner = Page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(Page)).OfType<ZXingScannerView>().FirstOrDefault()
                        ?? throw new InvalidOperationException("no scanner on this page");
                    scanner.RaiseScanResult(new ZXing.Result(line.Trim().Substring(5), null, null, ZXing.BarcodeFormat.QR_CODE));
                    break;
                case "push":
                    // A topic message reaches the app only while it is subscribed to the topic.
                    if (FirebaseMessaging.Instance.Topics.ContainsKey(arg(1))) FirebaseMessaging.Deliver(new RemoteMessage(arg(2)));
                    else said = "push: not subscribed to " + arg(1) + Environment.NewLine;
                    break;
                case "offline":
                case "online":
                    Connectivity.NetworkAccess = parts[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                    break;
                case "tick":
                    Xamarin.Forms.Forms.Tick();
                    break;
                default:
                    throw new ArgumentException("unknown command: " + parts[0]);
            }
            Settle();
            return Screen() + said;
        }

        /// <summary>Waits until the main thread is idle, no animation runs and every request is answered.</summary>
        public static void Settle()
        {
            var quiet = 0;
            for (var waited = 0; quiet < 8 && waited < 20000; waited += 10)
            {
                Thread.Sleep(10);
                quiet = Xamarin.Forms.Forms.IsIdle ? quiet + 1 : 0;
            }
        }

        static void Pick(ListView list, int n)
        {
            var g = 0;
            foreach (var group in Groups(list))
            {
                var rows = group.Cast<object>().Count();
                if (n <= rows)
                {
                    if (list.IsGroupingEnabled) list.NotifyRowTapped(g, n - 1, null);
                    else list.NotifyRowTapped(n - 1, null);
                    return;
                }
                n -= rows;
                g++;
            }
            throw new ArgumentException("no such row");
        }

        static IEnumerable<IEnumerable> Groups(ListView list) =>
            list.ItemsSource == null ? new IEnumerable[0] : list.IsGroupingEnabled ? list.ItemsSource.Cast<IEnumerable>() : new[] { list.ItemsSource };

        /// <summary>A link tapped in the web view: the app may cancel it, else the view loads the address.</summary>
        static void Link(WebView web, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel) return;
            ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, source);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }

        /// <summary>The current page as text: title, views by name, open alerts, and what the system showed since the last screen.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            ActivityThread.Run(() =>
            {
                var page = Page;
                var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Select(f => (f.Name, Value: f.GetValue(page))).Where(f => f.Value is Element).ToDictionary(f => (Element)f.Value, f => f.Name);
                sb.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
                Show(page, names, sb);
            });
            lock (Xamarin.Forms.Forms.Alerts)
                foreach (var a in Xamarin.Forms.Forms.Alerts)
                    sb.AppendLine("! " + a.Title + ": " + a.Message + " [" + string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b != null)) + "]");
            var manager = NotificationManager.Instance;
            for (; notifications < manager.PostCount; notifications++)
                foreach (var n in manager.Posted.Values) sb.AppendLine("notification: " + n.Title + ": " + n.Text);
            lock (Browser.Opened)
                for (; browsed < Browser.Opened.Count; browsed++) sb.AppendLine("browser: " + Browser.Opened[browsed]);
            lock (ActivityThread.Crashes)
                for (; crashes < ActivityThread.Crashes.Count; crashes++) sb.AppendLine("crash: " + ActivityThread.Crashes[crashes].Message);
            var scheduled = string.Concat(CrossLocalNotifications.Current.Scheduled.OrderBy(r => r.Value.NotifyTime).ThenBy(r => r.Key).Select(r =>
                "reminder: " + r.Value.NotifyTime.ToString("d/M/yyyy HH:mm", CultureInfo.InvariantCulture) + " " + r.Value.Title + ": " + r.Value.Body + Environment.NewLine));
            if (scheduled != reminders) sb.Append((reminders = scheduled) == "" ? "reminders: none" + Environment.NewLine : scheduled);
            if (Activity.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn)) sb.AppendLine("screen: kept on");
            // Icon-font glyphs (private use area) are shown as their code point.
            return Regex.Replace(sb.ToString(), "[\uf000-\uf8ff]", m => "[" + ((int)m.Value[0]).ToString("x") + "]");
        }

        static void Show(Element e, Dictionary<Element, string> names, StringBuilder sb)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            names.TryGetValue(e, out var name);
            var label = name == null ? "" : name + ": ";
            switch (e)
            {
                case ZXingBarcodeImageView qr:
                    sb.AppendLine($"qr {label}{qr.BarcodeValue} ({qr.BarcodeOptions.Width}x{qr.BarcodeOptions.Height}, margin {qr.BarcodeOptions.Margin})");
                    return;
                case Label l when !string.IsNullOrEmpty(l.Text):
                    sb.AppendLine(label + l.Text);
                    return;
                case InputView input:
                    sb.AppendLine(label + "[" + input.Text + "]");
                    return;
                case Button b:
                    sb.AppendLine("(" + label + b.Text + (b.IsEnabled ? "" : ", disabled") + ")");
                    return;
                case ActivityIndicator busy when busy.IsRunning:
                    sb.AppendLine("(busy)");
                    return;
                case Image i when i.Source != null:
                    sb.AppendLine("image " + label + (i.Source is UriImageSource u ? u.Uri.ToString() : (i.Source as FileImageSource)?.File));
                    return;
                case WebView w:
                    sb.AppendLine("web " + label + (w.Source is UrlWebViewSource url ? url.Url + Load(url.Url) : Html((w.Source as HtmlWebViewSource)?.Html)));
                    return;
                case ListView list:
                    sb.AppendLine("list " + label);
                    var row = 0;
                    foreach (var group in Groups(list))
                    {
                        if (list.IsGroupingEnabled) sb.AppendLine("  # " + Texts(list.GroupHeaderTemplate?.CreateContent(), group));
                        foreach (var item in group) sb.AppendLine("  " + ++row + ". " + Texts(list.ItemTemplate.CreateContent(), item));
                    }
                    return;
                case View tappable when tappable.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    sb.AppendLine("(" + label + Texts(tappable, tappable.BindingContext) + ")");
                    return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren) Show(child, names, sb);
        }

        /// <summary>The texts a cell or view shows for the given item.</summary>
        static string Texts(object content, object item)
        {
            if (content is BindableObject b && b.BindingContext != item) b.BindingContext = item;
            var texts = new List<string>();
            void walk(object o)
            {
                if (o is VisualElement v && !v.IsVisible) return;
                if (o is Label l) texts.Add(l.Text);
                if (o is TextCell t) texts.Add(t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " " + t.Detail));
                if (o is ViewCell vc) walk(vc.View);
                if (o is Element el && !(o is ViewCell)) foreach (var child in ((IElementController)el).LogicalChildren) walk(child);
            }
            walk(content);
            return string.Join(" ", texts.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>The text of a page of the app's own server, on a line after its address; nothing for other addresses or no answer.</summary>
        static string Load(string url)
        {
            if (!url.StartsWith(Xamarin.Forms.Application.Current.Resources["WebServiceRootUrl"].ToString(), StringComparison.Ordinal)) return "";
            try { return Environment.NewLine + "  " + Html(web.GetStringAsync(url).GetAwaiter().GetResult(), new Uri(url)); }
            catch (Exception) { return ""; }
        }

        static string Html(string html, Uri at = null)
        {
            if (html == null) return "";
            var text = Regex.Replace(Regex.Replace(html, "<head>.*?</head>", "", RegexOptions.Singleline), "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>",
                m => m.Groups[2].Value + " [" + (at == null ? m.Groups[1].Value : new Uri(at, m.Groups[1].Value).ToString()) + "]", RegexOptions.Singleline);
            return Regex.Replace(Regex.Replace(text, "<[^>]+>", " "), @"\s+", " ").Trim();
        }
    }
}
