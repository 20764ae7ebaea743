/*
 * Declares what the platform's store purchasing offers the shared code. Purchase,
 * RequestProductData and Restore return nothing, so callers learn their outcome from
 * OnProductsReceived, Error or ActionFinished. Only CanMakePayments and IsSubscription answer
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CarScannerXamarinForms.InApp;

namespace CarScannerXamarinForms
{
    /// <summary>
    /// Buys and restores the app's products. Results arrive through the events.
    /// </summary>
    public interface ICustomInAppManager
    {
        event ProductsReceivedEvent OnProductsReceived;
        event EventHandler<string> Error;
        event EventHandler ActionFinished;

        Task<bool> CanMakePayments();
        void FreeResources();
        void Initialize();
        void Purchase(string productID);
        void RequestProductData(List<string> productIds);
        void Restore();
        bool IsSubscription(string productId);
    }
}
