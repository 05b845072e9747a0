using System;
using System.Security.Cryptography;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace uCongress
{
    public class EvtScanPage : ContentPage
    {
        ZXingScannerView zxing;
        ZXingDefaultOverlay overlay;
        public EvtScanPage()
        {
            //combo to handle QR scanning
            Title = "Scan: Event QR";
            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Scan results arrive off the UI thread, so analysis stop, messaging and navigation
            // are marshalled to the main thread.
            zxing.OnScanResult += (result) =>
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Stop analysis until we navigate away so we don't keep reading barcodes
                    this.zxing.IsAnalyzing = false;

                    //pop scanning page
                    await Navigation.PopAsync().ConfigureAwait(true);
                    // Pass the scanned text on
                    MessagingCenter.Send<EvtScanPage, string>(this, "ScanComplete", result.Text);
                });

            // The 3-second autofocus timer runs while the page is in the navigation stack and
            // stops once the page is popped.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (zxing.IsScanning)
                    zxing.AutoFocus();
                return Parent != null;
            });
            // Create an overlay
            overlay = new ZXingDefaultOverlay
            {
                ShowFlashButton = zxing.HasTorch,
            };
            overlay.FlashButtonClicked += (sender, e) =>
            {
                zxing.IsTorchOn = !zxing.IsTorchOn;
            };       

            // Create a grid to hold the scanner and the overlay.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Add both to the grid.
            grid.Children.Add(this.zxing);
            grid.Children.Add(this.overlay);
            // Finally, set the page's content to be the grid.
            Content = grid;
        }
        /// <summary>
        /// Scanning and analysis are re-enabled on every appearance, since a result turns analysis
        /// off.
        /// </summary>
        protected override void OnAppearing()
        {            
            zxing.IsScanning = true;
            zxing.IsAnalyzing = true;
            base.OnAppearing();
        }
    }
}
