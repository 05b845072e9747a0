/*
 * Covers signing in, signing out and what the menu shows afterwards. Each test types codes into
 * the login page with device commands. It then checks the page type, the screen text, and the
 * values the app keeps in Application.Current.Properties: event and visitor codes, sync stamp,
 * colour, cached data and read list, several keyed by the event code. Property changes made by a
 * test run through ActivityThread.Run. Launch acts as a new process that keeps this storage.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Firebase.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace uCongress.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void SignInStoresTheEventAndShowsItsMenuAndWelcome()
        {
            Start();
            // Signing in by hand rather than through SignIn keeps the welcome message page open
            // for inspection.
            var screen = Do("type EvtCode DEMO", "type VisCode 1001", "tap BtLogin");
            Assert.IsType<MsgDataPage>(Phone.Page);
            Assert.Contains("Welcome to the Demo Civic Tech Congress 2027", screen);
            Assert.Equal("1001", Props["vCode"]);
            Assert.Equal("DEMO", Props["xCode"]);
            Assert.Equal("20270301-01", Props["DEMO.Sync"]);
            Assert.Equal("#7a1f5c", Props["DEMO.BtColor"]);
            Assert.Contains("<Agenda>", (string)Props["DEMO.Data"]);
            Assert.Equal("1", Props["DEMO.ntfcnRead"]);
            // Sign-in subscribes to a push topic named after the event code.
            Assert.True(FirebaseMessaging.Instance.Topics.ContainsKey("DEMO"));

            // Closing the welcome message shows the main menu, where each tile lists its icon code
            // and caption. Tiles 1 and 5 use different icon font files.
            screen = Do("back");
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Contains("(btFr1: [f129] Event Info)", screen);
            Assert.Contains("(btFr5: [f017] My Time)", screen);
            Assert.Equal("solid.otf#Regular", Phone.Find<Label>("btIco1").FontFamily);
            Assert.Equal("regular.otf#Regular", Phone.Find<Label>("btIco5").FontFamily);
            // The event colour tints tile captions, tile frame borders and the side-menu frames.
            Assert.Equal(Color.FromHex("#7a1f5c"), Phone.Find<Label>("btTxt9").TextColor);
            Assert.Equal(Color.FromHex("#7a1f5c"), Phone.Find<Frame>("btFr5").BorderColor);
            Assert.Equal(Color.FromHex("#7a1f5c"), Phone.Find<Frame>("btHamFr2").BorderColor);
        }

        [Fact]
        public void WrongCodesAndNoNetworkShowTheNoLoginAlert()
        {
            Start();
            // Each pair is rejected: an unknown event, an unknown visitor and an empty event code.
            // After each one, both buttons must be enabled again.
            foreach (var (evt, vis) in new[] { ("NOPE", "1001"), ("DEMO", "9999"), ("", "1001") })
            {
                Assert.Contains("! Error: " + Text("NoLogin") + " [OK]", Do("type EvtCode " + evt, "type VisCode " + vis, "tap BtLogin"));
                Do("answer no");
                Assert.IsType<LoginPage>(Phone.Page);
                Assert.True(Phone.Find<Button>("BtLogin").IsEnabled && Phone.Find<Button>("BtScan").IsEnabled);
            }
            // Signing in offline fails the same way and stores no event code.
            Assert.Contains("! Error: " + Text("NoLogin"), Do("offline", "type EvtCode DEMO", "type VisCode 1001", "tap BtLogin"));
            Assert.False(Props.ContainsKey("xCode"));
            // Once back online, the OK reply is not XML. The app shows the parse exception first,
            // then NoLogin, and leaves the wait indicator stopped.
            Answer("OK");
            Assert.Contains("! Exception Error: System.Xml.XmlException", Do("answer no", "online", "tap BtLogin"));
            Assert.Contains("! Error: " + Text("NoLogin"), Do("answer no"));
            Assert.False(Phone.Find<ActivityIndicator>("WaitLogin").IsRunning);
        }

        [Fact]
        public void SignInAgainKeepsTheSyncedDataWithoutWelcome()
        {
            Start();
            SignIn();
            // After signing out the event code stays in its entry, so only the visitor code is
            // typed again.
            Do("tap btHamFr1", "answer yes");
            // The stored event data is edited here. Seeing the new caption shows the menu came
            // from the cache and not from a fresh server read.
            Android.App.ActivityThread.Run(() => Props["DEMO.Data"] = ((string)Props["DEMO.Data"]).Replace("Event Info", "Cached Info"));
            var screen = Do("type VisCode 1001", "tap BtLogin");
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Contains("Cached Info", screen);
        }

        [Fact]
        public void ScanningTheEventQrFillsTheEventCode()
        {
            Start();
            Do("tap BtScan");
            Assert.IsType<EvtScanPage>(Phone.Page);
            Do("scan DEMO");
            Assert.IsType<LoginPage>(Phone.Page);
            Assert.Equal("DEMO", Phone.Find<Entry>("EvtCode").Text);
        }

        [Fact]
        public void DefaultTilesOpenTheirPages()
        {
            // Removing the Menu elements makes the app fall back to its default tiles, in the
            // order of the pages array.
            Start(doc => doc.Descendants("Menu").Remove());
            SignIn();
            var pages = new[] { typeof(InfoPage), typeof(AgendaStylePage), typeof(MessagePage), typeof(MeetMePage), typeof(MyTimePage), typeof(VotePage), typeof(EvalPage), typeof(CertPage) };
            var webs = new[] { "MyTimeWebView xMyTime", "VoteWebView xVote", "EvalWebView xEval", "CertWebView xCert" };
            for (var tile = 1; tile <= pages.Length; tile++)
            {
                Do("tap btFr" + tile);
                Assert.IsType(pages[tile - 1], Phone.Page);
                // Tiles 5 to 8 are web views. Each webs entry holds the view name and the service
                // path, so tile 6 expects xVote with event DEMO and visitor 1001.
                if (tile > 4)
                {
                    var web = webs[tile - 5].Split(' ');
                    Assert.Equal(Root + web[1] + "/?x=DEMO&v=1001", Url(web[0]));
                }
                Do("back");
            }
        }

        [Fact]
        public void WithoutVisitorCodeOnlyTilesWithoutLoginOpen()
        {
            Start();
            // An empty visitor code signs in to the event only, so no vCode is stored.
            SignIn("");
            Assert.False(Props.ContainsKey("vCode"));
            // Meet-me needs a visitor and shows MustLoginMsg. Tile 8 stays on the menu without an
            // alert, while tile 7's custom page still opens.
            Assert.Contains("! Not Available: " + Text("MustLoginMsg") + " [OK]", Do("tap btFr4"));
            Do("answer no", "tap btFr8");
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Empty(Xamarin.Forms.Forms.Alerts);
            Do("tap btFr7");
            Assert.Equal("Venue", Assert.IsType<CustomPage>(Phone.Page).Title);
            // Inside the agenda, a session's evaluate button also asks for a login.
            Do("back", "tap btFr2", "pick AgendaStyleView 1", "pick AgendaView 1");
            Assert.Contains("! Not Available: " + Text("MustLoginMsg"), Do("tap BtEvaluate"));
        }

        [Fact]
        public void SponsorPopupShowsOncePerProcessAndSendsLinksToTheBrowser()
        {
            Start();
            // The sponsor popup appears right after sign-in. Its link goes to the browser while
            // the popup keeps its HTML source.
            var screen = SignIn();
            Assert.Contains("web AdvWebView: Sponsored by Sponsor Co.", screen);
            Do("link AdvWebView https://sponsor.example.com/");
            Assert.Equal(new[] { "https://sponsor.example.com/" }, Browser.Opened);
            Assert.IsType<HtmlWebViewSource>(Phone.Find<WebView>("AdvWebView").Source);
            // Once closed, the popup stays hidden for the rest of the process, even after
            // returning to the menu.
            Assert.DoesNotContain("AdvWebView", Do("tap AdvClose"));
            Assert.DoesNotContain("AdvWebView", Do("tap btFr1", "back"));

            // Launch resets the static AdvSeen flag, so a new process shows the popup again, and a
            // timer tick closes it.
            Launch();
            Assert.Contains("AdvWebView", Phone.Screen());
            Assert.DoesNotContain("AdvWebView", Do("tick"));
        }

        [Fact]
        public void SignOutAsksThenForgetsTheVisitorAndKeepsTheEvent()
        {
            Start();
            SignIn();
            // Sign-out asks first, and answering no keeps the visitor signed in.
            Assert.Contains("! Alert!: " + Text("ConfirmLogout") + " [Yes/No]", Do("tap btHamFr1"));
            Do("answer no");
            Assert.IsType<MainPage>(Phone.Page);
            Assert.Equal("1001", Props["vCode"]);

            Do("tap btHamFr1", "answer yes");
            Assert.IsType<LoginPage>(Phone.Page);
            Assert.False(Props.ContainsKey("vCode") || Props.ContainsKey("xCode"));
            // Yes removes both codes, keeps the event under LastxCode and drops every topic. A new
            // launch opens the login page with the event code filled in.
            Assert.Equal("DEMO", Props["LastxCode"]);
            Assert.Empty(FirebaseMessaging.Instance.Topics);
            Launch();
            Assert.IsType<LoginPage>(Phone.Page);
            Assert.Equal("DEMO", Phone.Find<Entry>("EvtCode").Text);
        }
    }
}
