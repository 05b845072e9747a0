/*
 * Chooses the startup page. If the persisted application properties contain an "xCode" key, the
 * app opens MainPage; otherwise it opens LoginPage. Either page is wrapped in a NavigationPage so
 * later pages can be pushed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    public partial class App : Application
    {
        
        public App()
        {
            InitializeComponent();

            if (Application.Current.Properties.ContainsKey("xCode"))
            {
                MainPage = new NavigationPage(new MainPage());
            } else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        /// <summary>
        /// The start, sleep and resume overrides are empty and add no behaviour.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }



    }
}
