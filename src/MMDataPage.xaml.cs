/*
 * Shows data fetched from a web service for one partner code and lets the user post notes about
 * that partner. The constructor keeps the code and may recolor the save button. OnAppearing loads
 * the data into TxData once per page instance, and the save handler posts TxNotes and leaves the
 * page on success. Both requests build their URL from the WebServiceRootUrl resource plus the
 * xCode and vCode app properties, with the partner code as the p parameter.
 */
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MMDataPage : ContentPage
    {
        /// <summary>
        /// Partner code passed to the constructor and sent as p in both requests.
        /// </summary>
        String PartnerQR;
        /// <summary>
        /// Set after the first load attempt, so later OnAppearing calls (for example when returning
        /// from a pushed page) do not reload and overwrite TxData.
        /// </summary>
        bool ListLoaded = false;

        public MMDataPage(String vCode)
        {
            InitializeComponent();
            // The color key is the xCode value plus ".BtColor", so xCode "abc" looks up
            // "abc.BtColor". The xCode property itself must exist, because it is read through the
            // indexer.
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
                BtSave.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
            PartnerQR = vCode;
        }

        async void cbSaveClicked(object sender, EventArgs e)
        {
            // The notes are posted before the confirmation; the page pops only when saving
            // succeeded, so after a failure the notes stay in the editor.
            if (await StoreContactData().ConfigureAwait(true))
            {
                await DisplayAlert("Info", "Saved", "OK").ConfigureAwait(true);
                await Navigation.PopAsync().ConfigureAwait(true);
            }
        }

        async Task<Boolean> GetContactData(String vCode)
        {
            using var hC = new HttpClient();
            {
                try
                {
                    HttpResponseMessage response = await hC.GetAsync(new Uri(Application.Current.Resources["WebServiceRootUrl"].ToString() + "xMeet/?c=GetContactData&x=" + Application.Current.Properties["xCode"] + "&v=" + Application.Current.Properties["vCode"] + "&p=" + vCode)).ConfigureAwait(true);
                    HttpContent content = response.Content;
                    String Parms = await content.ReadAsStringAsync().ConfigureAwait(true);
                    // A reply of exactly "NODATA" leaves TxData unchanged.
                    if (Parms != null && Parms != "NODATA")
                    {
                        TxData.Text = Parms;
                    }
                }

                catch (HttpRequestException)
                {
                    await DisplayAlert("Error", Application.Current.Resources["ContactGError"].ToString(), "OK").ConfigureAwait(true);
                }
            }

            return false;
        }

        async Task<Boolean> StoreContactData()
        {
            using var hC = new HttpClient();
            {
                try
                {
                    String url = Application.Current.Resources["WebServiceRootUrl"].ToString() + "xMeet/?c=StoreContact&x=" + Application.Current.Properties["xCode"] + "&v=" + Application.Current.Properties["vCode"] + "&p=" + PartnerQR;
                    // The notes go in the POST body as a single form field named notes, not in the
                    // query string.
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("notes", TxNotes.Text)
                    });
                    var response = await hC.PostAsync(new Uri(url), formContent).ConfigureAwait(true);
                    var content = response.Content;
                    String Parms = await content.ReadAsStringAsync().ConfigureAwait(true);
                    // Any reply other than exactly "OK" is shown as a save error, and the caller
                    // stays on the page.
                    if (Parms != "OK")
                    {
                        await DisplayAlert("Error", Application.Current.Resources["ContactSError"].ToString(), "OK").ConfigureAwait(true);
                    }
                    // Both are disposed before returning; the HttpClient is disposed by its using
                    // declaration when the method exits.
                    content.Dispose();
                    formContent.Dispose();
                    return Parms == "OK";
                }

                catch (HttpRequestException)
                {
                    await DisplayAlert("Error", Application.Current.Resources["ContactSError"].ToString(), "OK").ConfigureAwait(true);
                }
            }

            return false;
        }

        protected async override void OnAppearing()
        {
            if (!ListLoaded)
            {
                await GetContactData(PartnerQR).ConfigureAwait(true);
                // Set even when the fetch failed, so a failed load is not retried when the page
                // reappears.
                ListLoaded = true;
            }
        }
    }
}
