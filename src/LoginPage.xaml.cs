/*
 * Signs in to an event with an event code and an optional visitor code through a web service. It
 * then downloads the event's agenda XML and keeps it in Application.Current.Properties under keys
 * that start with the event code, where pages such as InfoPage read it. cbLogin runs DoLogin, and
 * on success it puts MainPage in this page's place and sends the welcome message that DoLogin
 * captured. cbScanClicked fills the event code from a scan page through MessagingCenter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Threading.Tasks;
using System.Net.Http;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Filled by DoLogin only the first time a welcome message is seen, and sent by cbLogin
        /// after navigation.
        /// </summary>
        string[] WelcomeMsg = new string[2];    // Welcome message text and date

        public LoginPage ()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);    // Hide navigation bar

            // Prefills the event code used last time, when one is stored.
            if (Application.Current.Properties.ContainsKey("LastxCode"))
                EvtCode.Text = Application.Current.Properties["LastxCode"].ToString();
        }

        /// <summary>
        /// Returns true only when there is internet access, the auth answer is accepted and the
        /// agenda answer is not "ERROR". With no network it returns false without making a request.
        /// </summary>
        async Task<bool> DoLogin(string evtCode, string visCode)
        {
            bool logged = false;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                HttpClient httpClient = new HttpClient();

                try {
                    // The spinner shows during both requests and is hidden afterwards, also after
                    // a caught exception.
                    WaitLogin.IsEnabled = true;
                    WaitLogin.IsRunning = true;
                    WaitLogin.IsVisible = true;
                    // E.g. event code "ABC" with visitor code "V1" requests the root URL plus
                    // "xAuth/?x=ABC&v=V1".
                    string sUrl = (string)Application.Current.Resources["WebServiceRootUrl"] + "xAuth/?x=" + evtCode;
                    if (visCode != null) sUrl += "&v=" + visCode;
                    // ConfigureAwait(true) resumes on the UI context, which the later spinner,
                    // alert and control updates need.
                    HttpResponseMessage response = await httpClient.GetAsync(new Uri(sUrl)).ConfigureAwait(true);
                    HttpContent htContent = response.Content;
                    string sResult = await htContent.ReadAsStringAsync().ConfigureAwait(true);

                    // Any successful answer other than "NOAUTH" counts as signed in; "OK" means no
                    // visitor code is returned, otherwise the answer is kept as the visitor code.
                    if (response.IsSuccessStatusCode && (sResult != null) && (sResult != "NOAUTH"))
                    {
                        if (sResult != "OK")
                            Application.Current.Properties["vCode"] = sResult;
                        // Set before the agenda download, because the banner URL and the ntfcnRead
                        // keys below read xCode.
                        Application.Current.Properties["xCode"] = evtCode;

                        // Retrieve Agenda and store it local
                        if (Application.Current.Properties.ContainsKey(evtCode + ".Sync"))
                            sUrl = (string)Application.Current.Resources["WebServiceRootUrl"] + "xAgenda/?x=" + evtCode + "&u=" + Application.Current.Properties[evtCode + ".Sync"]?.ToString();
                        else
                            sUrl = (string)Application.Current.Resources["WebServiceRootUrl"] + "xAgenda/?x=" + evtCode;
                        // With a stored Sync value the request adds u=, so the server can send
                        // only updates, or "SYNCED" when nothing changed.
                        response = await httpClient.GetAsync(new Uri(sUrl)).ConfigureAwait(true);
                        htContent = response.Content;
                        sResult = await htContent.ReadAsStringAsync().ConfigureAwait(true);

                        // Save Agenda data
                        if (sResult != "ERROR") {
                            // "SYNCED" keeps the cached data unparsed and still counts as a
                            // successful login.
                            if (sResult != "SYNCED") {
                                // A parse failure throws XmlException, which is caught below, so
                                // logged stays false.
                                XDocument xmlAgenda = XDocument.Parse(sResult);

                                // Save Session.Sync value for next download (only updates)
                                Application.Current.Properties[evtCode + ".Sync"] = xmlAgenda.Root.Attribute("Sync").Value;
                                // Store BackColor
                                Application.Current.Properties[evtCode + ".BtColor"] = xmlAgenda.Descendants("AppInfo").FirstOrDefault().Attribute("btnColor").Value;

                                // The whole raw XML is stored, and InfoPage parses it again.
                                Application.Current.Properties[evtCode + ".Data"] = sResult;
                                await Application.Current.SavePropertiesAsync().ConfigureAwait(true);

                                // Congress banner image source
                                sResult = (string)Application.Current.Resources["WebServiceRootUrl"] + "xAuth/xBanner.asp?l=" + Application.Current.Properties["xCode"]?.ToString();
                                var source = new UriImageSource
                                {
                                    Uri = new Uri(sResult),
                                    CachingEnabled = false
                                };

                                // Welcome message
                                if (xmlAgenda.Root.Element("Welcome") != null) {
                                    sResult = "";
                                    // ntfcnRead holds the comma-separated ids of notifications
                                    // already read, and id 1 marks the welcome message.
                                    if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"))
                                        sResult = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"].ToString();
                                    // Adding commas on both sides matches whole ids only, e.g.
                                    // "11,3" becomes ",11,3,", which does not contain ",1,".
                                    if (!(("," + sResult + ",").Contains(",1,", StringComparison.CurrentCulture))) {
                                        // If welcome message not read yet, load it to be displayed on main menu
                                        if (sResult.Length > 0) sResult += ",";
                                        // E.g. "3" becomes "3,1", and an empty value becomes "1".
                                        sResult += "1";
                                        Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"] = sResult;
                                        await Application.Current.SavePropertiesAsync().ConfigureAwait(true);
                                        WelcomeMsg[0] = xmlAgenda.Root.Element("Welcome").Value;
                                        WelcomeMsg[1] = xmlAgenda.Root.Element("Welcome").Attribute("date").Value;
                                    }
                                }
                            }

                            // Set whether or not a welcome message was found.
                            logged = true;
                        }

                        // Runs even when the agenda answer is "ERROR", so vCode and xCode are
                        // saved in that case too.
                        await Application.Current.SavePropertiesAsync().ConfigureAwait(true);

                        // Subscribe to Notifications topic of this congress
                        DependencyService.Get<IMethods>().FMCSubscribe(evtCode);
                    }
                } catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Xml.XmlException) {
                    // Only these three exception types are caught, and any other propagates to
                    // cbLogin.
                    await DisplayAlert("Exception Error", ex.ToString(), "OK").ConfigureAwait(true);
                }

                WaitLogin.IsEnabled = false;
                WaitLogin.IsRunning = false;
                WaitLogin.IsVisible = false;
                httpClient.Dispose();
            }           

            return logged;
        }

        async void cbScanClicked(object sender, EventArgs args)
        {
            // The handler unsubscribes itself, so the first scan result fills the event code only
            // once.
            MessagingCenter.Subscribe<EvtScanPage, string>(this, "ScanComplete", (msgSender, arg) => {
                EvtCode.Text = arg;
                MessagingCenter.Unsubscribe<EvtScanPage, string>(this, "ScanComplete");
            });
            await Navigation.PushAsync(new EvtScanPage()).ConfigureAwait(true);
        }

        async void cbLogin(object sender, EventArgs args)
        {
            // Both buttons stay disabled while the login runs, which blocks a second attempt, and
            // are enabled again after either outcome.
            BtLogin.IsEnabled = false;
            BtScan.IsEnabled = false;

            if (await DoLogin(EvtCode.Text, VisCode.Text).ConfigureAwait(true)) {
                // Putting MainPage below this page and then popping this page means going back
                // does not return to login.
                Navigation.InsertPageBefore(new MainPage(), this);
                await Navigation.PopAsync().ConfigureAwait(true);
                // Sent after navigation so that MainPage is in place to receive it; it is null
                // when there is no new welcome message.
                if (WelcomeMsg[0] != null)
                    MessagingCenter.Send(this, "WelcomeMsg", WelcomeMsg);
            } else
                await DisplayAlert("Error", Application.Current.Resources["NoLogin"].ToString(), "OK").ConfigureAwait(true);

            BtLogin.IsEnabled = true;
            BtScan.IsEnabled = true;
        }

        void cbLoginCancel(object sender, EventArgs args)
        {
            // Cancelling closes the process's main window.
            Process.GetCurrentProcess().CloseMainWindow();
        }
    }
}
