/*
 * Points the web view at the server's xMyTime page, with the stored xCode and vCode as x and v,
 * when Connectivity reports internet at construction; otherwise it shows a fixed no-connection
 * message. The root resource must end in a slash.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTimePage : ContentPage
    {
        public MyTimePage()
        {
            InitializeComponent();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                MyTimeWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xMyTime/?x=" + Application.Current.Properties["xCode"]?.ToString() + "&v=" + Application.Current.Properties["vCode"]?.ToString();
            }
            else
            {
                MyTimeWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }
    }
}
