/*
 * Loads the voting web page for the current xCode and vCode, or an offline notice when there is no
 * internet. The device screen stays awake while the page is visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VotePage : ContentPage
    {
        public VotePage()
        {
            InitializeComponent();

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                VoteWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xVote/?x=" + Application.Current.Properties["xCode"]?.ToString() +
                    "&v=" + Application.Current.Properties["vCode"]?.ToString();
            }
            else
            {
                VoteWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }

        protected override void OnAppearing()
        {
            // Goes through IMethods, which on Android is AndroidMethods setting the window's
            // keep-screen-on flag. OnDisappearing clears the flag again, so it does not outlast
            // the page.
            DependencyService.Get<IMethods>().KeepScreenOn(true);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            DependencyService.Get<IMethods>().KeepScreenOn(false);
            base.OnDisappearing();
        }
    }
}
