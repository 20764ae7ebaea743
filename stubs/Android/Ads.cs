// Stand-in for Google Mobile Ads (Android.Gms.Ads) and its AdMob mediation adapter. It shows no
// ads: a rewarded ad always fills, so LoadAd reports it loaded, and Show plays it through at once
// (opened, started, rewarded, completed, closed). Each load request is printed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads.Reward;
using Android.OS;

namespace Android.Gms.Ads
{
    public class AdRequest
    {
        readonly string extras;

        AdRequest(string extras) { this.extras = extras; }

        public class Builder
        {
            readonly List<string> extras = new List<string>();

            public Builder AddNetworkExtrasBundle(Java.Lang.Class adapter, Bundle bundle)
            {
                extras.Add(adapter.Name + " {" + bundle + "}");
                return this;
            }

            public AdRequest Build() => new AdRequest(string.Join(", ", extras));
        }

        public override string ToString() => extras.Length == 0 ? "no extras" : extras;
    }

    public static class MobileAds
    {
        static IRewardedVideoAd rewardedVideoAd;

        /// <summary>One rewarded video ad for the whole app.</summary>
        public static IRewardedVideoAd GetRewardedVideoAdInstance(Context context) =>
            rewardedVideoAd ?? (rewardedVideoAd = new RewardedVideoAd());

        class RewardItem : IRewardItem
        {
            /// <summary>
            /// Every reward here is of type "reward" with amount 1, whereas the real SDK gives what
            /// the ad unit is set up to grant.
            /// </summary>
            public string Type => "reward";
            public int Amount => 1;
        }

        class RewardedVideoAd : IRewardedVideoAd
        {
            public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }

            public bool IsLoaded { get; private set; }

            public void LoadAd(string adUnitId, AdRequest request)
            {
                Console.WriteLine($"[Ads] Load {adUnitId}: {request}");
                IsLoaded = true;
                // The loaded callback fires before LoadAd returns, whereas the real SDK reports a
                // load later, after fetching the ad.
                RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
            }

            public void Show()
            {
                if (!IsLoaded)
                    return;
                IsLoaded = false;
                var listener = RewardedVideoAdListener;
                listener?.OnRewardedVideoAdOpened();
                listener?.OnRewardedVideoStarted();
                listener?.OnRewarded(new RewardItem());
                listener?.OnRewardedVideoCompleted();
                listener?.OnRewardedVideoAdClosed();
            }
        }
    }

    /// <summary>
    /// Carries no error code or message, unlike the real LoadAdError.
    /// </summary>
    public class LoadAdError
    {
    }

    public abstract class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError error)
        {
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardItem
    {
        string Type { get; }
        int Amount { get; }
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoStarted();
        void OnRewardedVideoCompleted();
    }

    public interface IRewardedVideoAd
    {
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        bool IsLoaded { get; }
        void LoadAd(string adUnitId, AdRequest request);
        void Show();
    }
}

namespace Google.Ads.Mediation.Admob
{
    public class AdMobAdapter
    {
    }
}
