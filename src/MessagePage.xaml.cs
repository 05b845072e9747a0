/*
 * Fetches notifications as XML from the web service once, lists them with a read or unread icon,
 * and keeps read ids in app properties. The read ids are a comma-separated string under the
 * current xCode plus ".ntfcnRead", and both the loader and the tap handler read it. A tap marks
 * the item read, saves the properties and opens MsgDataPage with the body and formatted date.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    public partial class MessagePage : ContentPage
    {
        /// <summary>
        /// Bound to the list at construction, so items added by GetMsgList show without rebinding.
        /// </summary>
        private ObservableCollection<aMessage> AllMsgs;

        public MessagePage()
        {
            InitializeComponent();

			// Clearing the selection stops a tapped row from staying highlighted.
			MsgListView.ItemSelected += (sender, e) =>
			{
				((ListView)sender).SelectedItem = null;
			};

			MsgListView.ItemTapped += async (sender, e) =>
			{

			string s = "";
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead")) { s = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"].ToString(); }

				// Wrapping both sides in commas gives whole-id matching: for s "3,12", id 1
				// searches ",1," in ",3,12," and does not match inside 12.
				if (!("," + s + ",").Contains("," + ((aMessage)e.Item).id.ToString() + ","))
				{
					// A comma goes only between entries, so the first id is stored without one.
					if (s.Length > 0) { s += ","; }
					s += ((aMessage)e.Item).id.ToString();
					Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"] = s;
					// Properties are saved before the icon switches to the read glyph.
					await Application.Current.SavePropertiesAsync().ConfigureAwait(true);
					((aMessage)e.Item).iIcon = "\uf2b6";
				}

                // The date uses day and month without leading zeros and a 24-hour time.
                await Navigation.PushAsync(new MsgDataPage(((aMessage)e.Item).xBody, ((aMessage)e.Item).xDate.ToString("d/M/yyyy HH:mm"))).ConfigureAwait(false);
			};
			// Default separator colour, used when no ".BtColor" is stored for this xCode.
			string sColor = "#007c84";
			if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor")) { sColor = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString(); }
			MsgListView.SeparatorColor = Color.FromHex(sColor);
			AllMsgs = new ObservableCollection<aMessage>();
            MsgListView.ItemsSource = AllMsgs;
        }

        /// <summary>
        /// Returns true only when a response body was parsed as XML; "ERROR", "NODATA" or an
        /// exception give false, which makes OnAppearing hide the list.
        /// </summary>
        private async Task<Boolean> GetMsgList()
        {
            Boolean ReturnValue = false;

            using (var client = new HttpClient())
            {
                try
                {
                    // The status code is not checked; whatever body returns is read.
                    HttpResponseMessage response = await client.GetAsync(new Uri((string)Application.Current.Resources["WebServiceRootUrl"] + "xNotifications/?x=" + Application.Current.Properties["xCode"]?.ToString())).ConfigureAwait(true);
                    HttpContent content = response.Content;
                    string xMSGs = await content.ReadAsStringAsync().ConfigureAwait(true);

                    if (xMSGs != null)
                    {
                        if (xMSGs != "ERROR" && xMSGs != "NODATA")
                        {
                            XDocument doc = XDocument.Parse(xMSGs);
                            if (doc != null)
                            {
								string sIconKey = "";
                                string s = "";
								if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead")) { 
									s = Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".ntfcnRead"].ToString();
								}
                                // Each msg element needs "id" and "dt" attributes and a "body"
                                // child; a missing one throws into the catch below, leaving items
                                // added so far in the list.
                                foreach (XElement msg in doc.Descendants("msg"))
                                {
                                    int iID = Convert.ToInt32(msg.Attribute("id").Value);
									// Ids found in the read list get one glyph, others an unread
									// glyph.
									if (("," + s + ",").IndexOf("," + iID.ToString() + ",") != -1) { sIconKey = "\uf2b6"; } else { sIconKey = "\uf0e0"; }
									AllMsgs.Add(new aMessage() { id = iID, xDate = Convert.ToDateTime(msg.Attribute("dt").Value), xBody = msg.Element("body").Value, iIcon = sIconKey });
                                }

                                ReturnValue = true;
                            }

                        }

                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Exception Error", ex.ToString(), "OK").ConfigureAwait(false);
                }
                client.Dispose();
            }

            return ReturnValue;
        }

		/// <summary>
		/// Lets the list load only on the first appearance, so returning from MsgDataPage does not
		/// add items again.
		/// </summary>
		private bool ListLoaded;
		protected override async void OnAppearing()
		{
			if (!ListLoaded)
			{
				if (!await GetMsgList().ConfigureAwait(true))
				{
                    MsgListView.IsVisible = false;
				}
				// Set even after a failed load, so later appearances do not retry.
				ListLoaded = true;
			}
            base.OnAppearing();
		}
    }
}
