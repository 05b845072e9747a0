using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MsgDataPage : ContentPage
    {
        /// <summary>
        /// Shows one message: its date as text and its HTML body in the web view.
        /// </summary>
        public MsgDataPage(string body, string date)
        {
            InitializeComponent();
            MsgDate.Text = date;
            MsgWebView.Source = new HtmlWebViewSource { Html = "<html><body style=\"margin:0;\">" + body + "</body></html>" };
        }
    }
}
