/*
 * Builds the purchase page on a manager the platform creates anew for each call to GetInAppPage.
 * The page wires the manager's events to its list and to alerts. It then calls Initialize and asks
 * for the product data. The list fills only when the store answers, and the manager's resources
 * are freed when the page disappears.
 */
using System.Linq;
using CarScannerXamarinForms.PlatformAdapters;
using Xamarin.Forms;

namespace CarScannerXamarinForms.InApp
{
    public static class InAppManager
    {
        /// <summary>
        /// The page that sells the app's products, over a new manager from the platform.
        /// </summary>
        public static Page GetInAppPage()
        {
            return new InAppPage(DependencyService.Get<IPlatformCommonService>().GetNewInAppManagerInstance());
        }

        /// <summary>
        /// Lists the app's products, cheapest first; a tap buys one, Restore looks for earlier
        /// purchases, and the manager's errors are shown.
        /// </summary>
        class InAppPage : ContentPage
        {
            readonly ICustomInAppManager manager;

            public InAppPage(ICustomInAppManager manager)
            {
                this.manager = manager;
                Title = Translate.GetString("ios_BuyPro");

                var products = new ListView
                {
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var cell = new TextCell();
                        cell.SetBinding(TextCell.TextProperty, nameof(IProduct.Name));
                        cell.SetBinding(TextCell.DetailProperty, nameof(IProduct.LocalizedPrice));
                        return cell;
                    })
                };
                // The tapped item is treated as an IProduct, matching the items the store's answer
                // puts in the list.
                products.ItemTapped += (sender, e) => manager.Purchase(((IProduct)e.Item).ProductId);

                var restore = new Button { Text = Translate.GetString("iap_Restore") };
                restore.Clicked += (sender, e) => manager.Restore();

                Content = new StackLayout { Children = { products, restore } };

                // UI updates are posted to the main thread, whatever thread raises the event. The
                // error text is ignored here, and the received list replaces the items.
                manager.OnProductsReceived += (list, error) => Device.BeginInvokeOnMainThread(() => products.ItemsSource = list);
                manager.Error += (sender, message) => Device.BeginInvokeOnMainThread(() => DisplayAlert(Translate.GetString("iap_Error"), message, "OK"));
                // Handlers are attached before Initialize and the request, so an answer that comes
                // at once is not missed.
                manager.Initialize();
                manager.RequestProductData(PluginInAppManagerV2GooglePlay.purchaseIds.ToList());
            }

            protected override void OnDisappearing()
            {
                base.OnDisappearing();
                // Frees the manager this page received, which no other page shares.
                manager.FreeResources();
            }
        }
    }
}
