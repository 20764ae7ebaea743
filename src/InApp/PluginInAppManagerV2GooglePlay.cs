/*
 * Buys and restores the app's paid license through the Google Play billing plugin, and confirms
 * each purchase with a remote verification server before recording it in SharedSettings. Purchase
 * and Restore both follow the same path: the store is queried, then Check, then CheckHttp.
 * CheckHttp posts the product ID and token as JSON to a server chosen by a parallel probe, fails
 * over server by server, and sorts the reply into valid, canceled, not valid or connection
 * failure. The license state (purchased flag, finish date, order ID, product ID, token, last check
 * time) lives in SharedSettings, and both paths read and overwrite it. IDs listed in purchaseIds
 * are one-time products with an unlimited finish date; every other ID is handled as a subscription
 * whose finish date comes from the server. Results reach callers only through the Error,
 * OnProductsReceived and ActionFinished events, because the public entry points are async void.
 */
using Android.App;
using Android.Content;
using CarScannerXamarinForms.Droid.Common;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.Settings.Storage;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CarScannerXamarinForms.InApp
{
    /// <summary>
    /// Each store operation opens its own billing connection at its start and closes it in a
    /// finally block, so no call depends on a connection left open by another.
    /// </summary>
    class PluginInAppManagerV2GooglePlay : ICustomInAppManager
    {
        /// <summary>
        /// Outcome of one server verification as CheckHttp classifies it. Check retries only
        /// ConnectionFailed, while Valid, Canceled and NotValid are final answers. InternalRestore
        /// treats a run where every result is ConnectionFailed as giving no information and leaves
        /// stored settings as they are.
        /// </summary>
        internal enum HttpResponseResult
        {
            NotValid = 0,
            /// <summary>
            /// Set when the server replies with one of the two purchase-state texts; the restore
            /// paths then clear the stored license.
            /// </summary>
            Canceled = 1,
            /// <summary>
            /// Set when no server in the failover chain produced a response, or when a response
            /// could not be read or parsed.
            /// </summary>
            ConnectionFailed = 2,
            Valid = 3,
        }

        /// <summary>
        /// Verification endpoints. Unknown tells CheckHttp to choose one with GetPreferableServer.
        /// On errors the failover order is Node2, Node3, Node4USA, Google, CsInfo, and CsInfo is
        /// served by the switch's default URL.
        /// </summary>
        public enum Servers
        {
            Unknown = 0,
            Node2 = 1,
            CsInfo = 2,
            Google = 3,
            Node3 = 4,
            Node4USA = 5
        }

        /// <summary>
        /// Shared plugin instance used by every operation below. FreeResources disposes it, so it
        /// is not meant to be used after that call.
        /// </summary>
        IInAppBilling billing = CrossInAppBilling.Current;

        /// <summary>
        /// IDs of one-time products. Membership in this array is the only test that separates
        /// one-time products from subscriptions: Purchase, RequestProductData, IsSubscription and
        /// CheckHttp all treat any ID not listed here, including an unknown one, as a subscription.
        /// </summary>
        internal static string[] purchaseIds = new string[] { "telmetra.carscanner.pro1", "telmetra.carscanner.pro2", "telmetra.carscanner.pro3" };

        /// <summary>
        /// Raised exactly once per RequestProductData call with the collected products and a
        /// message that is empty unless the store connection failed.
        /// </summary>
        public event ProductsReceivedEvent OnProductsReceived;
        public event EventHandler<string> Error;
        /// <summary>
        /// Raised only by InternalRestore, from its finally block on the main thread, so it fires
        /// after every restore attempt, successful or not. Restore cannot be awaited, so this is
        /// the signal that a restore has ended.
        /// </summary>
        public event EventHandler ActionFinished;

        /// <summary>
        /// Reports plugin support only. The method contains no await, so the returned task is
        /// already complete.
        /// </summary>
        public async Task<bool> CanMakePayments()
        {
            return CrossInAppBilling.IsSupported;
        }

        /// <summary>
        /// Disconnects and then disposes the plugin instance. Because this is async void the caller
        /// cannot wait for it, and Dispose runs only after the disconnect has completed.
        /// </summary>
        public async void FreeResources()
        {
            await billing.DisconnectAsync();
            billing.Dispose();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Buys one product and records the license in SharedSettings only if the verification
        /// server confirms it. Failures are reported through Error on the calling context, whereas
        /// the restore path posts them to the main thread. The store connection is closed in
        /// finally on every exit.
        /// </summary>
        public async void Purchase(string productID)
        {
            // Because the method is async void, this await hands control back to the caller before
            // any billing work starts.
            await Task.Delay(100);

            try
            {
                if (!await billing.ConnectAsync())
                {
                    Error?.Invoke(this, "Can't connect to the store");
                    return;
                }

                ItemType itemType;

                // Example: the second entry of purchaseIds is bought as InAppPurchase, while an ID
                // not in the array is requested as Subscription.
                if (purchaseIds.Any ( x => x == productID))
                {
                    itemType = ItemType.InAppPurchase;
                }
                else
                {
                    itemType = ItemType.Subscription;
                }

                InAppBillingPurchase purchase = await billing.PurchaseAsync(productID, itemType, null, null, null);

                // A null purchase counts as not completed. Restore is then started without
                // waiting; it reads the store's existing purchases and reports through the events.
                if (purchase == null)
                {
                    Error?.Invoke(this, "Purchase wasn't completed");
                    Restore();
                    return;
                }

                // Check posts the token to the verification servers and makes up to three
                // attempts, retrying only on connection failures.
                PurchaseConfirmation checkResult = await Check(purchase);
                
                if (checkResult.IsValid)
                {
                    // An acknowledgement failure is swallowed, so a verified purchase is still
                    // recorded in the settings below.
                    try
                    {
                        if (purchase.IsAcknowledged == false)
                        {
                            await billing.FinalizePurchaseAsync(purchase.PurchaseToken);
                        }
                    }
                    catch (Exception)
                    {
                        
                    }

                    // Writes the same set of fields that InternalRestore writes for its best valid
                    // result, including clearing WhitelistDeviceActivated.
                    SharedSettings.Current.AdsProductPurchased = true;

                    // For subscriptions this is the server's expiry converted from Unix
                    // milliseconds; for listed one-time IDs CheckHttp already returns
                    // DateTime.MaxValue.
                    SharedSettings.Current.LicenseFinishDate = checkResult.ExpirationTime;
                    SharedSettings.Current.PurchaseOrderId = checkResult.OrderId;
                    SharedSettings.Current.PurchaseProductId = checkResult.ProductId;
                    SharedSettings.Current.PurchaseToken = checkResult.Token;
                    SharedSettings.Current.WhitelistDeviceActivated = false;

                    if (purchaseIds.Any(x => x == purchase.ProductId))
                    {
                        // lifetime
                        SharedSettings.Current.LicenseFinishDate = DateTime.MaxValue;
                    }
                }
                else
                {
                    // Any result that is not valid lands here, including Canceled and
                    // ConnectionFailed, and the stored settings are left unchanged.
                    Error?.Invoke(this, Translate.GetString("droid_IAPOnlineFail"));
                    return;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Error?.Invoke(this, purchaseEx.Message);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
            }
            finally
            {
                
                // Runs on every exit path, including the early returns above, so each Purchase
                // call leaves the store disconnected.
                await billing.DisconnectAsync();

            }

        }

        /// <summary>
        /// Fetches store details for the requested IDs and raises OnProductsReceived exactly once:
        /// either early when the connection fails, or at the end after any exception has been
        /// absorbed.
        /// </summary>
        public async void RequestProductData(List<string> productIds)
        {
            // Yields to the caller before the store is touched, as in Purchase.
            await Task.Delay(100);

            // Starts empty, so a failed connection or an absorbed exception still delivers a list
            // rather than null.
            List<IProduct> result = new List<IProduct>(3);
            
            try
            {
                if (!await billing.ConnectAsync())
                {
                    OnProductsReceived?.Invoke(result, "Can't connect to the store");
                    return;
                }

                // Example: for the IDs {first purchaseIds entry, "x"}, purchase_items holds the
                // first entry and subscriptions holds "x". Except also removes duplicate IDs,
                // while Where keeps them.
                string[] purchase_items = productIds.Where(x => purchaseIds.Any( y => y == x)).ToArray();
                string[] subscriptions = productIds.Except(purchase_items).ToArray();

                // One-time products and subscriptions are queried separately because the store
                // lists them under different item types.
                var purchaseItems = await billing.GetProductInfoAsync(ItemType.InAppPurchase, purchase_items);
                var subscriptionItems = await billing.GetProductInfoAsync(ItemType.Subscription, subscriptions);

                foreach (InAppBillingProduct item in purchaseItems)
                {
                    Product product = new Product(item.ProductId, item.Name, item.Description, item.LocalizedPrice, item.MicrosPrice);
                    result.Add(product);
                }

                foreach (InAppBillingProduct item in subscriptionItems)
                {
                    Product product = new Product(item.ProductId, item.Name, item.Description, item.LocalizedPrice, item.MicrosPrice);
                    result.Add(product);
                }

                // Sorted ascending by Price, so the cheapest product comes first. If an exception
                // is thrown during the loops above, this line is skipped and only the products
                // added so far are delivered, unsorted.
                result = result.OrderBy(x => x.Price).ToList();
            }
            catch (InAppBillingPurchaseException)
            {
                
            }
            catch (Exception)
            {
                
            }

            // Reached after both catch blocks as well, so an absorbed error is delivered with an
            // empty message.
            OnProductsReceived?.Invoke(result, "");
        }

        /// <summary>
        /// Restores the license state. When a license is already stored, it only re-verifies that
        /// license with the server once the check period has passed, then returns. Otherwise it
        /// reads the store's purchases, acknowledges them, verifies them newest first and stores
        /// the best valid one. It runs on a thread-pool thread (see Restore), so every Error raise
        /// and UI update is posted to the main thread.
        /// </summary>
        async void InternalRestore()
        {
            await Task.Delay(100);


            try
            {
                if (!await billing.ConnectAsync())
                {
                    Device.BeginInvokeOnMainThread(() => { Error?.Invoke(this, "Can't connect to the store service."); });
                    return;
                }

                // A stored license skips the store query: when both token and product ID are
                // present, this branch always returns, either after a server re-check or at once
                // when no check is due.
                if (SharedSettings.Current.AdsProductPurchased)
                {
                    if (!string.IsNullOrEmpty(SharedSettings.Current.PurchaseToken) &&
                        !string.IsNullOrEmpty(SharedSettings.Current.PurchaseProductId))
                    {
                        // Current time in ticks, compared with the tick count stored at the last
                        // completed check.
                        long dtTicks = DateTimeNowHelper.NowSafe.Ticks;

                        // A re-check is due when the elapsed time reaches LicenseCheckPeriod, or
                        // when the stored tick count lies in the future because the clock was set
                        // back. Example: with a one-day period, a check 30 hours ago triggers a
                        // new one, while a check 2 hours ago does not and the method returns.
                        if (new TimeSpan(dtTicks - SharedSettings.Current.LastTimeLicenceChecked) >= SharedSettings.Current.LicenseCheckPeriod ||
                            SharedSettings.Current.LastTimeLicenceChecked > dtTicks)
                        {
                            
                            Request request = new Request
                            {
                                packageName = "com.telmetra.carscanner",
                                productId = SharedSettings.Current.PurchaseProductId,
                                purchaseToken = SharedSettings.Current.PurchaseToken
                            };

                            try
                            {
                                // A single CheckHttp call, without the three-attempt loop that
                                // Check uses.
                                PurchaseConfirmation result = await CheckHttp(request, Servers.Unknown);

                                // Only an actual server answer counts as a check, so after a
                                // connection failure the next restore tries again instead of
                                // waiting a full period.
                                if (result.HttpResult != HttpResponseResult.ConnectionFailed)
                                {
                                    SharedSettings.Current.LastTimeLicenceChecked = dtTicks;
                                }

                                // Only Canceled wipes the license fields; NotValid and Valid leave
                                // the stored license as it is and only update the check time.
                                if (result.HttpResult == HttpResponseResult.Canceled)
                                {
                                    if (SharedSettings.Current.PurchaseDebug)
                                    {
                                        // Diagnostic trace, written only when PurchaseDebug is
                                        // set, of the values the server returned before they are
                                        // wiped.
                                        await App.OBDReader?.DebugWrite
                                            ("\r\n#231: OID=" + result.OrderId + "; PID=" + result.ProductId + "; TKN=" + result.Token);
                                    }

                                    SharedSettings.Current.AdsProductPurchased = false;

                                    SharedSettings.Current.LicenseFinishDate = DateTime.MinValue;
                                    SharedSettings.Current.PurchaseOrderId = "";
                                    SharedSettings.Current.PurchaseProductId = "";
                                    SharedSettings.Current.PurchaseToken = "";

                                    // Zero makes the elapsed time as large as possible, so the
                                    // next periodic check is due at once.
                                    SharedSettings.Current.LastTimeLicenceChecked = 0;

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Error?.Invoke(this, Translate.GetString("iap_NoPurchasesForRestore"));
                                        SimpleMainPage.Instance?.UpdateMainButtons();
                                    });

                                }

                                return;
                            }
                            catch (Exception exc)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Error?.Invoke(this, Translate.GetString("iap_NoPurchasesForRestore") + "\n" + exc.ToString());
                                });

                                return;
                            }
                        }

                        return;
                    }
                    else
                    {
                        // A purchased flag without a token or product ID cannot be re-verified.
                        // The flag is cleared and the method falls through to read the store's
                        // purchases.
                        SharedSettings.Current.AdsProductPurchased = false;

                        if (SharedSettings.Current.PurchaseDebug)
                        {
                            await App.OBDReader?.DebugWrite
                                ("\r\n#250: OID=" + SharedSettings.Current.PurchaseOrderId +
                                "; PID=" + SharedSettings.Current.PurchaseProductId + "; TKN=" + SharedSettings.Current.PurchaseToken);

                        }
                    }
                   
                }

               
                // Both item types are fetched and merged because the license can come from a
                // one-time product or from a subscription.
                var purchasesOneTime = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                var purchasesSubscription = await billing.GetPurchasesAsync(ItemType.Subscription);

                List<InAppBillingPurchase> purchases = purchasesOneTime.Concat(purchasesSubscription).ToList();

                if (purchases == null || purchases.Count == 0)
                {
                    // Only when ShowExperimental is set is a second purchase source asked; its
                    // errors are ignored and leave the list empty.
                    if (SharedSettings.Current.ShowExperimental)
                    {
                        try
                        {
                            var inapp = new Droid.InApp.DroidInAppManager();
                            purchases = await inapp.GetPurchasesForRestore();
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // The store still returned nothing. A stored license with token and product ID is
                // checked directly with the server and cleared only on Canceled. With no stored
                // license, the user is told there is nothing to restore.
                if (purchases == null || purchases.Count == 0)
                {
                    if (SharedSettings.Current.AdsProductPurchased)
                    {
                        if (!string.IsNullOrEmpty(SharedSettings.Current.PurchaseToken) &&
                            !string.IsNullOrEmpty(SharedSettings.Current.PurchaseProductId))
                        {
                            
                            Request request = new Request
                            {
                                packageName = "com.telmetra.carscanner",
                                productId = SharedSettings.Current.PurchaseProductId,
                                purchaseToken = SharedSettings.Current.PurchaseToken
                            };
                            
                            try
                            {
                                // This path returns whatever the answer is, and unlike the
                                // periodic check it does not update LastTimeLicenceChecked.
                                PurchaseConfirmation result = await CheckHttp(request, Servers.Unknown);

                                if (result.HttpResult == HttpResponseResult.Canceled)
                                {
                                    SharedSettings.Current.AdsProductPurchased = false;

                                    SharedSettings.Current.LicenseFinishDate = DateTime.MinValue;
                                    SharedSettings.Current.PurchaseOrderId = "";
                                    SharedSettings.Current.PurchaseProductId = "";
                                    SharedSettings.Current.PurchaseToken = "";

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        SimpleMainPage.Instance?.UpdateMainButtons();

                                        Error?.Invoke(this, Translate.GetString("iap_NoPurchasesForRestore"));
                                    });
                                }

                                return;
                            }
                            catch (Exception exc)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Error?.Invoke(this, Translate.GetString("iap_NoPurchasesForRestore") + "\n" + exc.ToString());
                                });

                                return;
                            }
                        }
                        else
                        {
                            // Same handling as the earlier branch: the flag cannot be backed by a
                            // token, so it is cleared and verification continues with the list as
                            // it stands.
                            SharedSettings.Current.AdsProductPurchased = false;

                            if (SharedSettings.Current.PurchaseDebug)
                            {
                                await App.OBDReader?.DebugWrite
                                    ("\r\n#297: OID=" + SharedSettings.Current.PurchaseOrderId +
                                    "; PID=" + SharedSettings.Current.PurchaseProductId + "; TKN=" + SharedSettings.Current.PurchaseToken);
                            }
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Error?.Invoke(this, Translate.GetString("iap_NoPurchasesForRestore"));
                        });

                        return;
                    }
                }

                // Set only when a valid result is found below; it decides whether the
                // verification-failed message is shown.
                bool found_valid_purchase = false;
                
                List<PurchaseConfirmation> results = new List<PurchaseConfirmation>();

                // Newest transaction first, so the verification loop below can stop at the most
                // recent lifetime purchase.
                var purchasesReversed = purchases.OrderByDescending(x => x.TransactionDateUtc.Ticks).ToList();

                // Every unacknowledged purchase is acknowledged before verification, and a failure
                // on one purchase does not stop the others.
                foreach (InAppBillingPurchase item in purchasesReversed)
                {
                    try
                    {
                        if (item.IsAcknowledged == false)
                        {
                            await billing.FinalizePurchaseAsync(item.PurchaseToken);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (InAppBillingPurchase item in purchasesReversed) // от новых к старым
                {
                    PurchaseConfirmation z = await Check(item);

                    results.Add(z);

                    // A valid one-time purchase has an unlimited expiry, so no older purchase can
                    // extend it, while subscriptions keep the loop going. Example: for a
                    // newest-first list of [subscription, lifetime, older subscription], the first
                    // two are checked and the loop stops after the lifetime one.
                    if ( z.IsValid && z.ExpirationTime == DateTime.MaxValue )
                    {
                        break;
                    }
                }

                // When every result is ConnectionFailed, the purchases could not be judged, so
                // settings stay as they are and no Error is raised. All also returns true for an
                // empty list, so an empty purchase list ends here as well.
                if (results.All(x => x.HttpResult == HttpResponseResult.ConnectionFailed))
                {
                    return;

                }
                else
                {
                    if (SharedSettings.Current.AdsProductPurchased)
                    {
                        // Wiping needs three things: a stored license, at least one Canceled
                        // answer, and no valid answer at all. A mix of Canceled and NotValid still
                        // clears it.
                        if (results.Any(x => x.HttpResult == HttpResponseResult.Canceled))
                        {
                            if (!results.Any(x => x.IsValid))
                            {
                                // результат о том что подписка отменена

                                Device.BeginInvokeOnMainThread(async () =>
                                {

                                    if (SharedSettings.Current.PurchaseDebug)
                                    {
                                        await App.OBDReader?.DebugWrite
                                            ("\r\n#344: OID=" + SharedSettings.Current.PurchaseOrderId + "; PID=" +
                                            SharedSettings.Current.PurchaseProductId + "; TKN=" + SharedSettings.Current.PurchaseToken);
                                    }

                                    SharedSettings.Current.AdsProductPurchased = false;

                                    SharedSettings.Current.LicenseFinishDate = DateTime.MinValue;
                                    SharedSettings.Current.PurchaseOrderId = "";
                                    SharedSettings.Current.PurchaseProductId = "";
                                    SharedSettings.Current.PurchaseToken = "";

                                    SimpleMainPage.Instance?.UpdateMainButtons();
                                });
                            }
                        }
                    }


                    if (results.Any(x => x.IsValid))
                    {
                        found_valid_purchase = true;

                        // Among valid results the latest expiry wins, so a lifetime result
                        // (DateTime.MaxValue) beats any subscription. Example: with expiries one
                        // month and one year away, the one-year subscription is stored.
                        var valid = results.Where(x => x.IsValid).OrderByDescending(x => x.ExpirationTime).First();

                        // Stored settings change on the main thread after this method has moved
                        // on, together with the UI refresh.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            
                            SharedSettings.Current.AdsProductPurchased = true;

                            SharedSettings.Current.LicenseFinishDate = valid.ExpirationTime;
                            SharedSettings.Current.PurchaseOrderId = valid.OrderId;
                            SharedSettings.Current.PurchaseProductId = valid.ProductId;
                            SharedSettings.Current.PurchaseToken = valid.Token;
                            SharedSettings.Current.WhitelistDeviceActivated = false;

                            SimpleMainPage.Instance?.UpdateMainButtons();

                            return;
                        });
                    }

                    // Reached when no result is valid, including right after the stored license
                    // was wiped above. The message lists every result's text, and adds its error
                    // message when ShowExperimental is on.
                    if (!found_valid_purchase)
                    {
                        var purchasesValid = purchasesReversed.ToList();

                        string msg = "Verification failed: \n";

                        for (int i = 0; i < results.Count; i++)
                        {
                            msg += "\n" + results[i].ToString();

                            if (SharedSettings.Current.ShowExperimental)
                            {
                                msg += " [" + results[i].ErrorMessage + "]\n";
                            }
                        }

                        msg += "\n";

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Error?.Invoke(this, msg);
                        });
                    }

                }

            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Device.BeginInvokeOnMainThread(() => { Error?.Invoke(this, purchaseEx.Message); });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { Error?.Invoke(this, ex.Message); });
            }
            finally
            {

                // Every path, including the early returns inside the try, disconnects and then
                // posts ActionFinished.
                await billing.DisconnectAsync();

                Device.BeginInvokeOnMainThread(() => { ActionFinished?.Invoke(this, EventArgs.Empty); });
            }

        }

        /// <summary>
        /// Runs InternalRestore on a thread-pool thread. Because InternalRestore is async void, the
        /// Task.Run task completes as soon as InternalRestore reaches its first await. Awaiting it
        /// therefore does not wait for the restore, and completion is reported only through
        /// ActionFinished.
        /// </summary>
        public async void Restore()
        {
            await System.Threading.Tasks.Task.Run(() => {
                InternalRestore();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Any ID not in purchaseIds counts as a subscription, including an unknown ID.
        /// </summary>
        public bool IsSubscription(string productId)
        {
            return !purchaseIds.Any( x => x == productId);
        }
        
        /// <summary>
        /// Verifies one purchase with up to three CheckHttp rounds. An exception becomes a
        /// ConnectionFailed confirmation that carries the message. Only ConnectionFailed leads to
        /// another round, so the result is never null, and after three failed rounds the last
        /// ConnectionFailed is returned.
        /// </summary>
        internal async Task<PurchaseConfirmation> Check(InAppBillingPurchase purchase)
        {

            Request request = new Request
               { productId = purchase.ProductId, purchaseToken = purchase.PurchaseToken, packageName = "com.telmetra.carscanner" };

            PurchaseConfirmation result = null;

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    result = await CheckHttp(request, Servers.Unknown);
                }
                catch (Exception exc)
                {
                    result = new PurchaseConfirmation(purchase)
                             {
                                 HttpResult = HttpResponseResult.ConnectionFailed,
                                 ErrorMessage = exc.Message
                             };
                }

                if (result.IsValid || result.HttpResult == HttpResponseResult.Canceled || result.HttpResult == HttpResponseResult.NotValid)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Probes four endpoints in parallel and maps the task the helper returns to a server. A
        /// probe succeeds only when the reply equals replyStr exactly; any other reply throws
        /// inside that probe. If no probe matches, or anything throws, Node2 is returned, so the
        /// result is never Unknown and one CheckHttp chain runs the probe at most once.
        /// </summary>
        internal static async Task<Servers> GetPreferableServer()
        {
            try
            {
                
                // The exact reply text a working endpoint must give to the plain GET below.
                string replyStr = "No key provided\n";

                Task node2 = Task.Run(async () =>
                {
                    string reply = await HttpDownloader.Get("https://node2.verify.example/iapv2", 10);

                    if (reply != replyStr)
                    {
                        throw new Exception();
                    }
                });

                Task node3 = Task.Run(async () =>
                {
                    string reply = await HttpDownloader.Get("https://node3.verify.example/iapv2", 10);

                    if (reply != replyStr)
                    {
                        throw new Exception();
                    }


                });

                Task node4 = Task.Run(async () =>
                {
                    string reply = await HttpDownloader.Get("https://node4.verify.example/iapv2", 10);

                    if (reply != replyStr)
                    {
                        throw new Exception();
                    }


                });
                
                Task node_google = Task.Run(async () =>
                {
                    string reply = await HttpDownloader.Get("https://cloud.verify.example/iapv2", 10);

                    if (reply != replyStr)
                    {
                        throw new Exception();
                    }
                });

                // The returned task is compared by reference against the four probes; anything
                // else falls through to Node2.
                var task = await TaskHelpers.WhenAnyCompletedSuccessfulyWithTimeout
                    (new Task[] { node2, node3, node4, node_google }, 5000, 250);

                if (task == node2)
                {
                    return Servers.Node2;
                }
                else if (task == node3)
                {
                    return Servers.Node3;
                }
                else if (task == node4)
                {
                    return Servers.Node4USA;
                }
                else if (task == node_google)
                {
                    return Servers.Google;
                }

                return Servers.Node2;
            }
            catch (Exception)
            {
                return Servers.Node2;
            }
        }

        /// <summary>
        /// Posts the request as JSON and classifies the reply. An exception while sending, or a
        /// null response, moves to the next server by recursion: Node2, then Node3, Node4USA,
        /// Google and CsInfo; failure on CsInfo ends with ConnectionFailed. Example: starting from
        /// Unknown with Node3 chosen, a timeout there tries Node4USA, then Google, then CsInfo.
        /// </summary>
        internal async Task<PurchaseConfirmation> CheckHttp(Request request, Servers server)
        {
            // Returned on the non-recursive paths, with HttpResult set on each of them.
            PurchaseConfirmation result = new PurchaseConfirmation(request);

            try
            {
                var jsonString = JsonConvert.SerializeObject(request);

                HttpContent content = new StringContent(jsonString);

                var client = HttpDownloader.GetHttpClient();

                HttpResponseMessage response = null;

                string responseString;

                try
                {
                    // The probe runs only for Unknown; every recursive call below passes a
                    // concrete server.
                    if (server == Servers.Unknown)
                    {
                        var preferable = await GetPreferableServer();

                        server = preferable;
                    }

                    switch (server)
                    {
                        case Servers.Node2:
                            {
                                HttpRequestMessage http_request_ru =
                                   new HttpRequestMessage
                                   {
                                       RequestUri = new Uri("https://node2.verify.example/iapv2"),
                                       Method = HttpMethod.Post,
                                       Content = content,
                                   };

                                response = await GetHttpClientResponse(client, http_request_ru);
                                break;
                            }

                        case Servers.Node3:
                            {
                                HttpRequestMessage http_request_ru =
                                   new HttpRequestMessage
                                   {
                                       RequestUri = new Uri("https://node3.verify.example/iapv2"),
                                       Method = HttpMethod.Post,
                                       Content = content,
                                   };

                                response = await GetHttpClientResponse(client, http_request_ru);
                                break;
                            }
                        case Servers.Google:
                            {
                                HttpRequestMessage http_request_ru =
                                   new HttpRequestMessage
                                   {
                                       RequestUri = new Uri("https://cloud.verify.example/iapv2"),
                                       Method = HttpMethod.Post,
                                       Content = content,
                                   };

                                response = await GetHttpClientResponse(client, http_request_ru);
                                break;
                            }
                        case Servers.Node4USA:
                            {
                                HttpRequestMessage http_request_ru =
                                   new HttpRequestMessage
                                   {
                                       RequestUri = new Uri("https://node4.verify.example/iapv2"),
                                       Method = HttpMethod.Post,
                                       Content = content,
                                   };

                                response = await GetHttpClientResponse(client, http_request_ru);
                                break;
                            }

                        // CsInfo, and any value not listed above, is sent to the default endpoint.
                        default:
                            {
                                HttpRequestMessage http_request_ru =
                                   new HttpRequestMessage
                                   {
                                       RequestUri = new Uri("https://www.verify.example/iapv2"),
                                       Method = HttpMethod.Post,
                                       Content = content,
                                   };

                                response = await GetHttpClientResponse(client, http_request_ru);
                                break;
                            }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Moves to the next server in the failover chain; each recursive call
                    // serializes the same Request into new content.
                    if (server == Servers.Node2)
                    {
                        return await CheckHttp(request, Servers.Node3);
                    }
                    else if (server == Servers.Node3)
                    {
                        return await CheckHttp(request, Servers.Node4USA);
                    }
                    else if (server == Servers.Node4USA)
                    {
                        return await CheckHttp(request, Servers.Google);
                    }
                    else if (server == Servers.Google)
                    {
                        return await CheckHttp(request, Servers.CsInfo);
                    }
                    else if (server == Servers.CsInfo)
                    {
                        result.HttpResult = HttpResponseResult.ConnectionFailed;
                        return result;
                    }
                }
                
                // GetHttpClientResponse returns null when its 10-second wait ends before a
                // response arrives, and that case is handled like a send failure.
                if (response == null)
                {
                    if (server == Servers.Node2)
                    {
                        return await CheckHttp(request, Servers.Node3);
                    }
                    else if (server == Servers.Node3)
                    {
                        return await CheckHttp(request, Servers.Node4USA);
                    }
                    else if (server == Servers.Node4USA)
                    {
                        return await CheckHttp(request, Servers.Google);
                    }
                    else if (server == Servers.Google)
                    {
                        return await CheckHttp(request, Servers.CsInfo);
                    }

                    result.HttpResult = HttpResponseResult.ConnectionFailed;
                    return result;
                }

                responseString = await response.Content.ReadAsStringAsync();

                // The default for any reply that is neither a purchase-state text nor passes the
                // checksum.
                result.HttpResult = HttpResponseResult.NotValid;

                if (responseString == "purchase state=1") // оплата сброшена
                {
                    result.HttpResult = HttpResponseResult.Canceled;
                }
                else if (responseString == "purchase state=2") // вероятно тестовая покупка от сбера
                {
                    result.HttpResult = HttpResponseResult.Canceled;
                }
                else
                {
                    // The reply is accepted only if CheckSumm.VerifyChecksummV2 matches it against
                    // the request; a parse exception goes to the outer catch instead.
                    var resp = JsonConvert.DeserializeObject<ResponseV2>(responseString);

                    bool checkSummRes = CheckSumm.VerifyChecksummV2(request, resp);

                    if (checkSummRes)
                    {
                        result.HttpResult = HttpResponseResult.Valid;

                        result.OrderId = resp.orderId;

                        // Subscriptions take the server's expiry in Unix milliseconds as UTC; for
                        // example, 86,400,000 gives one day after the Unix epoch. One-time
                        // products get DateTime.MaxValue, which InternalRestore treats as a
                        // purchase that cannot be beaten.
                        if (IsSubscription(request.productId))
                        {
                            DateTime exp_time = DateTimeOffset.FromUnixTimeMilliseconds(resp.expirityTime).UtcDateTime;
                            
                            result.ExpirationTime = exp_time;
                            
                        }
                        else
                        {
                            result.ExpirationTime = DateTime.MaxValue;

                        }
                    }
                    else
                    {
                        result.HttpResult = HttpResponseResult.NotValid;
                    }
                }

            }
            catch (Exception exc)
            {
                // Errors after sending, such as reading, parsing or checksum errors, end as
                // ConnectionFailed, except on CsInfo, which gets one more try on Google.
                if (server == Servers.CsInfo) // последний из попробованных
                {
                    try
                    {
                        return await CheckHttp(request, Servers.Google);
                    }
                    catch (Exception)
                    {
                        result.HttpResult = HttpResponseResult.ConnectionFailed;
                        return result;
                    }
                }
                else
                {
                    result.HttpResult = HttpResponseResult.ConnectionFailed;
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the request with a 10-second cancellation token and races it against a separate
        /// 10-second delay. An exception from the send is captured and rethrown here. If the delay
        /// finishes first, response is still null and null is returned, which CheckHttp treats as a
        /// failed server.
        /// </summary>
        private static async Task<HttpResponseMessage> GetHttpClientResponse(HttpClient client, HttpRequestMessage http_request_ru)
        {
            Exception task_exc = null;
            HttpResponseMessage response = null;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            Task task = Task.Run(async () =>
            {
                try
                {
                    response = await client.SendAsync(http_request_ru, cts.Token).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    task_exc = exc;
                }
            });

            Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(10));

            // The send lambda catches everything, so WhenAny completes without throwing, and the
            // outcome is read from the two captured variables.
            await Task.WhenAny(timeoutTask, task);

            if (task_exc != null)
            {
                throw task_exc;
            }

            return response;
        }

    }

}
