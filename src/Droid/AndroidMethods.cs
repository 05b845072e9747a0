/*
 * Android side of the shared IMethods service, registered with the Xamarin.Forms dependency
 * service. Topic subscribe and unsubscribe calls reach Firebase messaging only when MainActivity
 * found Google Play services, and the keep-screen-on switch edits the running MainActivity's
 * window flags.
 */
using Android.App;
using Android.Views;

using Firebase.Messaging;

[assembly: Xamarin.Forms.Dependency(typeof(uCongress.Droid.AndroidMethods))]

namespace uCongress.Droid
{
    public class AndroidMethods : Activity, IMethods
    {
        public void FMCSubscribe(string topic)
        {
            if (MainActivity.PlaySrv)
            {
                FirebaseMessaging.Instance.SubscribeToTopic(topic);
            }
        }
        
        public void FMCUnSubscribe(string topic)
        {
            if (MainActivity.PlaySrv)
            {
                FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
            }
        }

        public void KeepScreenOn(bool fl)
        {
            if (fl)
            {
                MainActivity.Instance.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                // A flag value of 0 with KeepScreenOn as the mask clears only that flag and leaves
                // the window's other flags unchanged.
                MainActivity.Instance.Window.SetFlags(0, WindowManagerFlags.KeepScreenOn);
            }
        }
    }
}
