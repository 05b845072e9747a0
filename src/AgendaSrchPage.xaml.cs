/*
 * Search page: the button handler opens an AgendaPage with the value 6 and the entered text. Each
 * time the page appears, the entry is cleared and focused.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendaSrchPage : ContentPage
    {
        public AgendaSrchPage()
        {
            InitializeComponent();

            
        }

        async void cbSrchClicked(Object sender, EventArgs args)
        {
            // Null or empty text pushes nothing, so tapping with a blank entry does nothing.
            if (!String.IsNullOrEmpty(SrchTerm.Text))
            {
                await Navigation.PushAsync(new AgendaPage(6, SrchTerm.Text)).ConfigureAwait(false);

            }
        }

        protected override void OnAppearing()
        {
            // Clearing here means coming back from the results page shows a blank entry rather
            // than the previous term.
            SrchTerm.Text = "";
            SrchTerm.Focus();
            base.OnAppearing();
        }
    }
}
