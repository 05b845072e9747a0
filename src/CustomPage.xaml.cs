using Plugin.LocalNotifications;
using System;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPage : ContentPage
    {
        public CustomPage(string section)
        {
            InitializeComponent();

            HtmlWebViewSource tmp = new HtmlWebViewSource();
            //load custom contents section
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
            {
                // The stored value is XML text, parsed again on each page load and on each in-page
                // link.
                XDocument xmlDoctmp = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
                if (xmlDoctmp != null)
                {
                    XElement contents = xmlDoctmp.Descendants("AppInfo").Descendants("Content").Descendants("section").Where(x => (string)x.Attribute("lUrl") == section).FirstOrDefault();
                    Title = contents.Element("title").Value;
                    tmp.Html = "<html><body style=\"margin:0;\">" + contents.Element("body").Value + "</body></html>";
                    CustomPageWebView.Source = tmp;
                }
            }
            CustomPageWebView.Navigating += CustomPage_Navigating;
        }

        private async void CustomPage_Navigating(System.Object sender, WebNavigatingEventArgs e)
        {
            //cancel event           
            e.Cancel = true;
            if (e.Url.StartsWith("file://"))
            {
                XDocument xmlDoctmp = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
                if (xmlDoctmp != null)
                {
                    string xtraPage = e.Url.Substring(7, e.Url.Length - 8);

                    HtmlWebViewSource tmp = new HtmlWebViewSource();
                    XElement contents = xmlDoctmp.Descendants("AppInfo").Descendants("Content").Descendants("section").Where(x => (string)x.Attribute("lUrl") == xtraPage).FirstOrDefault();
                    // A link to a section that is not in the data leaves the page as it is.
                    if (contents != null)
                    {
                        Title = contents.Element("title").Value;
                        tmp.Html = "<html><body style=\"margin:0;\">" + contents.Element("body").Value + "</body></html>";
                        CustomPageWebView.Source = tmp;                   
                    }
                }
            }
            else
            {
                // Any other scheme, such as http or https, goes to the system browser while the
                // WebView stays on its current content.
                await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred).ConfigureAwait(false);
            }
        }
    }
}
