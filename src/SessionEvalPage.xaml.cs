/*
 * Shows the evaluation web form for one session, or a notice when there is no internet. The form's
 * address is built from the web service root and the stored xCode and vCode properties. The page
 * closes itself once the form leaves the evaluation address.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionEvalPage : ContentPage
    {
        public SessionEvalPage(int sessionId)
        {
            InitializeComponent();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                // For example, session 12 gives a URL ending in xEval/?x=<xCode>&v=<vCode>&s=12.
                // The handler is attached only in this branch, so the offline notice never pops
                // the page.
                SesEvalWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xEval/?x=" + Application.Current.Properties["xCode"]?.ToString() +
                    "&v=" + Application.Current.Properties["vCode"]?.ToString() + "&s=" + sessionId.ToString();
                SesEvalWebView.Navigated += SesEvalWebView_Navigated;                
            }
            else
            {
                SesEvalWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }

        private async void SesEvalWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any loaded URL without ?x= counts as having left the evaluation form, so the page is
            // popped.
            if (!e.Url.ToString(CultureInfo.CurrentCulture).Contains("?x=", StringComparison.CurrentCulture))
            {
                await Navigation.PopAsync().ConfigureAwait(false);
            }
        }

    }
}
