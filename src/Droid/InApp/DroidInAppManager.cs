using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace CarScannerXamarinForms.Droid.InApp
{
    class DroidInAppManager
    {
        /// <summary>
        /// Asks the store again, on a connection of its own, for the one-time purchases and the
        /// subscriptions together.
        /// </summary>
        public async Task<List<InAppBillingPurchase>> GetPurchasesForRestore()
        {
            var billing = CrossInAppBilling.Current;
            if (!await billing.ConnectAsync())
                return new List<InAppBillingPurchase>();

            var oneTime = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
            var subscriptions = await billing.GetPurchasesAsync(ItemType.Subscription);
            return oneTime.Concat(subscriptions).ToList();
        }
    }
}
