/*
 * Drives the first-run welcome wizard panel by panel through AppHost. Buttons are found by their
 * translated text inside a named panel, and each test checks the settings that panel writes.
 * StartWizard clears the first-connection flag and the stored device name so that Start opens the
 * wizard. It also sets ANDROID_PAIRED_DEVICES to a device list, with entries separated by ";" and
 * fields by ",". Most tests pass Agree and Next to reach the options panel, then check the theme
 * buttons, fuel price conversion, entry validation, the permissions intent and the profile choice
 * that ends the wizard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace CarScannerXamarinForms.Tests
{
    public class WelcomeWizardTests
    {
        const string Headset = "Headset,11:22:33:44:55:66";
        const string Adapter = "OBDII,00:1D:A5:68:98:8B,elm327";

        /// <summary>
        /// Walks LogicalChildren depth-first, yielding each element before its own descendants, so
        /// buttons nested inside layouts are found.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(x => new[] { x }.Concat(Descendants(x)));

        /// <summary>
        /// Picks the first button in the named panel whose text equals the translation of the key;
        /// it throws if none matches, and it depends on the current language.
        /// </summary>
        static void Click(WelcomePage1 page, string panel, string key) =>
            Descendants(AppHost.Find<View>(page, panel)).OfType<Button>().First(x => x.Text == Translate.GetString(key)).SendClicked();

        static WelcomePage1 StartWizard(string pairedDevices = null, params string[] answers)
        {
            // A null value deletes the variable.
            Environment.SetEnvironmentVariable("ANDROID_PAIRED_DEVICES", pairedDevices);
            SharedSettings.Current.FirstConnectionAttempted = false;
            SharedSettings.Current.BluetoothDeviceName = "";
            AppHost.Start(answers);
            return Assert.IsType<WelcomePage1>(App.GetCurrentPage());
        }

        /// <summary>
        /// Agree on the licence panel, then Next on the adapter panel, reaches the options panel.
        /// </summary>
        static WelcomePage1 OpenOptions()
        {
            var page = StartWizard();
            Click(page, "panelEULA", "welcome_Agree");
            Click(page, "panelAdapter", "welcome_Next");
            return page;
        }

        [Fact]
        public void AgreeFindsTheAdapterAmongThePairedDevices()
        {
            // The headset is listed first, so detection has to pass over it to reach the adapter
            // entry.
            var page = StartWizard(Headset + ";" + Adapter);
            Click(page, "panelEULA", "welcome_Agree");

            // Detection runs asynchronously after Agree; the flag becomes true once the adapter
            // has been stored.
            AppHost.WaitUntil(() => SharedSettings.Current.FirstConnectionAttempted);
            Assert.Equal(("OBDII", "00:1D:A5:68:98:8B"), (SharedSettings.Current.BluetoothDeviceName, SharedSettings.Current.BluetoothDeviceAddress));
            Assert.False(AppHost.Find<View>(page, "panelEULA").IsVisible);
            Assert.True(AppHost.Find<View>(page, "panelAdapter").IsVisible);
        }

        [Theory]
        [InlineData(Headset)]
        [InlineData(null)]
        public async Task DetectionWithoutAnAdapterStoresNothing(string pairedDevices)
        {
            StartWizard(pairedDevices);
            var detector = new ConnectionDetector();
            bool found = false;
            detector.FinishedWithSuccess += (sender, e) => found = true;

            // With only a headset, or with no paired devices, detection raises no success event
            // and leaves the name empty and the flag false.
            await detector.DetectAndSetSettings();

            Assert.False(found);
            Assert.Equal("", SharedSettings.Current.BluetoothDeviceName);
            Assert.False(SharedSettings.Current.FirstConnectionAttempted);
        }

        [Fact]
        public void DashboardThemeButtonsStoreTheThemeThePageThenPreselects()
        {
            // Theme 2 preselects the classic button; checking another button unchecks it and
            // stores 1 for light and 0 for dark.
            SharedSettings.Current.DashboardTheme = 2;
            var page = OpenOptions();
            var dark = AppHost.Find<SfRadioButton>(page, "btnDarkDash");
            var light = AppHost.Find<SfRadioButton>(page, "btnLightDash");
            var classic = AppHost.Find<SfRadioButton>(page, "btnCarScannerDash");
            Assert.Equal(new bool?[] { false, false, true }, new[] { dark.IsChecked, light.IsChecked, classic.IsChecked });

            light.IsChecked = true;
            Assert.Equal(1, SharedSettings.Current.DashboardTheme);
            Assert.False(classic.IsChecked);
            dark.IsChecked = true;
            Assert.Equal(0, SharedSettings.Current.DashboardTheme);
        }

        [Fact]
        public void FuelPriceEntryStoresThePricePerLitre()
        {
            SharedSettings.Current.UseLitersForVolume = true;
            var entry = AppHost.Find<Entry>(OpenOptions(), "entryL");

            // A number is stored; text that does not parse reverts to the last valid text and
            // keeps the setting, while "-" and empty text store 0.
            entry.Text = "1.5";
            Assert.Equal(1.5m, SharedSettings.Current.FuelPriceForLitre);
            entry.Text = "1.5x";
            Assert.Equal(("1.5", 1.5m), (entry.Text, SharedSettings.Current.FuelPriceForLitre));
            entry.Text = "-";
            Assert.Equal(0m, SharedSettings.Current.FuelPriceForLitre);
            entry.Text = "2";
            entry.Text = "";
            Assert.Equal(0m, SharedSettings.Current.FuelPriceForLitre);
        }

        [Fact]
        public void GallonPricesAreConvertedBothWays()
        {
            SharedSettings.Current.UseLitersForVolume = false;
            SharedSettings.Current.UseUSGallon = true;
            SharedSettings.Current.FuelPriceForLitre = 1.056688m;
            var entry = AppHost.Find<Entry>(OpenOptions(), "entryL");
            // The per-litre price is shown per US gallon to two decimals: 1.056688 / 0.264172 =
            // 4.00.
            Assert.Equal("4.00", entry.Text);

            entry.Text = "5";
            // Entered gallon prices are multiplied by 0.264172 for US gallons or 0.2199692 for
            // imperial ones to get the per-litre price, so 5 becomes 1.32086.
            Assert.Equal(5 * 0.264172m, SharedSettings.Current.FuelPriceForLitre);
            SharedSettings.Current.UseUSGallon = false;
            entry.Text = "4";
            Assert.Equal(4 * 0.2199692m, SharedSettings.Current.FuelPriceForLitre);
            // "4,," does not parse, so the text reverts to "4" and the stored price is unchanged.
            entry.Text = "4,,";
            Assert.Equal(("4", 4 * 0.2199692m), (entry.Text, SharedSettings.Current.FuelPriceForLitre));
            // Restores litres for the other tests that share SharedSettings.Current.
            SharedSettings.Current.UseLitersForVolume = true;
        }

        [Fact]
        public void AirFuelRatioAndDensityEntriesWriteTheirSettings()
        {
            var page = OpenOptions();
            var ratio = AppHost.Find<Entry>(page, "entryFuelAFRatio");
            // The ratio entry starts with the stored value as ToString formats it.
            Assert.Equal(SharedSettings.Current.FuelAFRatio.ToString(), ratio.Text);

            ratio.Text = "14.1";
            AppHost.Find<Entry>(page, "entryFuelDensity").Text = "0.72";
            Assert.Equal((14.1, 0.72), (SharedSettings.Current.FuelAFRatio, SharedSettings.Current.FuelDensity));
            // The trailing letter is rejected: the text reverts and the stored ratio stays 14.1.
            ratio.Text = "14.1a";
            Assert.Equal(("14.1", 14.1), (ratio.Text, SharedSettings.Current.FuelAFRatio));
        }

        [Fact]
        public void PermissionsButtonOpensTheAppsSettingsScreen()
        {
            var page = StartWizard();
            Click(page, "panelEULA", "welcome_Agree");
            Click(page, "panelAdapter", "welcome_Permissions");
            // The logged intent line is matched by its prefix only.
            Assert.Contains("[Android] StartActivity: Intent { act=android.settings.APPLICATION_DETAILS_SETTINGS", AppHost.Output);
        }

        [Fact]
        public void ChoosingAProfileMakesItCurrentAndOpensTheMainPage()
        {
            // Writes a profile with one custom PID into the local folder so that the selector
            // lists it under its Name value.
            File.WriteAllText(FileSystemHelper.GetLocalFilePath("Wizard.profile"),
                @"{ ""Name"": ""Wizard car"", ""PidCollection"": [ { ""Id"": 80001, ""Name"": ""Battery state of charge"", ""Command"": ""2201"" } ] }");
            // Without the purchase, the consent title appears in the output and the personalised
            // flag ends true; with the purchase, neither happens.
            foreach (bool purchased in new[] { false, true })
            {
                SharedSettings.Current.AdsProductPurchased = purchased;
                var page = StartWizard(null, "y");
                Click(page, "panelEULA", "welcome_Agree");
                Click(page, "panelAdapter", "welcome_Next");
                Click(page, "panelOptions", "welcome_Next");
                // The selector holds one ListView whose items are key/value pairs; rows are tapped
                // by the index of the shown value.
                var profiles = Descendants(AppHost.Find<ProfileSelectorV2>(page, "profileSelector")).OfType<ListView>().Single();
                var names = ((IEnumerable<KeyValuePair<string, string>>)profiles.ItemsSource).Select(x => x.Value).ToList();

                profiles.NotifyRowTapped(names.IndexOf("Wizard car"), null);

                AppHost.WaitUntil(() => App.GetCurrentPage() is SimpleMainPage);
                // Choosing the profile stores its file name and loads its PIDs into the live-data
                // collection.
                Assert.Equal("Wizard.profile", SharedSettings.Current.CustomPIDProfile);
                Assert.Contains(LiveDataPIDModel._PIDCollection, x => x.Name == "Battery state of charge");
                Assert.Equal(!purchased, SharedSettings.Current.GDPR_ShowPersonalyzed);
                Assert.Equal(!purchased, AppHost.Output.Contains(Translate.GetString("GDPR_Consent_Title")));
            }
            // Resets the purchase flag, which other tests share through SharedSettings.Current.
            SharedSettings.Current.AdsProductPurchased = false;
            CustomPIDViewModel.LoadProfile("");
        }

        [Fact]
        public void ClosingTheSelectorWithoutAChoiceGoesBackToTheOptions()
        {
            var page = OpenOptions();
            Click(page, "panelOptions", "welcome_Next");
            // Closing without a choice hides the selector and shows the options panel again.
            Click(page, "panelProfileSelector", "ios_Close");
            Assert.True(AppHost.Find<View>(page, "panelOptions").IsVisible);
            Assert.False(AppHost.Find<View>(page, "panelProfileSelector").IsVisible);
        }
    }
}
