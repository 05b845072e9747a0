/*
 * Checks the meet-me feature: showing the visitor's own code, scanning another visitor, and the
 * contact list with its notes. Tests drive the app with device commands. They then confirm the
 * effect on the server through Contacts, which asks the xMeet service for every contact of visitor
 * 1001 over a new HTTP client. The helper on the next line edits the sample event before the
 * server starts, so visitor 1001 already has 1003 as a contact and the list shows two entries.
 */
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace uCongress.Tests
{
    public class MeetMeTests : AppTest
    {
        static void SofiaSaved(XDocument doc) => doc.Root.Element("Server").Add(new XElement("contact", new XAttribute("v", "1001"), new XAttribute("p", "1003"), "Pilot"));
        /// <summary>
        /// This blocks on Result, so the call returns only after the server has answered.
        /// </summary>
        string Contacts() => new HttpClient().GetStringAsync(Root + "xMeet/?c=GetAllContacts&x=DEMO&v=1001").Result;

        [Fact]
        public void MeetMeShowsMyCodeAndOpensMySettings()
        {
            Start();
            SignIn();
            // The QR line encodes the visitor code 1001 at 300 by 300 with a margin of 10.
            Assert.Contains("qr QRCode: 1001 (300x300, margin 10)", Do("tap btFr4"));
            // The scan button takes the event colour that sign-in stores as DEMO.BtColor.
            Assert.Equal(Color.FromHex("#7a1f5c"), Phone.Find<Button>("BtScan").BackgroundColor);
            Do("tap BtSetting");
            Assert.Equal(Root + "xMeet/?c=Settings&x=DEMO&v=1001", Url("MMSettingsWebView"));
        }

        [Fact]
        public void ScanningAVisitorShowsTheirDataAndSavesThemAsContact()
        {
            Start();
            SignIn();
            // Scanning 1003 opens the data page for that visitor.
            var screen = Do("tap btFr4", "tap BtScan", "scan 1003");
            Assert.IsType<MMDataPage>(Phone.Page);
            Assert.Contains("TxData: Sofia Lindqvist\nCity of Eastham", screen.Replace("\r", ""));
            Assert.Contains("! Info: Saved [OK]", Do("type TxNotes Call about the pilot", "tap BtSave"));
            Do("answer no");
            Assert.IsType<MeetMePage>(Phone.Page);
            // Reading the server's contact list directly shows that the typed note was saved.
            Assert.Contains("<xNotes>Call about the pilot</xNotes>", Contacts());
            // Saving after scanning the unknown code 9999 fails with ContactSError. The app stays
            // on the data page and no alert is left queued.
            Assert.Contains("! Error: " + Text("ContactSError"), Do("tap BtScan", "scan 9999", "type TxNotes Unknown", "tap BtSave"));
            Do("answer no");
            Assert.IsType<MMDataPage>(Phone.Page);
            Assert.Empty(Xamarin.Forms.Forms.Alerts);
        }

        [Fact]
        public void ContactListUpdatesAndDeletesContactsOnTheServer()
        {
            Start(SofiaSaved);
            SignIn();
            // With the added contact the list holds two names, in the order shown.
            Assert.Equal(new[] { "Marco Rossi", "Sofia Lindqvist" }, Rows(Do("tap btFr4", "tap BtList")));
            Assert.Contains("TxNotes: [Met at the opening keynote; send the slides.]", Do("pick MMListView 1"));
            Assert.Contains("! Info: " + Text("CnUpdOk"), Do("type TxNotes Slides sent", "tap BtSave"));
            Do("answer no");
            Assert.Contains("<xNotes>Slides sent</xNotes>", Contacts());
            // Switching to row 2 and back reloads row 1, which now shows the saved note.
            Assert.Contains("TxNotes: [Slides sent]", Do("pick MMListView 2", "pick MMListView 1"));
            // Delete asks for confirmation and then reports the removal. Dismissing the result
            // returns to a list holding only the remaining contact.
            Assert.Contains("! Alert!: " + Text("CnDelConfirm") + " [Yes/No]", Do("tap BtDelete"));
            Assert.Contains("! Result: " + Text("CnRemoved"), Do("answer yes"));
            Assert.Equal(new[] { "Sofia Lindqvist" }, Rows(Do("answer no")));
            // Only contact 1003 remains on the server, so the deletion reached the server as well.
            Assert.Equal(new[] { "1003" }, XElement.Parse(Contacts()).Elements("xContact").Select(c => (string)c.Attribute("Id")));
        }

        [Fact]
        public void UnsavedNotesAskBeforeSwitchingOrClosing()
        {
            Start(SofiaSaved);
            SignIn();
            Do("tap btFr4", "tap BtList", "pick MMListView 1", "type TxNotes changed");
            // With unsaved notes, picking another row asks first. Answering no keeps the first row
            // selected and the typed text in place.
            Assert.Contains("! Alert!: " + Text("CnDiscardConfirm"), Do("pick MMListView 2"));
            Do("answer no");
            Assert.Equal("Marco Rossi", ((aContact)Phone.Find<ListView>("MMListView").SelectedItem).xName);
            Assert.Equal("changed", Phone.Find<Editor>("TxNotes").Text);
            // Close and the back button each ask too. The back prompt is matched as literal text
            // rather than through a resource.
            Assert.Contains("! Alert!: " + Text("CnNtDiscardConfirm"), Do("tap BtClose"));
            Do("answer no");
            Assert.Contains("! Alert!: Discard updated Notes?", Do("back"));
            Do("answer yes");
            Assert.IsType<MeetMePage>(Phone.Page);
        }

        [Fact]
        public void ContactListStaysEmptyWhenTheServerAnswersError()
        {
            Start();
            SignIn();
            // Setting vCode to 9999 on the activity thread sends the contact request for an
            // unknown visitor. The list stays empty and no alert is raised.
            Android.App.ActivityThread.Run(() => Props["vCode"] = "9999");
            Assert.Empty(Rows(Do("tap btFr4", "tap BtList")));
            Assert.Empty(Xamarin.Forms.Forms.Alerts);
        }
    }
}
