/*
 * Starts the Android app and serves the platform for two things, the storage permission and the
 * rewarded ad. OnCreate publishes the activity as Instance, initialises Xamarin.Forms, registers
 * the Android services and then loads App. The permission state is a static flag.
 * CheckStoragePermision updates it, and so does the system's reply to RequestStoragePermission.
 * Every IRewardedAd member passes its call or subscription on to one static ad object, so
 * InitRewardedAds must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android;
using Android.Content.PM;
using Android.OS;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Droid.PlatformAdapters;
using CarScannerXamarinForms.PlatformAdapters;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Droid
{
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IRewardedAd
    {
        /// <summary>
        /// OnRequestPermissionsResult uses it to pick out the reply to this request.
        /// </summary>
        const int StoragePermissionRequestCode = 1;

        public static MainActivity Instance { get; private set; }

        public static bool HasStoragePermission { get; private set; }

        /// <summary>
        /// This flag belongs to each activity instance, so a new activity treats the permission as
        /// not yet asked.
        /// </summary>
        bool storagePermissionRequested;

        /// <summary>
        /// The app's one rewarded ad, shared by every activity and page.
        /// </summary>
        static Common.RewardedAd rewardedAd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Instance is set first so that code run during startup can already reach this
            // activity.
            Instance = this;
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            // Registration comes before LoadApplication because App's pages may ask
            // DependencyService for these services while they are being built.
            DependencyService.Register<IPlatformCommonService, PlatformCommonServiceImplementationDroid>();
            DependencyService.Register<IStatusBar, StatusBarImplementation>();
            LoadApplication(new App());
        }

        public void CheckStoragePermision()
        {
            HasStoragePermission = CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted;
        }

        /// <summary>
        /// False once the system no longer shows the prompt: it was asked and refused for good.
        /// </summary>
        public bool CanRequestStoragePermission()
        {
            string permission = Manifest.Permission.WriteExternalStorage;
            // Before the first request this is always true. After a request it is true when the
            // permission is granted or when the system would still show a rationale.
            return !storagePermissionRequested || CheckSelfPermission(permission) == Permission.Granted || ShouldShowRequestPermissionRationale(permission);
        }

        public void RequestStoragePermission()
        {
            storagePermissionRequested = true;
            // The answer arrives later through OnRequestPermissionsResult, so HasStoragePermission
            // does not change here.
            RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage }, StoragePermissionRequestCode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == StoragePermissionRequestCode)
                HasStoragePermission = grantResults.All(x => x == Permission.Granted);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Creates the rewarded ad on the first call; later calls keep it.
        /// </summary>
        public void InitRewardedAds()
        {
            if (rewardedAd == null)
                rewardedAd = new Common.RewardedAd();
        }

        /// <summary>
        /// Each forwarding member reads the static rewardedAd directly, so each one needs
        /// InitRewardedAds first and fails after Dispose.
        /// </summary>
        public bool IsLoaded => rewardedAd.IsLoaded;

        public void LoadAd() => rewardedAd.LoadAd();

        public void ShowAd() => rewardedAd.ShowAd();

        public void Dispose()
        {
            rewardedAd?.Dispose();
            // Clearing the field lets a later InitRewardedAds create a new ad.
            rewardedAd = null;
        }

        /// <summary>
        /// A handler subscribed through the activity is attached to the shared ad object itself,
        /// not to the activity.
        /// </summary>
        public event EventHandler<KeyValuePair<string, int>> Rewarded { add => rewardedAd.Rewarded += value; remove => rewardedAd.Rewarded -= value; }
        public event EventHandler RewardedVideoAdClosed { add => rewardedAd.RewardedVideoAdClosed += value; remove => rewardedAd.RewardedVideoAdClosed -= value; }
        public event EventHandler<int> RewardedVideoAdFailedToLoad { add => rewardedAd.RewardedVideoAdFailedToLoad += value; remove => rewardedAd.RewardedVideoAdFailedToLoad -= value; }
        public event EventHandler RewardedVideoAdLeftApplication { add => rewardedAd.RewardedVideoAdLeftApplication += value; remove => rewardedAd.RewardedVideoAdLeftApplication -= value; }
        public event EventHandler RewardedVideoAdLoaded { add => rewardedAd.RewardedVideoAdLoaded += value; remove => rewardedAd.RewardedVideoAdLoaded -= value; }
        public event EventHandler RewardedVideoAdOpened { add => rewardedAd.RewardedVideoAdOpened += value; remove => rewardedAd.RewardedVideoAdOpened -= value; }
        public event PropertyChangedEventHandler PropertyChanged { add => rewardedAd.PropertyChanged += value; remove => rewardedAd.PropertyChanged -= value; }
    }
}
