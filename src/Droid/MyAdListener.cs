/*
 * Passes Google Mobile Ads load results to an AdMobView by setting its AdsLoaded flag: true when
 * an ad loads, false when loading fails. The base handlers still run after the flag is set.
 */
using Android.Content;
using Android.Gms.Ads;
using CarScannerXamarinForms;
using CarScannerXamarinForms.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace CarScannerXamarinForms.Droid
{
    internal class MyAdListener : AdListener
    {
        /// <summary>
        /// Set only by the constructor; both callbacks write to this view.
        /// </summary>
        private AdMobView adViewRef;
        public MyAdListener(AdMobView refToView) { adViewRef = refToView; }

        public override void OnAdLoaded()
        {
            adViewRef.AdsLoaded = true;
            base.OnAdLoaded();
        }

        public override void OnAdFailedToLoad(LoadAdError p0)
        {
            adViewRef.AdsLoaded = false;
            base.OnAdFailedToLoad(p0);
        }
    }
}
