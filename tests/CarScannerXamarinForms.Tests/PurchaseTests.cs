/*
 * Covers buying and restoring the app's products against an in-memory billing store, and the
 * licence check when no server answers. It also tests smaller helpers: the platform service, the
 * response checksum and the task helper. The store lists and SharedSettings are shared by all
 * tests, so StartWithEmptyStore clears the store and the purchase flag before starting the app,
 * and tests that set the flag put it back to false. Async results are awaited with RestoreAndWait
 * or with AppHost.WaitUntil on the captured output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.InApp;
using CarScannerXamarinForms.PlatformAdapters;
using CarScannerXamarinForms.Settings;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;

namespace CarScannerXamarinForms.Tests
{
    public class PurchaseTests
    {
        /// <summary>
        /// These are the app's own product ids, and the tests use the first three.
        /// </summary>
        static readonly string[] ProductIds = PluginInAppManagerV2GooglePlay.purchaseIds;

        static IPlatformCommonService Platform => DependencyService.Get<IPlatformCommonService>();

        static void StartWithEmptyStore()
        {
            InAppBillingStore.Catalog.Clear();
            InAppBillingStore.Purchases.Clear();
            SharedSettings.Current.AdsProductPurchased = false;
            AppHost.Start();
        }

        /// <summary>
        /// Counts non-overlapping occurrences from the length removed. For "ab" in "abxab", only
        /// "x" is left, so (5 - 1) / 2 = 2. The text must not be empty.
        /// </summary>
        static int Count(string text) => (AppHost.Output.Length - AppHost.Output.Replace(text, "").Length) / text.Length;

        /// <summary>
        /// Handlers are attached before Restore so that a finish which comes early is still seen.
        /// </summary>
        static void RestoreAndWait(ICustomInAppManager manager, List<string> errors)
        {
            bool finished = false;
            manager.Error += (sender, message) => errors.Add(message);
            manager.ActionFinished += (sender, e) => finished = true;
            manager.Restore();
            AppHost.WaitUntil(() => finished);
        }

        [Fact]
        public void InAppPageListsCheapestFirstAndBuyingEndsUnpaid()
        {
            StartWithEmptyStore();
            // Micros are millionths of the price: 5.99, 2.99 and 9.99. The expected list is
            // cheapest first, ids 1, 0, 2, and leaves out the product that is not the app's.
            long[] micros = { 5990000, 2990000, 9990000 };
            for (int i = 0; i < 3; i++)
                InAppBillingStore.Catalog.Add((ItemType.InAppPurchase, new InAppBillingProduct { ProductId = ProductIds[i], Name = "Pro " + i, MicrosPrice = micros[i] }));
            InAppBillingStore.Catalog.Add((ItemType.InAppPurchase, new InAppBillingProduct { ProductId = "another.app", MicrosPrice = 1 }));

            var page = (ContentPage)InAppManager.GetInAppPage();
            AppHost.Navigation.PushAsync(page);
            var list = ((StackLayout)page.Content).Children.OfType<ListView>().Single();
            AppHost.WaitUntil(() => list.ItemsSource != null);
            Assert.Equal(new[] { ProductIds[1], ProductIds[0], ProductIds[2] }, ((IEnumerable<IProduct>)list.ItemsSource).Select(x => x.ProductId));
            // 2990000 micros give 2.99.
            Assert.Equal(2.99m, ((List<IProduct>)list.ItemsSource)[0].Price);

            string nothingToRestore = Translate.GetString("iap_NoPurchasesForRestore");
            // Tapping the first row tries to buy. With nothing sold in the store, the output shows
            // the unfinished purchase and the no-purchases text once.
            list.NotifyRowTapped(0, null);
            AppHost.WaitUntil(() => Count(nothingToRestore) == 1);
            Assert.Contains("Purchase wasn't completed", AppHost.Output);

            ((StackLayout)page.Content).Children.OfType<Button>().Single().SendClicked();
            AppHost.WaitUntil(() => Count(nothingToRestore) == 2);
            Assert.False(SharedSettings.Current.AdsProductPurchased);
        }

        [Fact]
        public async Task AStorePurchaseIsAcknowledgedButNotConfirmedWithoutTheServers()
        {
            StartWithEmptyStore();
            // Put straight into the store's purchases, so restore finds it. It gets acknowledged,
            // but with no licence server answering the flag stays false and Check reports
            // ConnectionFailed.
            var purchase = new InAppBillingPurchase { ProductId = ProductIds[0], PurchaseToken = "token-1", TransactionDateUtc = DateTime.UtcNow };
            InAppBillingStore.Purchases.Add((ItemType.InAppPurchase, purchase));
            var manager = Platform.GetNewInAppManagerInstance();
            var errors = new List<string>();

            RestoreAndWait(manager, errors);

            Assert.True(purchase.IsAcknowledged);
            Assert.Empty(errors);
            Assert.False(SharedSettings.Current.AdsProductPurchased);
            var check = await ((PluginInAppManagerV2GooglePlay)manager).Check(purchase);
            Assert.Equal(PluginInAppManagerV2GooglePlay.HttpResponseResult.ConnectionFailed, check.HttpResult);
        }

        [Fact]
        public void AStoredLicenceStaysWhenNoServerAnswers()
        {
            StartWithEmptyStore();
            SharedSettings.Current.AdsProductPurchased = true;
            SharedSettings.Current.PurchaseProductId = ProductIds[1];
            SharedSettings.Current.PurchaseToken = "token-2";
            // The last check time starts at zero and stays zero, and the stored licence and token
            // stay too, because no server answered.
            SharedSettings.Current.LastTimeLicenceChecked = 0;

            RestoreAndWait(Platform.GetNewInAppManagerInstance(), new List<string>());

            Assert.True(SharedSettings.Current.AdsProductPurchased);
            Assert.Equal("token-2", SharedSettings.Current.PurchaseToken);
            Assert.Equal(0, SharedSettings.Current.LastTimeLicenceChecked);
            SharedSettings.Current.AdsProductPurchased = false;
        }

        [Fact]
        public void MainPageBuyButtonShowsUntilTheAdsProductIsPurchased()
        {
            SharedSettings.Current.FirstConnectionAttempted = true;
            StartWithEmptyStore();
            var main = SimpleMainPage.Instance;
            var buy = AppHost.Find<Button>(main, "btnBuy");
            Assert.True(buy.IsVisible);

            buy.SendClicked();
            // The buy button opens the page titled with the ios_BuyPro text.
            Assert.Equal(Translate.GetString("ios_BuyPro"), App.GetCurrentPage().Title);

            SharedSettings.Current.AdsProductPurchased = true;
            // The button does not follow the flag by itself, and UpdateMainButtons re-reads it.
            main.UpdateMainButtons();
            Assert.False(buy.IsVisible);
            SharedSettings.Current.AdsProductPurchased = false;
        }

        [Fact]
        public void PlatformServiceAnswersFromTheDevice()
        {
            AppHost.Start();
            // Creates the Notifications folder under the external storage, which is where
            // GetAvailableSounds looks.
            string sounds = Directory.CreateDirectory(Path.Combine(AppHost.ExternalStorage, "Notifications")).FullName;
            File.WriteAllText(Path.Combine(sounds, "chime.ogg"), "");

            Assert.Equal(("1.0", "1"), (Platform.AppVersion, Platform.AppBuild));
            Assert.EndsWith(Environment.MachineName, Platform.DeviceID);
            Assert.InRange(Platform.PlatformNowDateTime, DateTime.Now.AddSeconds(-2), DateTime.Now.AddSeconds(2));
            Assert.Equal(new[] { Path.Combine(sounds, "chime.ogg") }, Platform.GetAvailableSounds());
            Platform.OpenPermissionsSettings();
            // The settings screen request is printed, so the test checks the printed action and
            // package.
            Assert.Contains("act=android.settings.APPLICATION_DETAILS_SETTINGS dat=package:com.companyname.carscannerxamarinforms", AppHost.Output);
            Platform.HideKeyboard();
            Assert.NotNull(Platform.GetNewBluetooth2Manager());
            Assert.NotNull(Platform.SoundManager);
            // Each call makes a new manager.
            Assert.NotSame(Platform.GetNewInAppManagerInstance(), Platform.GetNewInAppManagerInstance());
        }

        [Fact]
        public void OnlyTheAppsOneTimeProductsAreNoSubscriptions()
        {
            var manager = new PluginInAppManagerV2GooglePlay();
            Assert.All(ProductIds, id => Assert.False(manager.IsSubscription(id)));
            // An id outside the app's list, here monthly, counts as a subscription.
            Assert.True(manager.IsSubscription("monthly"));
        }

        [Fact]
        public void AnAnswerWhoseChecksumDoesNotMatchIsNotValid()
        {
            var request = new Request { packageName = "app", productId = "pro", purchaseToken = "token" };
            var response = new ResponseV2 { orderId = "GPA.1", expirityTime = 1700000000000 };
            // The checksum is upper-case hex SHA-256 of package, product, token, order id and
            // expiry time joined by "|". Changing the order id fails the check, and so does a
            // response with no fields set.
            response.checksum = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("app|pro|token|GPA.1|1700000000000")));
            Assert.True(CheckSumm.VerifyChecksummV2(request, response));

            response.orderId = "GPA.2";
            Assert.False(CheckSumm.VerifyChecksummV2(request, response));
            Assert.False(CheckSumm.VerifyChecksummV2(request, new ResponseV2()));
        }

        [Fact]
        public async Task TaskHelpersGiveTheFirstSuccessfulTaskOrNullAfterTheTimeout()
        {
            var failed = Task.FromException(new InvalidOperationException());
            var slow = Task.Delay(100);
            // The failed task is passed over, and the delayed one, done after about 100 ms, comes
            // back as the same instance.
            Assert.Same(slow, await TaskHelpers.WhenAnyCompletedSuccessfulyWithTimeout(new[] { failed, slow }, 5000, 10));

            var watch = Stopwatch.StartNew();
            var never = new TaskCompletionSource<bool>().Task;
            // With no task succeeding, null comes back after the 300 ms timeout, so the elapsed
            // time is at least 300 ms, with a wide upper bound.
            Assert.Null(await TaskHelpers.WhenAnyCompletedSuccessfulyWithTimeout(new Task[] { failed, never }, 300, 20));
            Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
        }
    }
}
