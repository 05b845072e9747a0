/*
 * Each xUnit test resets the app with Start, which can take a change to apply to the agenda XML.
 * It then drives the phone with text commands through Do and checks the results. The commands used
 * here are tap, pick, type, link, back, tick and offline. The checks cover the returned screen
 * text, the Rows of that screen, the current Phone.Page, the stored Props and the notifications
 * the stub keeps in CrossLocalNotifications.
 */
using System;
using System.Linq;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Xunit;

namespace uCongress.Tests
{
    public class AgendaTests : AppTest
    {
        /// <summary>
        /// Signs in, opens btFr2, then picks an agenda style by index. The assertions below show
        /// that style 2 lists the two days, style 3 the two rooms, style 4 speakers under letter
        /// headings, and style 5 the starred sessions.
        /// </summary>
        string Agenda(int style)
        {
            SignIn();
            return Do("tap btFr2", "pick AgendaStyleView " + style);
        }

        [Fact]
        public void FullAgendaGroupsTheSessionsByDay()
        {
            Start();
            var screen = Agenda(1);
            Assert.Contains("# Monday 15 March 2027", screen);
            Assert.Contains("# Tuesday 16 March 2027", screen);
            var rows = Rows(screen);
            // Nine session rows across both days. The per-day test finds four on Tuesday, which
            // leaves five for Monday.
            Assert.Equal(9, rows.Length);
            Assert.Equal("09:00 - 10:00 Opening Keynote: Cities That Listen Main Hall", rows[0]);
        }

        [Fact]
        public void PerDayOpensTheSessionsOfOneDay()
        {
            Start();
            Assert.Equal(new[] { "Monday 15 March 2027", "Tuesday 16 March 2027" }, Rows(Agenda(2)));
            var screen = Do("pick AgendaFilterView 2");
            Assert.DoesNotContain("Monday", screen);
            Assert.Equal(4, Rows(screen).Length);
        }

        [Fact]
        public void PerRoomListsEachTrackOnceAndOpensItAcrossDays()
        {
            Start();
            Assert.Equal(new[] { "Main Hall", "Room B" }, Rows(Agenda(3)));
            var rows = Rows(Do("pick AgendaFilterView 2"));
            Assert.Equal(4, rows.Length);
            Assert.All(rows, r => Assert.EndsWith("Room B", r));
        }

        [Fact]
        public void PerSpeakerGroupsByFirstLetterAndOpensTheirSessions()
        {
            Start();
            var screen = Agenda(4);
            // Removing \r makes the multi-line expectation match whatever line endings the screen
            // uses.
            Assert.Contains("# C\n  1. Carla Mendes\n  # D\n  2. Dana Whitfield\n  3. Daniel Okafor\n  # P\n", screen.Replace("\r", ""));
            var rows = Rows(Do("pick AgendaFilterView 2"));
            // A row starts with a 14-character time range, "09:00 - 10:00 ", so Substring(14, 15)
            // takes the next 15 characters. Both "Opening Keynote" and "Closing Keynote" are
            // exactly 15 characters long.
            Assert.Equal(new[] { "Opening Keynote", "Closing Keynote" }, rows.Select(r => r.Substring(14, 15)));
        }

        [Fact]
        public void SearchFindsByTitleDescriptionAndSpeakerIgnoringCase()
        {
            Start();
            Agenda(6);
            // The upper-case term still finds the two keynotes, so matching ignores case. The next
            // two searches match a description phrase and a speaker name.
            Assert.Equal(2, Rows(Do("type SrchTerm KEYNOTE", "tap BtSearch")).Length);
            Assert.Contains("Accessible Mobile Apps", Assert.Single(Rows(Do("back", "type SrchTerm bring a PHONE", "tap BtSearch"))));
            Assert.Equal(2, Rows(Do("back", "type SrchTerm priya", "tap BtSearch")).Length);
            Do("back", "tap BtSearch");
            Assert.IsType<AgendaSrchPage>(Phone.Page);
        }

        [Fact]
        public void SessionDetailShowsTheSessionAndItsEvaluation()
        {
            Start();
            Agenda(1);
            var screen = Do("pick AgendaView 1");
            Assert.Contains("sTitle: Opening Keynote: Cities That Listen\nsDate: Monday 15 March 2027\nsTime: 09:00 - 10:00\nsTrack: Main Hall\nweb sDescription: By Dana Whitfield", screen.Replace("\r", ""));
            Do("tap BtEvaluate");
            // The evaluation page gets the event code, visitor and session as the x, v and s query
            // parameters.
            Assert.Equal(Root + "xEval/?x=DEMO&v=1001&s=101", Url("SesEvalWebView"));
            // A link that stays inside the evaluation keeps SessionEvalPage. Only the Thanks.asp
            // link returns to the session.
            Do("link SesEvalWebView " + Root + "xEval/?x=DEMO&v=1001&s=101&page=2");
            Assert.IsType<SessionEvalPage>(Phone.Page);
            Do("link SesEvalWebView " + Root + "xEval/Thanks.asp");
            Assert.IsType<SessionPage>(Phone.Page);
            Do("back", "pick AgendaView 5");
            Assert.False(Phone.Find<Button>("BtEvaluate").IsEnabled);
        }

        [Fact]
        public void StarMakesAFavouriteWithAReminderAndAgainRemovesIt()
        {
            // Moving the first session's start into 2020 puts it in the past, so starring it must
            // schedule no reminder.
            Start(doc => doc.Descendants("xSes").First().SetAttributeValue("sh", "2020-01-01T09:00:00"));
            Agenda(1);
            Do("pick AgendaView 1", "tap BtFavorite");
            Assert.Empty(CrossLocalNotifications.Current.Scheduled);
            Do("back", "pick AgendaView 2", "tap BtFavorite");
            Assert.Equal(Color.Yellow, Phone.Find<Button>("BtFavorite").TextColor);
            Assert.Equal("101,102", Props["DEMO.Favorites"]);
            // The notification id is the session id, and its time is 10:25, which the title places
            // five minutes before the session.
            var reminder = CrossLocalNotifications.Current.Scheduled[102];
            Assert.Equal(("Session Starting in 5 min", "Open Data in Public Transport", new DateTime(2027, 3, 15, 10, 25, 0)), (reminder.Title, reminder.Body, reminder.NotifyTime));
            // A starred session's row ends with the [f005] marker.
            Assert.EndsWith("Main Hall [f005]", Rows(Do("back"))[1]);

            var favourites = Rows(Do("back", "pick AgendaStyleView 5"));
            Assert.Equal(2, favourites.Length);
            // Unstarring 102 from the favourites list removes it from the stored ids and cancels
            // its reminder.
            Do("pick AgendaView 2", "tap BtFavorite");
            Assert.Equal("101", Props["DEMO.Favorites"]);
            Assert.Empty(CrossLocalNotifications.Current.Scheduled);
            Assert.DoesNotContain("[f005]", Rows(Do("back"))[1]);
        }

        [Fact]
        public void SpeakerLinksShowTheBioAndOtherLinksTheirAddress()
        {
            Start();
            Agenda(1);
            // A SpeakerInfo.asp link opens SpeakerPage with the bio. Any other link opens
            // SpkWebView at that address.
            var screen = Do("pick AgendaView 1", "link sDescription https://www.conf.example/xEvent/vws/xAgenda/SpeakerInfo.asp?p=2");
            Assert.IsType<SpeakerPage>(Phone.Page);
            Assert.Contains("Dana Whitfield writes about public services and design.", screen);
            Do("back", "back", "pick AgendaView 4", "link sDescription https://www.example.org/slides");
            Assert.Equal("https://www.example.org/slides", Url("SpkWebView"));
        }

        [Fact]
        public void TickMarksTheRunningSessionsFromTheServerOnlineAndTheClockOffline()
        {
            Start(RunningNow("104"));
            Agenda(1);
            // The first tick runs on the detail page. After going back, LIVE on the fourth row has
            // to appear on the list's own tick.
            Do("pick AgendaView 1", "tick", "back");
            Assert.EndsWith("Room B LIVE", Rows(Do("tick"))[3]);
            // Once the server is running, the tick's answer clears LIVE. Going offline marks 104
            // again from the clock.
            StartServer();
            Assert.DoesNotContain("LIVE", Do("tick"));
            Assert.EndsWith("Room B LIVE", Rows(Do("offline", "tick"))[3]);
        }
    }
}
