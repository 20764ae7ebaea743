// Stand-in for Plugin.InAppBilling, the app-store billing plug-in. It answers unpaid: PurchaseAsync
// never completes a payment, and the store's catalog and purchase list are empty unless a test's
// own call adds to InAppBillingStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public bool IsAcknowledged { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
    }

    /// <summary>What the store holds; only a test's own call adds to it.</summary>
    public static class InAppBillingStore
    {
        public static List<(ItemType Type, InAppBillingProduct Product)> Catalog { get; } = new List<(ItemType, InAppBillingProduct)>();

        public static List<(ItemType Type, InAppBillingPurchase Purchase)> Purchases { get; } = new List<(ItemType, InAppBillingPurchase)>();
    }

    public interface IInAppBilling : IDisposable
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId, string obfuscatedProfileId, string subOfferToken);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<bool> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        static IInAppBilling current;

        /// <summary>
        /// Always true here; the real plug-in reports false on platforms it has no implementation
        /// for.
        /// </summary>
        public static bool IsSupported => true;

        /// <summary>One instance until it is disposed; then a fresh one over the same store.</summary>
        public static IInAppBilling Current => current ?? (current = new InAppBillingImplementation());

        class InAppBillingImplementation : IInAppBilling
        {
            /// <summary>
            /// Always connects here, whereas the real plug-in can fail to reach the store's billing
            /// service.
            /// </summary>
            public Task<bool> ConnectAsync() => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId, string obfuscatedProfileId, string subOfferToken)
            {
                Console.WriteLine($"[Billing] {productId}: not paid");
                return Task.FromResult<InAppBillingPurchase>(null);
            }

            /// <summary>
            /// Looks up the local catalog by type and id instead of asking the store, so an id that
            /// was never added to InAppBillingStore is left out of the result.
            /// </summary>
            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(InAppBillingStore.Catalog.Where(x => x.Type == itemType && productIds.Contains(x.Product.ProductId)).Select(x => x.Product).ToList().AsEnumerable());

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult(InAppBillingStore.Purchases.Where(x => x.Type == itemType).Select(x => x.Purchase).ToList().AsEnumerable());

            public Task<bool> FinalizePurchaseAsync(params string[] transactionIdentifier)
            {
                foreach (var purchase in InAppBillingStore.Purchases.Select(x => x.Purchase).Where(x => transactionIdentifier.Contains(x.PurchaseToken)))
                    purchase.IsAcknowledged = true;
                return Task.FromResult(true);
            }

            public void Dispose()
            {
                if (current == this)
                    current = null;
            }
        }
    }
}
