using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using System.Xml.Linq;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoItemPage : ContentPage
    {
        public InfoItemPage(int itemId)
        {
            InitializeComponent();
            HtmlWebViewSource tmp = new HtmlWebViewSource();

            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".Data"))
            {
                XDocument xmlDoctmp = XDocument.Parse(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".Data"].ToString());
                if (xmlDoctmp != null)
                {
                    XElement infos = xmlDoctmp.Descendants("AppInfo").Descendants("Info").FirstOrDefault();
                    // preapre for XML info file changes
                    if (infos == null)
                    {
                        infos = xmlDoctmp.Descendants("AppInfo").FirstOrDefault();
                    }
                    // Reads the section id attribute as a number, as the list page does, so itemId
                    // 7 matches id="7" and id="07".
                    IEnumerable<XElement> listOfInfoItems = from item in xmlDoctmp.Descendants("section")
                                                            where (int?)item.Attribute("id") == itemId
                                                            select item;
                    XElement itemFound = listOfInfoItems.FirstOrDefault();

                    Title = itemFound.Element("title").Value;
                    tmp.Html = "<html><body style=\"margin:0;\">" + itemFound.Element("body").Value + "</body></html>";
                        
                }
            }
            // If the stored data key is absent, the WebView gets an empty HtmlWebViewSource and
            // the title is left unchanged.
            InfoItemWebView.Source = tmp;
            InfoItemWebView.Navigating += InfoItemWebView_Navigating;
        }

        private async void InfoItemWebView_Navigating(System.Object sender, WebNavigatingEventArgs e)
        {
            //cancel event           
            if (!e.Url.StartsWith("file://"))
            {
                // Cancelling here keeps the WebView on the section HTML for every non-file link.
                e.Cancel = true;
                //open speaker links in app, all others in the browser
                if (e.Url.StartsWith("https://www.conf.example/xEvent/vws/xAgenda/SpeakerInfo.asp?p="))
                {
                    // SpeakerPage receives the full tapped URL, including its p= query value.
                    await Navigation.PushAsync(new SpeakerPage(e.Url)).ConfigureAwait(false);
                }
                else
                {
                    await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred).ConfigureAwait(false);
                }
            }
        }
    }
}
