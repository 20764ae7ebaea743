/*
 * Runs the app's main page: each time it appears it rechecks the Buy button, and a click on Buy
 * pushes the in-app purchase page.
 */
using System;
using CarScannerXamarinForms.InApp;
using CarScannerXamarinForms.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CarScannerXamarinForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleMainPage : ContentPage
    {
        public static SimpleMainPage Instance { get; private set; }

        public SimpleMainPage()
        {
            InitializeComponent();
            // The static Instance holds the last page built, so code outside the page can reach it
            // and refresh its buttons.
            Instance = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateMainButtons();
        }

        /// <summary>
        /// The Buy button shows only while the ads product is not purchased.
        /// </summary>
        public void UpdateMainButtons()
        {
            btnBuy.IsVisible = !SharedSettings.Current.AdsProductPurchased;
        }

        void btnBuy_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(InAppManager.GetInAppPage());
        }
    }
}
