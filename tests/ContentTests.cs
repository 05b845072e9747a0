/*
 * End-to-end checks of the content tiles. Each test starts the server on the sample event
 * (sometimes edited first), launches the app and signs in through the inherited helpers. It then
 * drives the tiles with device commands and asserts on the returned screen text, the current page,
 * stored properties or the recorded browser openings. Rows keeps only the numbered lines of a
 * screen, so list assertions follow on-screen order. Some tests replace the server with a
 * plain-text answerer, or dispose it partway through, to reach error paths.
 */
using System.Linq;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace uCongress.Tests
{
    public class ContentTests : AppTest
    {
        [Fact]
        public void InfoShowsSectionsAndOpensSpeakerLinksInTheAppAndOthersInTheBrowser()
        {
            Start();
            SignIn();
            Assert.Equal(new[] { "About the Event", "Keynote Speaker", "Travel and Hotels" }, Rows(Do("tap btFr1")));
            Assert.Contains("web InfoItemWebView: The congress opens with Dana Whitfield", Do("pick InfoView 2"));
            // A speaker link opens a native speaker page instead of a browser. Browser.Opened
            // later holds only the external link.
            var screen = Do("link InfoItemWebView https://www.conf.example/xEvent/vws/xAgenda/SpeakerInfo.asp?p=2");
            Assert.IsType<SpeakerPage>(Phone.Page);
            Assert.Contains("Dana Whitfield writes about public services and design.", screen);
            // Two backs leave the speaker page and the info item and return to the section list
            // before the third section is picked.
            Do("back", "back", "pick InfoView 3", "link InfoItemWebView https://www.example.org/travel");
            Assert.IsType<InfoItemPage>(Phone.Page);
            Assert.Equal(new[] { "https://www.example.org/travel" }, Browser.Opened);
        }

        [Fact]
        public void CustomPageFollowsFileLinksInPlaceAndOthersInTheBrowser()
        {
            Start();
            SignIn();
            // Stripping carriage returns lets the expected newline between the title and the web
            // view line match on any line ending.
            Assert.Contains("== Venue ==\nweb CustomPageWebView: Eastham Conference Centre", Do("tap btFr7").Replace("\r", ""));
            Assert.Contains("== Floor Plan ==\nweb CustomPageWebView: Ground floor", Do("link CustomPageWebView file://floorplan/").Replace("\r", ""));
            // The file link loads in the same page rather than pushing a new one, so the stack
            // still holds only the main page and the custom page.
            Assert.Equal(2, Phone.Page.Navigation.NavigationStack.Count);
            Assert.Contains("== Floor Plan ==", Do("link CustomPageWebView file://nosuch/"));
            Do("link CustomPageWebView https://maps.example.org/eastham-centre");
            Assert.Equal(new[] { "https://maps.example.org/eastham-centre" }, Browser.Opened);
        }

        [Fact]
        public void MessagesShowReadStateAndATapMarksOneReadAndOpensIt()
        {
            Start();
            SignIn();
            // Every message starts out unread, with the same marker in front of its title.
            Assert.All(Rows(Do("tap btFr3")), r => Assert.StartsWith("[f0e0]", r));
            var screen = Do("pick MsgListView 2");
            Assert.Contains("MsgDate: 15/3/2027 12:05\nweb MsgWebView: Lunch is served in the foyer until 13:45.", screen.Replace("\r", ""));
            // Picking the second row extends the per-event read list from the 1 stored at sign-in
            // to 1,3.
            Assert.Equal("1,3", Props["DEMO.ntfcnRead"]);
            // The first six characters of each row are its bracketed marker. Only the opened row's
            // marker changes.
            Assert.Equal(new[] { "[f0e0]", "[f2b6]", "[f0e0]" }, Rows(Do("back")).Select(r => r.Substring(0, 6)));
        }

        [Fact]
        public void MessagesAreHiddenWhenThereAreNoneOrTheReplyIsNotXml()
        {
            // With every msg element removed the event has no messages, so the list is hidden
            // instead of shown empty.
            Start(doc => doc.Descendants("msg").Remove());
            SignIn();
            Do("tap btFr3");
            Assert.False(Phone.Find<ListView>("MsgListView").IsVisible);
            // Answer puts in a listener that replies with plain text to every request. The message
            // fetch then fails to parse as XML and the app shows the exception in an alert.
            Answer("Service unavailable");
            Assert.Contains("! Exception Error: System.Xml.XmlException", Do("back", "tap btFr3"));
            // After the alert is dismissed the list is still hidden.
            Do("answer no");
            Assert.False(Phone.Find<ListView>("MsgListView").IsVisible);
        }

        [Fact]
        public void WebPagesShowTheOfflineTextWithoutNetwork()
        {
            // Without Menu elements the default tiles apply, so tiles 5 to 8 are the web-based
            // pages.
            Start(doc => doc.Descendants("Menu").Remove());
            SignIn();
            Do("offline");
            foreach (var tile in new[] { 5, 6, 7, 8 })
            {
                Assert.Contains("NO INTERNET CONNECTION", Do("tap btFr" + tile));
                Do("back");
            }
        }

        [Fact]
        public void VotingKeepsTheScreenOnWhileShown()
        {
            Start();
            SignIn();
            Do("tap btFr6");
            // While the voting page is shown the window flags equal exactly KeepScreenOn. They
            // drop back to none once the page is left.
            Assert.Equal(Android.Views.WindowManagerFlags.KeepScreenOn, Phone.Activity.Window.Flags);
            Do("back");
            Assert.Equal(0, (int)Phone.Activity.Window.Flags);
        }

        [Fact]
        public void QuestionsOpenForTheRunningSessionTheVisitorAttends()
        {
            // RunningNow makes session 105 span the current time, so the questions URL carries
            // that session's id.
            Start(RunningNow("105"));
            SignIn();
            Do("tap btFr9");
            Assert.Equal(Root + "xQuestions/?x=DEMO&v=1001&s=105", Url("QuestionsWebView"));
        }

        [Fact]
        public void QuestionsExplainNoSessionAndNoServer()
        {
            Start();
            SignIn();
            // With no running session the tile shows the NotInSession text. Once the server is
            // disposed it shows NoServer instead.
            Assert.Contains("! Error: " + Text("NotInSession"), Do("tap btFr9"));
            Do("answer no");
            Server.Dispose();
            Assert.Contains("! Error: " + Text("NoServer"), Do("tap btFr9"));
        }
    }
}
