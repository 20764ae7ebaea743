using Xamarin.Forms;

namespace CarScannerXamarinForms
{
    /// <summary>
    /// A banner ad. Its Android renderer shows it; MyAdListener tells whether an ad loaded.
    /// </summary>
    public class AdMobView : View
    {
        public static readonly BindableProperty AdsLoadedProperty =
            BindableProperty.Create(nameof(AdsLoaded), typeof(bool), typeof(AdMobView), false);

        public bool AdsLoaded
        {
            get { return (bool)GetValue(AdsLoadedProperty); }
            set { SetValue(AdsLoadedProperty, value); }
        }
    }
}
