/*
 * Shows one session's details and lets the user mark it as a favourite or open its evaluation. The
 * details come from event data cached as XML in the application properties, under the current
 * xCode plus ".Data". Favourite changes are not stored here; they are broadcast through
 * MessagingCenter as AddFav or DelFav with the session id as text, for whatever subscribes. Links
 * in the description open SpeakerPage instead of navigating the embedded web view.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionPage : ContentPage
    {
        private readonly int SessionId;
        /// <summary>
        /// Starts from the caller's value and flips on each favourite tap; the button's look always
        /// follows it.
        /// </summary>
        bool isFavorite;
        
        public SessionPage(int sId, bool isFav)
        {
            InitializeComponent();
            isFavorite = isFav;
            SessionId = sId;

            XDocument xdoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"].ToString() + ".Data"].ToString());
            // Sessions are matched by comparing their Id attribute, as text, with the id formatted
            // as a string.
            var query = from ses in xdoc.Descendants("xSes")
                        where (string)ses.Attribute("Id") == SessionId.ToString(CultureInfo.CurrentCulture)
                        select ses;
            var sesItem = query.FirstOrDefault();

            sTitle.Text = sesItem.Element("sTl").Value;
            // The date comes from the session's grandparent element and the track title from its
            // parent, so each xSes must sit two levels below the element that carries dt.
            sDate.Text = sesItem.Parent.Parent.Attribute("dt").Value;
            // Start and end attributes are parsed in the current culture and shown as 24-hour
            // times, so a start of 9:05 and an end of 14:30 display as 09:05 - 14:30.
            sTime.Text = Convert.ToDateTime(sesItem.Attribute("sh").Value, CultureInfo.CurrentCulture).ToString("HH:mm", CultureInfo.CurrentCulture) +
                " - " + Convert.ToDateTime(sesItem.Attribute("eh").Value, CultureInfo.CurrentCulture).ToString("HH:mm", CultureInfo.CurrentCulture);
            sTrack.Text = sesItem.Parent.Attribute("tl").Value;
            // An ev value of "0" disables evaluation for this session; any other value leaves the
            // button enabled.
            if (sesItem.Attribute("ev").Value == "0")
            {
                BtEvaluate.IsEnabled = false;
            }

            sDescription.Source = new HtmlWebViewSource { Html = "<html><body style=\"color:#606060;margin:5px;\">" + 
                    sesItem.Element("sDt").Value + "</body></html>" };                
            sDescription.Navigating += SDescription_Navigating;

            // The solid glyph style marks a favourite and the regular style a non-favourite. iOS
            // refers to the font by its family name, Android by its font file.
            if (isFav)
            {
                BtFavorite.TextColor = Color.Yellow;
                BtFavorite.FontFamily = Device.RuntimePlatform == "iOS"
                    ? "FontAwesome5Free-Solid"
                    : "solid.otf#Regular";
            }
            else
            {
                BtFavorite.TextColor = Color.White;
                BtFavorite.FontFamily = Device.RuntimePlatform == "iOS"
                    ? "FontAwesome5Free-Regular"
                    : "regular.otf#Regular";
            }
            // If an event-specific colour is stored under xCode plus ".BtColor", it replaces the
            // background of both buttons.
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
            {
                BtFavorite.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
                BtEvaluate.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
            }           
        }

        private async void SDescription_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith("file://", StringComparison.CurrentCulture))
            {
                e.Cancel = true;
                await Navigation.PushAsync(new SpeakerPage(e.Url)).ConfigureAwait(false);
            }
        }
        private void cbFavClicked(object sender, EventArgs e)
        {
            isFavorite = !isFavorite;
            if (isFavorite)
            {
                BtFavorite.TextColor = Color.Yellow;
                BtFavorite.FontFamily = Device.RuntimePlatform == "iOS"
                    ? "FontAwesome5Free-Solid"
                    : "solid.otf#Regular";
                MessagingCenter.Send(this, "AddFav", SessionId.ToString(CultureInfo.CurrentCulture));
            }
            else
            {
                BtFavorite.TextColor = Color.White;
                BtFavorite.FontFamily = Device.RuntimePlatform == "iOS"
                    ? "FontAwesome5Free-Regular"
                    : "regular.otf#Regular";
                MessagingCenter.Send(this, "DelFav", SessionId.ToString(CultureInfo.CurrentCulture));
            }
        }

        private async void cbEvalClicked(object sender, EventArgs e)
        {
            // Evaluation needs a vCode in the properties, because SessionEvalPage puts it in its
            // URL. Without it, the user sees the MustLoginMsg resource text.
            if (Application.Current.Properties.ContainsKey("vCode"))
            {
                await Navigation.PushAsync(new SessionEvalPage(SessionId)).ConfigureAwait(false);
            }
            else
            {
                await DisplayAlert("Not Available", Application.Current.Resources["MustLoginMsg"].ToString(), "OK").ConfigureAwait(false);
            }
        }
    }
}
