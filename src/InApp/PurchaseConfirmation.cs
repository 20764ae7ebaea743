/*
 * Records the result of checking one purchase. It is built from either a request or a
 * billing-plugin purchase, copying the product id and token. Expiration starts at
 * DateTime.MinValue, which keeps IsValid false until ExpirationTime is moved past the current UTC
 * time and HttpResult reads Valid.
 */
using System;
using Android.App;
using Android.Content;
using Java.Lang;
using Plugin.InAppBilling;
using static CarScannerXamarinForms.App;


namespace CarScannerXamarinForms.InApp
{
    class PurchaseConfirmation
    {

        public string ProductId { get; set; } = "";
        public string OrderId { get; set; } = "";
        public string Token { get; set; } = "";
        public DateTime ExpirationTime { get; set; } = DateTime.MinValue;
        public string ErrorMessage { get; set; } = "";

        public PurchaseConfirmation(Request req)
        {
            ProductId = req.productId;
            Token = req.purchaseToken;
            ExpirationTime = DateTime.MinValue;
        }
        public PurchaseConfirmation(InAppBillingPurchase purchase)
        {
            ProductId = purchase.ProductId;
            Token = purchase.PurchaseToken;
            ExpirationTime = DateTime.MinValue;
        }

        public PluginInAppManagerV2GooglePlay.HttpResponseResult HttpResult { get; set; }
        public bool IsValid
        {
            get
            {
                // Both conditions are needed: a Valid result whose expiration is already past,
                // such as the MinValue default, still gives false.
                return (HttpResult == PluginInAppManagerV2GooglePlay.HttpResponseResult.Valid) && (ExpirationTime > DateTime.UtcNow);
            }
        }

        public override string ToString()
        {
            // Formats as product:order=result, e.g. "p1:=Valid" while OrderId is still empty,
            // since neither constructor sets it.
            return $"{ProductId}:{OrderId}={HttpResult}";
        }
    }
}
