/*
 * Checks the first screens after launch and the handling of push messages. A new launch shows an
 * empty login page and creates the notification channel. Once signed in, a relaunch that keeps
 * storage goes straight to the menu.
 */
using System.Collections.Generic;
using Android.App;
using Firebase.Messaging;
using Xunit;

namespace uCongress.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void StartsOnSignInWithTheChannelAndOnTheMenuOnceSignedIn()
        {
            Start();
            Assert.IsType<LoginPage>(Phone.Page);
            Assert.Contains("EvtCode: []", Phone.Screen());
            Assert.Equal("uCongress Notification", NotificationManager.Instance.Channels["UC_CHAN_ID"].Name);

            SignIn();
            Launch();
            Assert.IsType<MainPage>(Phone.Page);
        }

        [Fact]
        public void PushWithANotificationPostsItAndDataOnlyPostsNone()
        {
            Start();
            SignIn();
            Assert.Contains("notification: uCongress Notification: Hello", Do("push DEMO Hello"));
            // A data-only message posts nothing, so the count stays at the single post from the
            // first push.
            FirebaseMessaging.Deliver(new RemoteMessage(null, new Dictionary<string, string> { ["k"] = "v" }));
            Assert.Equal(1, NotificationManager.Instance.PostCount);
            Do("push DEMO Again");
            // After the second push, Posted still holds a single entry, under id 0, carrying the
            // newer text.
            var posted = Assert.Single(NotificationManager.Instance.Posted);
            Assert.Equal(0, posted.Key);
            Assert.Equal("Again", posted.Value.Text);
            Assert.Equal("UC_CHAN_ID", posted.Value.ChannelId);
        }
    }
}
