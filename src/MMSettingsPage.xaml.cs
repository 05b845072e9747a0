/*
 * Points the web view at the server's settings page when Connectivity reports internet at
 * construction; otherwise it shows a fixed no-connection message. The WebServiceRootUrl resource
 * must end in a slash, and xCode and vCode must already be stored in Application.Properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MMSettingsPage : ContentPage
    {
        public MMSettingsPage()
        {
            InitializeComponent();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                MMSettingsWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xMeet/?c=Settings&x=" + Application.Current.Properties["xCode"]?.ToString() + "&v=" + Application.Current.Properties["vCode"]?.ToString();
            }
            else
            {
                MMSettingsWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }
    }
}
