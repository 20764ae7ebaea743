using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CarScannerXamarinForms.Common
{
    /// <summary>
    /// The rewarded video ad that extends the trial. IsLoaded changes are announced through
    /// PropertyChanged.
    /// </summary>
    public interface IRewardedAd : INotifyPropertyChanged, IDisposable
    {
        bool IsLoaded { get; }

        void LoadAd();
        void ShowAd();

        event EventHandler<KeyValuePair<string, int>> Rewarded;
        event EventHandler RewardedVideoAdClosed;
        event EventHandler<int> RewardedVideoAdFailedToLoad;
        event EventHandler RewardedVideoAdLeftApplication;
        event EventHandler RewardedVideoAdLoaded;
        event EventHandler RewardedVideoAdOpened;
    }
}
