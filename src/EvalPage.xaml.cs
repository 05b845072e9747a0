/*
 * Loads the event evaluation web page in a WebView when the device has internet access, otherwise
 * shows a static no-connection message.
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
    public partial class EvalPage : ContentPage
    {
        public EvalPage()
        {
            InitializeComponent();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Builds the URL from the WebServiceRootUrl resource plus xEval/, passing xCode
                // and vCode from Application.Current.Properties as query values.
                EvalWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xEval/?x=" + Application.Current.Properties["xCode"]?.ToString() + "&v=" + Application.Current.Properties["vCode"]?.ToString();
            }
            else
            {
                EvalWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }
    }
}
