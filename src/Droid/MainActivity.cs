/*
 * Starts the single portrait Android activity. It initialises Xamarin.Forms, the ZXing scanner and
 * Xamarin.Essentials, loads the shared App, then records whether Google Play services are present
 * and registers the notification channel. AndroidMethods reads the static Instance and PlaySrv set
 * here, so both hold real values only after OnCreate has run.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace uCongress.Droid
{
    [Activity(Label = "uCongress", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        internal static MainActivity Instance { get; private set; }
        public static bool PlaySrv;

        protected override void OnCreate(Bundle bundle)
        {
            // Set first so that AndroidMethods can reach this activity's window.
            Instance = this;

            // Set before base.OnCreate, which uses these layouts to build the tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();

            Xamarin.Essentials.Platform.Init(this, bundle);
            LoadApplication(new App());

            // Stays false on devices without Play services, which turns the topic subscription
            // calls into no-ops.
            PlaySrv = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) == Android.Gms.Common.ConnectionResult.Success;
            CreateNotificationChannel();
        }        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Passes the result to each library that may have asked for a permission, so that
            // library's pending request can finish.
            global::ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        void CreateNotificationChannel()
        {
            // Notification channels exist from Android 8.0 (API 26). The id must match the one
            // MyFirebaseMessagingService posts to.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel("UC_CHAN_ID", "uCongress Notification", NotificationImportance.Default)
                {
                    Description = "uCongress App Notification Channel"
                };

                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
