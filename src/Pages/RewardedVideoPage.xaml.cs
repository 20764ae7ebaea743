/*
 * Runs the page where the user watches a rewarded video ad to extend the trial, driven by one ad
 * object shared by every instance of the page. The constructor initializes ads, binds the page to
 * that object, moves the event handlers over to the newest page and starts a load if no ad is
 * ready. Load-state changes update the show button's text, and a failed load is retried after a
 * delay. A reward resets the good-connection counter to 10, counts one more extension, shows an
 * alert and closes the page.
 */
namespace CarScannerXamarinForms.Pages
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class RewardedVideoPage : global::Xamarin.Forms.ContentPage
    {
        
        /// <summary>
        /// Static, so every page instance uses the same object from the activity. Its events
        /// therefore keep the handlers of whichever page was last subscribed.
        /// </summary>
        public static CarScannerXamarinForms.Common.IRewardedAd RewardedAd = CarScannerXamarinForms.Droid.MainActivity.Instance;

        /// <summary>
        /// The page whose handlers are attached to the shared instance.
        /// </summary>
        static RewardedVideoPage subscribedPage;
    
        public RewardedVideoPage()
        {
            this.InitializeComponent();

            CarScannerXamarinForms.Droid.MainActivity.Instance.InitRewardedAds();
            this.BindingContext = RewardedAd;
            // Detaching the handlers of the page built before this one, then attaching this page's,
            // keeps one set subscribed on the shared instance, however often the page is
            // constructed. Without it, a single reward would run the trial-extension handler once
            // per page built.
            var previous = subscribedPage ?? this;
            subscribedPage = this;
            RewardedAd.Rewarded -= previous.RewardedAd_Rewarded;
            RewardedAd.RewardedVideoAdClosed -= previous.RewardedAd_RewardedVideoAdClosed;
            RewardedAd.RewardedVideoAdFailedToLoad -= previous.RewardedAd_RewardedVideoAdFailedToLoad;
            RewardedAd.RewardedVideoAdLeftApplication -= previous.RewardedAd_RewardedVideoAdLeftApplication;
            RewardedAd.RewardedVideoAdLoaded -= previous.RewardedAd_RewardedVideoAdLoaded;
            RewardedAd.RewardedVideoAdOpened -= previous.RewardedAd_RewardedVideoAdOpened;
            RewardedAd.PropertyChanged -= previous.RewardedAd_PropertyChanged;
            RewardedAd.Rewarded += RewardedAd_Rewarded;
            RewardedAd.RewardedVideoAdClosed += RewardedAd_RewardedVideoAdClosed;
            RewardedAd.RewardedVideoAdFailedToLoad += RewardedAd_RewardedVideoAdFailedToLoad;
            RewardedAd.RewardedVideoAdLeftApplication += RewardedAd_RewardedVideoAdLeftApplication;
            RewardedAd.RewardedVideoAdLoaded += RewardedAd_RewardedVideoAdLoaded;
            RewardedAd.RewardedVideoAdOpened += RewardedAd_RewardedVideoAdOpened;
            RewardedAd.PropertyChanged += RewardedAd_PropertyChanged;
            // Only this switch is bound to the shared settings; the rest of the page stays bound
            // to the ad.
            swShowWhenTrialExpires.BindingContext = CarScannerXamarinForms.Settings.SharedSettings.Current;
            // A page opened again after an ad has loaded reuses that ad instead of requesting a
            // new one.
            if (!RewardedAd.IsLoaded)
                RewardedAd.LoadAd();
        }

        void RewardedAd_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The text comes from the ad's current IsLoaded value, not from the event arguments.
            // That lets the appearing handler call this with made-up arguments just to refresh the
            // button.
            if (e.PropertyName == "IsLoaded")
            {
                if (RewardedAd.IsLoaded)
                    this.btnShowAd.Text = Translate.GetString("ios_ShowAdVideo");
                else
                    this.btnShowAd.Text = Translate.GetString("ios_RewardVideoLoading");
            }
        }

        void Handle_SizeChanged(object sender, System.EventArgs e)
        {
        }
        async void Handle_Appearing(object sender, System.EventArgs e)
        {
            // Sets the button text from the current load state each time the page appears, not
            // only when the state changes later.
            RewardedAd_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsLoaded"));
        }

        void btnBack_Clicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        void RewardedAd_RewardedVideoAdOpened(object sender, System.EventArgs e)
        {
        }

        void RewardedAd_RewardedVideoAdLoaded(object sender, System.EventArgs e)
        {
            labelError.IsVisible = false;
        }

        void RewardedAd_RewardedVideoAdLeftApplication(object sender, System.EventArgs e)
        {
        }

        async void RewardedAd_RewardedVideoAdFailedToLoad(object sender, int e)
        {
            // Each failure schedules another load one second later. A failure that keeps happening
            // therefore keeps retrying about once a second for as long as this handler is
            // subscribed.
            await System.Threading.Tasks.Task.Delay(1000);
            RewardedAd.LoadAd();
        }

        void RewardedAd_RewardedVideoAdClosed(object sender, System.EventArgs e)
        {
            // A new ad is loaded only when the counter is above 15. At 10, the value a reward
            // leaves, nothing is loaded; at 16 a load starts.
            if (CarScannerXamarinForms.Settings.SharedSettings.Current.FreePeriodGoodConnections > 15)
                RewardedAd.LoadAd();
        }

        private async void RewardedAd_Rewarded(object sender, System.Collections.Generic.KeyValuePair<string, int> e)
        {
            try
            {
                // The counter is assigned rather than increased, so every reward leaves it at 10
                // whatever its earlier value.
                Settings.SharedSettings.Current.FreePeriodGoodConnections = 10;
                Settings.SharedSettings.Current.TrialExtentions++;
                ViewModels.LiveDataPIDModel.SetShouldHideForSelectedPids();
                await DisplayAlert(Translate.GetString("ios_TrialExtendedTitle"), Translate.GetString("ios_TrialExtendedText"), "OK");
                // Closes the page without animation, and only after the user dismisses the alert.
                await Navigation.PopAsync(false);
            }
            catch (Exception ex)
            {
            }
        }

        void BtnShowAd_Clicked(object sender, System.EventArgs e)
        {
            RewardedAd.ShowAd();
        }

        void BtnBuy_Clicked(object sender, System.EventArgs e)
        {
            this.Navigation.PushAsync(CarScannerXamarinForms.InApp.InAppManager.GetInAppPage());
        }

        void BtnLoadAd_Clicked(object sender, System.EventArgs e)
        {
            // Starts a load on request, whatever the current load state.
            RewardedAd.LoadAd();
        }
    }
}
