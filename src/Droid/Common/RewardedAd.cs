/*
 * Wraps the Google Mobile Ads rewarded-video instance for the shared Xamarin.Forms code through
 * IRewardedAd. The constructor binds the instance to MainActivity.Instance and registers this
 * object as its listener, so the SDK's callbacks arrive on the On... methods, which re-raise them
 * as .NET events. LoadAd starts an asynchronous load, and the loaded or failed callback then
 * raises PropertyChanged for IsLoaded. ShowAd plays the ad only once a load has succeeded.
 */
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.OS;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Settings;
using Java.Lang;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Droid.Common
{
    class RewardedAd : Activity, IRewardedVideoAdListener, IRewardedAd
    {
        /// <summary>
        /// Set by the constructor and set to null by Dispose, so Dispose must be the last call on
        /// this object.
        /// </summary>
        IRewardedVideoAd ad;

        public RewardedAd()
        {
            ad = MobileAds.GetRewardedVideoAdInstance(MainActivity.Instance);
            // Without this registration none of the callback methods below would be invoked.
            ad.RewardedVideoAdListener = this;
        }

        public void Dispose()
        {
            ad.RewardedVideoAdListener = null;
            ad = null;
        }

        public void LoadAd()
        {
            // Tells bindings to re-read IsLoaded as a new request begins.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoaded)));

            AdRequest request = null;
            // When personalized ads are not allowed, the AdMob adapter gets the extra npa=1, which
            // asks for non-personalized ads.
            if (SharedSettings.Current.GDPR_ShowPersonalyzed)
            {
                request = new AdRequest.Builder().Build();
            }
            else
            {
                var extras = new Bundle();
                extras.PutString("npa", "1");

                request = new AdRequest.Builder()
                    .AddNetworkExtrasBundle(Class.FromType(typeof(Google.Ads.Mediation.Admob.AdMobAdapter)), extras)
                    .Build();
            }

            string id = "ca-app-pub-0000000000000000/0000000000";

            ad.LoadAd(id, request);
        }

        public void ShowAd()
        {
            // If nothing has loaded yet, Show is skipped without any error, so callers can check
            // IsLoaded or wait for RewardedVideoAdLoaded first.
            if (ad.IsLoaded)
            {
                ad.Show();
            }
        }

        public bool IsLoaded => ad.IsLoaded;

        /// <summary>
        /// The key is the reward type and the value its amount, both taken from the SDK's reward
        /// item.
        /// </summary>
        public event EventHandler<System.Collections.Generic.KeyValuePair<string, int>> Rewarded;

        public event EventHandler RewardedVideoAdClosed;

        public event EventHandler<int> RewardedVideoAdFailedToLoad;

        public event EventHandler RewardedVideoAdLeftApplication;

        public event EventHandler RewardedVideoAdLoaded;

        public event EventHandler RewardedVideoAdOpened;

        public event EventHandler RewardedVideoStarted;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnRewarded(IRewardItem reward)
        {
            Rewarded?.Invoke(this, new System.Collections.Generic.KeyValuePair<string, int>(reward.Type, reward.Amount));
        }

        public void OnRewardedVideoAdClosed()
        {
            RewardedVideoAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            // After a failure, listeners are told to re-check IsLoaded.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoaded)));

            RewardedVideoAdFailedToLoad?.Invoke(this, errorCode);
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            RewardedVideoAdLeftApplication?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoAdLoaded()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoaded)));

            RewardedVideoAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoAdOpened()
        {
            RewardedVideoAdOpened?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoStarted()
        {
            RewardedVideoStarted?.Invoke(this, EventArgs.Empty);
        }

        public void OnRewardedVideoCompleted()
        {
        }
    }
}
