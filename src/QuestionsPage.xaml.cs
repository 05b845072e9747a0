/*
 * Points the web view at the server's xQuestions page for one session, with the stored xCode and
 * vCode as x and v and the session number as s. This happens when Connectivity reports internet at
 * construction; otherwise a fixed no-connection message shows.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsPage : ContentPage
    {
        public QuestionsPage(int session)
        {
            InitializeComponent();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                QuestionsWebView.Source = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xQuestions/?x=" + Application.Current.Properties["xCode"]?.ToString() +
                    "&v=" + Application.Current.Properties["vCode"]?.ToString() + "&s=" + session.ToString();
            }
            else
            {
                QuestionsWebView.Source = new HtmlWebViewSource { Html = "<html><body><p style=\"text-align:center;margin-top:50px;\">NO INTERNET CONNECTION</p></body></html>" };
            }
        }
    }
}
