/*
 * Shows the stored "vCode" value as a QR code, tints three buttons with a colour saved per
 * "xCode", and sends button taps to the scan, settings and list pages. A scan result comes back
 * from EvtScanPage as a "ScanComplete" message carrying a string, which is passed to a new
 * MMDataPage.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace uCongress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetMePage : ContentPage
    {
		public MeetMePage()
        {
            InitializeComponent();

            // The key is the current "xCode" value followed by ".BtColor", so xCode "abc" reads
            // "abc.BtColor"; without that key the buttons keep their XAML colours.
            if (Application.Current.Properties.ContainsKey(Application.Current.Properties["xCode"]?.ToString() + ".BtColor"))
            {
                // The stored value must be a hex colour string that Color.FromHex accepts.
                BtSetting.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
                BtScan.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
                BtList.BackgroundColor = Color.FromHex(Application.Current.Properties[Application.Current.Properties["xCode"]?.ToString() + ".BtColor"].ToString());
            }

			// Size and margin are set before BarcodeValue, so the code is drawn 300 by 300 with a
			// 10 margin.
			QRCode.BarcodeOptions.Width = 300;
			QRCode.BarcodeOptions.Height = 300;
			QRCode.BarcodeOptions.Margin = 10;
			// The cast expects "vCode" to hold a string.
			QRCode.BarcodeValue = (string)Application.Current.Properties["vCode"];
		}

            async void cbScanClicked(Object sender, EventArgs e)
            {
                // Subscribe before pushing the scan page so the "ScanComplete" message cannot
                // arrive unheard. The handler unsubscribes itself, so each tap handles one scan; a
                // subscription left by a scan page closed without scanning is dropped first.
                MessagingCenter.Unsubscribe<EvtScanPage, string>(this, "ScanComplete");
                MessagingCenter.Subscribe<EvtScanPage, string>(this, "ScanComplete", async (msgSender, arg) =>
                {
                    // The scanned text from EvtScanPage becomes the MMDataPage argument.
                    await Navigation.PushAsync(new MMDataPage(arg)).ConfigureAwait(false);
                    MessagingCenter.Unsubscribe<EvtScanPage, string>(this, "ScanComplete");
                });

                await Navigation.PushAsync(new EvtScanPage()).ConfigureAwait(false);
            }

            async void cbSettingsClicked(Object sender, EventArgs e)
            {
                await Navigation.PushAsync(new MMSettingsPage()).ConfigureAwait(false);
            }

            /// <summary>
            /// Each tap pushes a new list page instance.
            /// </summary>
            async void cbListClicked(Object sender, EventArgs e)
            {
                await Navigation.PushAsync(new MMListPage()).ConfigureAwait(false);
            }

    }
}
