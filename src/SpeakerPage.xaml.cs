/*
 * Shows a speaker page. Links that match the known speaker-info address are answered from the
 * cached event XML with that speaker's bio, and any other URL is loaded unchanged in the web view.
 */
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeakerPage : ContentPage
    {
        public SpeakerPage(string spkUrl)
        {
            InitializeComponent();

            if (spkUrl != null && spkUrl.StartsWith("https://www.conf.example/xEvent/vws/xAgenda/SpeakerInfo.asp?p=", System.StringComparison.CurrentCulture))
            {
                XDocument xdoc = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"].ToString() + ".Data"].ToString());
                if (xdoc != null)
                {
                    var query = from x in xdoc.Descendants("Speakers").Descendants("spk")
                                where (string)x.Attribute("id") == spkUrl.Substring(62)
                                select x;
                    var spk = query.FirstOrDefault();
                    // If no speaker matches, the web view is left without a source.
                    if (spk != null)
                    {
                        SpkWebView.Source = new HtmlWebViewSource
                        {
                            Html = "<html><body style=\"margin:0;\">" + spk.Element("bio").Value + "</body></html>"
                        };
                    }
                }
            }
            else
            {
                SpkWebView.Source = new UrlWebViewSource { Url = spkUrl };
            }
        }
    }
}
