// Stand-in for ZXing.Net.Mobile.Forms (not served): its Forms views with the members the app calls.
// The camera is the device's: it hands a read code to RaiseScanResult.
using System;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }
        public bool HasTorch => false;
        public bool IsTorchOn { get; set; }

        public void AutoFocus() { }

        /// <summary>Called by the camera with a read code; results count only while analysing.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public bool ShowFlashButton { get; set; }
        public event EventHandler FlashButtonClicked;
    }

    public class ZXingBarcodeImageView : Image
    {
        public BarcodeFormat BarcodeFormat { get; set; }
        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions();
        public string BarcodeValue { get; set; }
    }
}
