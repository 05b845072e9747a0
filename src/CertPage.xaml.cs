/*
 * Shows a certificate web page for the current event in a WebView when the device has internet
 * access, otherwise a static no-connection message.
 */
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using System.Net;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CertPage : ContentPage
    {
        public CertPage()
        {
            InitializeComponent();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The URL is the WebServiceRootUrl resource plus xCert/, with xCode and vCode from
                // Application.Current.Properties as query values.
                CertWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xCert/?x=" + Application.Current.Properties["xCode"]?.ToString() + "&v=" + Application.Current.Properties["vCode"]?.ToString();
            }
            else
            {
                CertWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }
    }
}
