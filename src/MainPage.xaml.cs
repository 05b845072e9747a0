/*
 * Builds the home menu of nine buttons from per-event settings held in
 * Application.Current.Properties, keyed by the stored "xCode" value plus the suffixes ".BtColor"
 * and ".Data". The constructor styles each button from the XML in ".Data", falling back to
 * built-in icons and titles. OnAppearing shows an advertisement popup once. The tap handler reads
 * the same XML again to choose a page and to decide whether the "vCode" login is needed. Logout
 * clears the codes and replaces this page with LoginPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;

namespace uCongress
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Static, so it is shared by every MainPage instance: after the first OnAppearing check
		/// the ad is not offered again until logout sets this back to false.
		/// </summary>
		private static bool AdvSeen;

		public MainPage()
		{
			InitializeComponent();
			if (Application.Current.Properties.ContainsKey("xCode"))
			{
				string BtColor = "#007c84";
				// These three arrays run in parallel by button position 0..8; each hex string here
				// is parsed into a single character of the icon font, and btSR picks that font
				// ("R" regular, "S" solid).
				string[] btIco = new string[9] { "f129", "f073", "f0e0", "f2c2", "f017", "f772", "f080", "f0a3", "f075" };
				string[] btSR = new string[9] { "S", "R", "R", "R", "R", "S", "R", "R", "S" };
				string[] btName = new string[9] { "Info", "Agenda", "Messages", "Meet Me", "My Time", "Voting", "Evaluation", "Certificate", "Questions" };
				// The colour key joins the event code and a suffix, e.g. xCode "abc" gives
				// "abc.BtColor"; without it the default teal is kept.
				if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
				{
					BtColor = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString();
				}
				// The banner URL is built from the WebServiceRootUrl resource plus the event code,
				// and the image is cached for ten days.
				imgBanner.Source = new UriImageSource
				{
					Uri = new Uri(((string)Application.Current.Resources["WebServiceRootUrl"]) + "xAuth/xBanner.asp?l=" + Application.Current.Properties["xCode"]?.ToString()),
					CachingEnabled = true,
					CacheValidity = new TimeSpan(10, 0, 0, 0)
				};
				if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
				{
					// The ".Data" property holds XML text; XDocument.Parse throws on malformed
					// text, which would abort the constructor.
					XDocument xdoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());

					if (xdoc != null)
					{
						for (int button = 0; button < btName.Length; button++)
						{
							// The XAML must define labels btIco1..btIco9 and btTxt1..btTxt9 and
							// frames btFr1..btFr9; a missing name returns null here.
							Label btIcon = this.FindByName<Label>("btIco" + (button + 1).ToString(CultureInfo.CurrentCulture));
							Label btText = this.FindByName<Label>("btTxt" + (button + 1).ToString(CultureInfo.CurrentCulture));
							// Matches the Button element whose Id equals the 1-based position,
							// e.g. loop index 0 looks for Id "1".
							XElement xitem = xdoc.Descendants("AppInfo").Descendants("Menu").Descendants("Button").Where(x => (string)x.Attribute("Id") == (button + 1).ToString(CultureInfo.CurrentCulture)).FirstOrDefault();
							if (xitem != null)
							{
								// The Icon attribute has the form "prefix:hex", e.g. "S:f129"; if
								// it does not split into exactly two parts the icon keeps its XAML
								// text and font.
								var iconSR = xitem.Attribute("Icon").Value.Split(':');
								if (iconSR.Length == 2)
								{
									btIcon.Text = ((char)short.Parse(iconSR[1], NumberStyles.HexNumber, CultureInfo.CurrentCulture)).ToString();
									// A prefix other than "R" or "S" yields an empty font family.
									btIcon.FontFamily = iconSR[0] == "R" ? (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeRegular"] : iconSR[0] == "S" ? (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"] : string.Empty;
								}
								// A matched Button element must carry a Title attribute, since
								// .Value is read directly.
								btText.Text = xitem.Attribute("Title").Value;
							}
							else
							{
								btIcon.Text = ((char)short.Parse(btIco[button], NumberStyles.HexNumber, CultureInfo.CurrentCulture)).ToString();
								btIcon.FontFamily = btSR[button] == "R" ? (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeRegular"] : btSR[button] == "S" ? (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"] : string.Empty;
								btText.Text = btName[button];
							}
							btIcon.TextColor = Color.FromHex(BtColor);
							btText.TextColor = Color.FromHex(BtColor);
							Frame btFrame = this.FindByName<Frame>("btFr" + (button + 1).ToString(CultureInfo.CurrentCulture));
							btFrame.BorderColor = Color.FromHex(BtColor);
						}
					}
					if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
					{
						BtColor = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString();
					}
				}
				// The two hamburger buttons take the colour even when there is no ".Data" entry.
				btHamIco1.TextColor = Color.FromHex(BtColor);
				btHamTxt1.TextColor = Color.FromHex(BtColor);
				btHamIco2.TextColor = Color.FromHex(BtColor);
				btHamTxt2.TextColor = Color.FromHex(BtColor);
				btHamFr1.BorderColor = Color.FromHex(BtColor);
				btHamFr2.BorderColor = Color.FromHex(BtColor);
			}
			NavigationPage.SetHasNavigationBar(this, false);
			// LoginPage sends a two-string array whose items become the MsgDataPage arguments;
			// unsubscribing first means only the first message is handled.
			MessagingCenter.Subscribe<LoginPage, string[]>(this, "WelcomeMsg", async (msgSender, arg) =>
			{
				MessagingCenter.Unsubscribe<LoginPage, string[]>(this, "WelcomeMsg");
				await Navigation.PushAsync(new MsgDataPage(arg[0], arg[1])).ConfigureAwait(false);
			});
		}

		protected override void OnAppearing()
		{
			if (Application.Current.Properties.ContainsKey("xCode"))
			{
				// The cast assumes the application's root page is a NavigationPage.
				if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
				{
					((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
				}
				if (!AdvSeen)
				{
					if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
					{
						XDocument xdoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
						if (xdoc != null)
						{
							// Only the first adv element is used; Value is its concatenated text,
							// so the HTML has to be stored as text for its tags to reach the
							// WebView.
							XElement xitem = xdoc.Descendants("AppInfo").Descendants("adv").FirstOrDefault();
							if (xitem != null)
							{
								AdvPopup.IsVisible = true;
								AdvWebView.Source = new HtmlWebViewSource
								{
									Html = "<html><body style=\"margin:0;\">" + xitem.Value + "</body></html>"
								};
								// Link taps in the ad are routed to AdvWebView_Navigating, which
								// opens them outside the app.
								AdvWebView.Navigating += AdvWebView_Navigating;
								// Returning false makes the timer fire only once, hiding the popup
								// ten seconds later on the main thread.
								Device.StartTimer(new TimeSpan(0, 0, 10), () =>
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										AdvPopup.IsVisible = false;
									});
									return false;
								});

							}
						}
					}
					// Set even when there is no data or no adv element, so the lookup is not
					// repeated on later appearances.
					AdvSeen = true;
				}

			}
			base.OnAppearing();
		}

		

		/// <summary>
		/// The tap parameter is the button's 1-based index as a string ("1".."9"); the frame
		/// shrinks to 0.8 and back before navigating.
		/// </summary>
		private async void btClicked(object sender, EventArgs args)
		{
			await ((Frame)sender).ScaleTo(0.8, 100, Easing.CubicIn).ConfigureAwait(true);
			await ((Frame)sender).ScaleTo(1, 100, Easing.CubicOut).ConfigureAwait(true);
			if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
			{
				XDocument xdoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
				if (xdoc != null)
				{
					string[] btPage = new string[]{ "info", "agenda", "messages", "meetme", "mytime", "voting", "evaluation", "certificate", "questions" };

					string xBtIdx = (string)((TappedEventArgs)args).Parameter;
					int BtIdx = int.Parse(xBtIdx, CultureInfo.CurrentCulture);
					string BtPage = string.Empty;
					bool btVisible = true;
					bool btLogin = true;
					XElement xitem = xdoc.Descendants("AppInfo").Descendants("Menu").Descendants("Button").Where(x => (string)x.Attribute("Id") == xBtIdx).FirstOrDefault();
					if (xitem != null)
					{
						btVisible = xitem.Attribute("Active").Value == "true";
						// Content "default" maps to the built-in page for that index, e.g. Id "3"
						// gives "messages"; any other value is used as the page name.
						BtPage = xitem.Attribute("Content").Value == "default" ? btPage[BtIdx - 1] : xitem.Attribute("Content").Value;
						btLogin = xitem.Attribute("NeedLogin").Value == "true";
					}
					else
					{
						BtPage = btPage[BtIdx - 1];
						// Without an XML entry, buttons 1 to 3 open without login and buttons 4 to
						// 9 need it; the button stays active.
						btLogin = BtIdx > 3;
					}
					if (btVisible)
					{
						// Being logged in means a "vCode" property exists.
						if (!btLogin || Application.Current.Properties.ContainsKey("vCode"))
						{
							switch (BtPage)
							{
								case "info":
									await Navigation.PushAsync(new InfoPage()).ConfigureAwait(true);
									break;
								case "agenda":
									await Navigation.PushAsync(new AgendaStylePage()).ConfigureAwait(true);
									break;
								case "messages":
									await Navigation.PushAsync(new MessagePage()).ConfigureAwait(true);
									break;
								case "meetme":
									await Navigation.PushAsync(new MeetMePage()).ConfigureAwait(true);
									break;
								case "mytime":
									await Navigation.PushAsync(new MyTimePage()).ConfigureAwait(true);
									break;
								case "voting":
									await Navigation.PushAsync(new VotePage()).ConfigureAwait(true);
									break;
								case "evaluation":
									await Navigation.PushAsync(new EvalPage()).ConfigureAwait(true);
									break;
								case "certificate":
									await Navigation.PushAsync(new CertPage()).ConfigureAwait(true);
									break;
								case "questions":
									// Questions first asks the server for the user's current
									// session instead of pushing a page directly.
									await AskQuestions().ConfigureAwait(true);
									break;
								default:
									// Any Content value that is not a built-in name opens a
									// CustomPage with that name.
									await Navigation.PushAsync(new CustomPage(BtPage)).ConfigureAwait(true);
									break;
							}
						}
						else await DisplayAlert("Not Available", (string)Application.Current.Resources["MustLoginMsg"], "OK").ConfigureAwait(true);
					}
				}
			}
		}
		/// <summary>
		/// Sends the event and login codes to the questions service, which returns a session code
		/// as plain text. "ERROR" shows nothing, a positive integer opens QuestionsPage, zero or
		/// less reports not in a session, and any other text reports an invalid session.
		/// </summary>
		private async Task AskQuestions()
		{
			HttpClient httpClient = new HttpClient();
			try
			{
				string url = (string)Application.Current.Resources["WebServiceRootUrl"] +
						"xQuestions/?c=GetmySession" +
						"&x=" + Application.Current.Properties["xCode"]?.ToString() +
						"&v=" + Application.Current.Properties["vCode"]?.ToString();
				HttpResponseMessage response = await httpClient.GetAsync(new Uri(url)).ConfigureAwait(true);
				HttpContent content = response.Content;
				string SessionCode = await content.ReadAsStringAsync().ConfigureAwait(true);
				if (SessionCode != "ERROR")
				{
					if (int.TryParse(SessionCode, out int sc))
					{
						if (sc > 0)
						{
							await Navigation.PushAsync(new QuestionsPage(sc)).ConfigureAwait(true);
						}
						else
						{
							await DisplayAlert("Error", (string)Application.Current.Resources["NotInSession"], "OK").ConfigureAwait(true);
						}
					}
					else
					{
						await DisplayAlert("Error", (string)Application.Current.Resources["InvalidSession"], "OK").ConfigureAwait(true);
					}
				}
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
			{
				await DisplayAlert("Error", (string)Application.Current.Resources["NoServer"], "OK").ConfigureAwait(true);
			}
			httpClient.Dispose();
		}

		private async void btHam1Clicked(object sender, EventArgs args)
		{
			var answer = await DisplayAlert("Alert!", (string)Application.Current.Resources["ConfirmLogout"], "Yes", "No").ConfigureAwait(true);
			if (answer)
			{
				// Removes the device's push subscription for the event through the platform's
				// IMethods service before the code is cleared.
				DependencyService.Get<IMethods>().FMCUnSubscribe(Application.Current.Properties["xCode"].ToString());

				Application.Current.Properties.Remove("vCode");
				// The event code is kept as LastxCode before xCode is removed.
				Application.Current.Properties["LastxCode"] = Application.Current.Properties["xCode"].ToString();
				Application.Current.Properties.Remove("xCode");
				// Saves the removals so the logout survives an app restart.
				await Application.Current.SavePropertiesAsync().ConfigureAwait(true);

				imgBanner.Source = "LoggedOffBanner.jpg";
				// Lets the ad be offered again after the next login.
				AdvSeen = false;
				// Inserting LoginPage beneath this page and popping leaves LoginPage as the
				// visible page in place of the menu.
				Navigation.InsertPageBefore(new LoginPage(), this);
				await Navigation.PopAsync().ConfigureAwait(true);
			}
		}

		private void BtAdvClose(object sender, EventArgs args)
		{
			AdvPopup.IsVisible = false;
		}

		private async void AdvWebView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// Every navigation inside the ad WebView is cancelled, and its URL opens in the system
			// browser.
			e.Cancel = true;
			await Browser.OpenAsync(new Uri(e.Url), BrowserLaunchMode.SystemPreferred).ConfigureAwait(false);
		}
	}
}
