/*
 * Exercises the rewarded-video page through the AppHost harness and checks settings, navigation
 * and the text captured in AppHost.Output. Most tests open the page through OpenPage, then drive
 * its buttons, its switch or the ad SDK's listener. Ad loads and alerts are counted by matching
 * that captured output, so tests compare a count read before acting with the count afterwards. The
 * last two tests check LiveDataPIDModel hiding and MyAdListener's banner flag without opening the
 * page.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Gms.Ads;
using CarScannerXamarinForms.Droid;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Pages;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace CarScannerXamarinForms.Tests
{
    public class RewardedVideoTests
    {
        /// <summary>
        /// Counts the "[Ads] Load" entries in the captured output; callers read it before acting
        /// and then wait for it to grow by one.
        /// </summary>
        static int Loads => Regex.Matches(AppHost.Output, @"\[Ads\] Load").Count;

        /// <summary>
        /// Counts the translated text for the key, escaped so any punctuation in the translation is
        /// matched literally.
        /// </summary>
        static int Alerts(string key) => Regex.Matches(AppHost.Output, Regex.Escape(Translate.GetString(key))).Count;

        /// <summary>
        /// Opens the page as its callers do, after playing any ad an earlier test left loaded, so
        /// that the page loads its own.
        /// </summary>
        static RewardedVideoPage OpenPage(bool personalised = false)
        {
            var sdkAd = MobileAds.GetRewardedVideoAdInstance(null);
            if (sdkAd.IsLoaded)
                sdkAd.Show();
            AppHost.Start();
            // Settings are written after Start but before the page is built, so the page's first
            // load request sees the personalisation flag; the reward test expects the 20
            // connections to become 10.
            SharedSettings.Current.GDPR_ShowPersonalyzed = personalised;
            SharedSettings.Current.AdsProductPurchased = false;
            SharedSettings.Current.FreePeriodGoodConnections = 20;
            var page = new RewardedVideoPage();
            AppHost.Navigation.PushAsync(page);
            return page;
        }

        [Fact]
        public void OpeningThePageLoadsAnAdNonPersonalisedUnlessAllowed()
        {
            var page = OpenPage();
            var show = AppHost.Find<Button>(page, "btnShowAd");
            // The default, non-personalised request carries the AdMob adapter extra npa=1, while
            // the personalised request below is expected to carry no extras.
            Assert.Contains("[Ads] Load ca-app-pub-0000000000000000/0000000000: Google.Ads.Mediation.Admob.AdMobAdapter {npa=1}", AppHost.Output);
            Assert.True(show.IsEnabled);
            Assert.Equal(Translate.GetString("ios_ShowAdVideo"), show.Text);

            OpenPage(personalised: true);
            Assert.Contains("[Ads] Load ca-app-pub-0000000000000000/0000000000: no extras", AppHost.Output);
        }

        [Fact]
        public void TheRewardExtendsTheTrialAndLeavesThePage()
        {
            var page = OpenPage();
            int extensions = SharedSettings.Current.TrialExtentions;
            // A model with a non-empty PID selected must be hidden while the trial is over, and
            // the reward must unhide it; SetShouldHideForSelectedPids refreshes ShouldHide from
            // the current settings.
            var model = new LiveDataPIDModel { SelectedPID = LiveDataPIDModel._PIDCollection.First(x => x != PID.Empty) };
            LiveDataPIDModel.SetShouldHideForSelectedPids();
            Assert.True(model.ShouldHide);

            AppHost.Find<Button>(page, "btnShowAd").SendClicked();

            // The reward is handled asynchronously, so the test waits for the page to be popped
            // before reading settings.
            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
            Assert.Equal(10, SharedSettings.Current.FreePeriodGoodConnections);
            Assert.Equal(extensions + 1, SharedSettings.Current.TrialExtentions);
            Assert.False(model.ShouldHide);
            Assert.Equal(1, Alerts("ios_TrialExtendedTitle"));
        }

        [Fact]
        public void AFailedLoadIsTriedAgainAfterASecond()
        {
            OpenPage();
            int loads = Loads;
            var watch = Stopwatch.StartNew();

            // Simulates an SDK load failure, with error code 3, directly on the listener the page
            // registered.
            MobileAds.GetRewardedVideoAdInstance(null).RewardedVideoAdListener.OnRewardedVideoAdFailedToLoad(3);

            AppHost.WaitUntil(() => Loads == loads + 1);
            // The retry must not come before one second has passed; the ten-second bound allows
            // for scheduling delay.
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 10000);
        }

        [Fact]
        public void BuyOpensTheInAppPage()
        {
            var page = OpenPage();
            AppHost.Find<Button>(page, "btnBuy").SendClicked();
            Assert.Equal(Translate.GetString("ios_BuyPro"), App.GetCurrentPage().Title);
        }

        [Fact]
        public void TheSwitchEditsShowWhenTrialExpires()
        {
            var page = OpenPage();
            SharedSettings.Current.ShowWhenTrialExpires = true;
            AppHost.Find<Xamarin.Forms.Switch>(page, "swShowWhenTrialExpires").IsToggled = false;
            Assert.False(SharedSettings.Current.ShowWhenTrialExpires);
        }

        [Fact]
        public void APageBuiltTwiceHandlesOneRewardOnce()
        {
            OpenPage();
            int extensions = SharedSettings.Current.TrialExtentions;
            // Two page instances exist at once, yet one reward must extend the trial only once and
            // raise a single alert.
            var again = new RewardedVideoPage();
            AppHost.Navigation.PushAsync(again);

            AppHost.Find<Button>(again, "btnShowAd").SendClicked();

            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(again));
            Assert.Equal(extensions + 1, SharedSettings.Current.TrialExtentions);
            Assert.Equal(1, Alerts("ios_TrialExtendedTitle"));
        }

        [Fact]
        public void SelectedPIDsHideOnlyWhileTheTrialIsOver()
        {
            var model = new LiveDataPIDModel { SelectedPID = LiveDataPIDModel._PIDCollection.Last() };
            var none = new LiveDataPIDModel();
            (bool purchased, int connections, bool hidden)[] cases = { (false, 16, true), (false, 15, false), (true, 16, false) };
            // Not purchased with 16 good connections hides, 15 does not, and purchased never
            // hides; a model with no selected PID never hides.
            foreach (var (purchased, connections, hidden) in cases)
            {
                SharedSettings.Current.AdsProductPurchased = purchased;
                SharedSettings.Current.FreePeriodGoodConnections = connections;
                LiveDataPIDModel.SetShouldHideForSelectedPids();
                Assert.Equal(hidden, model.ShouldHide);
                Assert.False(none.ShouldHide);
            }
            // Resets the purchase flag set by the last case, since SharedSettings.Current is
            // shared with the other tests.
            SharedSettings.Current.AdsProductPurchased = false;
        }

        [Fact]
        public void MyAdListenerTellsTheBannerWhetherAnAdLoaded()
        {
            var banner = new AdMobView();
            var listener = new MyAdListener(banner);
            // A loaded ad sets the banner's flag and a failed load clears it again.
            listener.OnAdLoaded();
            Assert.True(banner.AdsLoaded);
            listener.OnAdFailedToLoad(new LoadAdError());
            Assert.False(banner.AdsLoaded);
        }
    }
}
