/*
 * Drives the PID selector pages as a user would and checks how PID requests are queued. Open
 * starts the app, loads the empty custom profile, then binds and pushes the page. Taps and clicks
 * go in through NotifyItemTapped and SendClicked, and a test that closes the page waits until the
 * page leaves the navigation stack. The sort tests depend on
 * SharedSettings.Current.PIDSortingMode, which all pages and tests share, so each sets it before
 * opening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Dashboard;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using Modes = CarScannerXamarinForms.Settings.SharedSettings.PIDSortingModes;

namespace CarScannerXamarinForms.Tests
{
    public class PIDSelectorTests
    {
        /// <summary>
        /// Single fails the test if no standard PID has the short name, or if more than one does.
        /// </summary>
        static PID Standard(string shortName) => LiveDataPIDModel._PIDCollection.Single(x => x.ShortName == shortName);

        /// <summary>
        /// Index 1 is the sort button, and index 0 is the button whose click the cancel test
        /// checks.
        /// </summary>
        static LinkButton TitleButton(Page page, bool sort) =>
            AppHost.Find<Grid>(page, "gridButtons").Children.OfType<LinkButton>().ElementAt(sort ? 1 : 0);

        static void Search(Page page, string text, int expectedCount)
        {
            AppHost.Find<Entry>(page, "searchBar").Text = text;
            // The collection is read once and each poll re-counts it, so the wait sees the
            // filtering only if the page updates this same collection.
            var shown = (IEnumerable<PID>)AppHost.Find<SfListView>(page, "lvPids").ItemsSource;
            AppHost.WaitUntil(() => shown.Count() == expectedCount);
        }

        static T Open<T>(Func<T> create, object bindingContext) where T : Page
        {
            AppHost.Start();
            // The empty profile leaves only the standard PIDs, which is why the first test expects
            // the full standard count.
            CustomPIDViewModel.LoadProfile("");
            var page = create();
            page.BindingContext = bindingContext;
            AppHost.Navigation.PushAsync(page);
            return page;
        }

        [Fact]
        public void PIDSelectorPageSearchesSelectsAndShowsTheAnnotation()
        {
            var model = new LiveDataPIDModel();
            var page = Open(() => new PIDSelectorPage(), model);
            Assert.Equal(LiveDataPIDModel._PIDCollection.Count, page.FilteredPids.Count);

            // Upper case and two words still match exactly one PID, Coolant.
            Search(page, "COOLANT temp", 1);
            var coolant = page.FilteredPids.Single();
            Assert.Equal("Coolant", coolant.ShortName);

            // Builds one row from the item template by hand, binds it to Coolant and clicks its
            // one LinkButton. The annotation then shows as an alert, which is printed into the
            // captured output.
            var cell = (ViewCell)AppHost.Find<SfListView>(page, "lvPids").ItemTemplate.CreateContent();
            cell.BindingContext = coolant;
            ((Grid)cell.View).Children.OfType<LinkButton>().Single().SendClicked();
            Assert.Contains(coolant.GetAnnotation(), AppHost.Output);

            // Tapping selects the PID on the model and closes the page, which may leave the stack
            // later, hence the wait.
            AppHost.Find<SfListView>(page, "lvPids").NotifyItemTapped(coolant);
            Assert.Same(coolant, model.SelectedPID);
            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
        }

        [Fact]
        public void DashboardSelectorSetsUpTheTileAndQueuesItsRequest()
        {
            var item = new DashboardItem();
            var page = Open(() => new PIDSelectorForDashboardItemPage(false), item);

            // There are two matches, RPM and Speed, so the search looks beyond the short name.
            Search(page, "speed", 2);
            Assert.Equal(new[] { "RPM", "Speed" }, page.FilteredPids.Select(x => x.ShortName).OrderBy(x => x));
            AppHost.Find<SfListView>(page, "lvPids").NotifyItemTapped(Standard("Speed"));

            // Speed is PID 13 (0x0D), which is why its queued request is mode 01 with PID 0D,
            // "010D", and its range is 0 to 255.
            Assert.Equal((13, 0d, 255d, "Speed"), (item.PID_Id, item.Minimum, item.Maximum, item.CustomName));
            Assert.Same(Standard("Speed"), item.Model.SelectedPID);
            Assert.Contains(App.OBDReader.RequestQueue, x => x.Command == "010D");
            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
        }

        [Fact]
        public void PIDSelectorPageSortCycles()
        {
            SharedSettings.Current.PIDSortingMode = Modes.None;
            var page = Open(() => new PIDSelectorPage(), new LiveDataPIDModel());
            var modes = new List<Modes>();
            for (int i = 0; i < 4; i++)
            {
                TitleButton(page, sort: true).SendClicked();
                modes.Add(SharedSettings.Current.PIDSortingMode);
                if (i == 0)
                    Assert.Equal(page.FilteredPids.Select(x => x.Name).OrderBy(x => x), page.FilteredPids.Select(x => x.Name));
                if (i == 2)
                    Assert.Equal(page.FilteredPids.Select(x => x.Id).OrderBy(x => x), page.FilteredPids.Select(x => x.Id));
            }

            // Starting from None, the clicks give NameAsc, NameDesc, Id and then NameAsc again.
            // After the first click the names are ascending, and after the third the ids are.
            Assert.Equal(new[] { Modes.NameAsc, Modes.NameDesc, Modes.Id, Modes.NameAsc }, modes);
        }

        [Fact]
        public void DashboardSelectorSortCyclesFromNoneAndId()
        {
            SharedSettings.Current.PIDSortingMode = Modes.None;
            var page = Open(() => new PIDSelectorForDashboardItemPage(false), new DashboardItem());
            TitleButton(page, sort: true).SendClicked();
            Assert.Equal(Modes.NameAsc, SharedSettings.Current.PIDSortingMode);

            // The mode changes without reopening the page, so the button reads the setting when
            // clicked. From Id, the cycle goes NameAsc, NameDesc, Id.
            SharedSettings.Current.PIDSortingMode = Modes.Id;
            var modes = new List<Modes>();
            for (int i = 0; i < 3; i++)
            {
                TitleButton(page, sort: true).SendClicked();
                modes.Add(SharedSettings.Current.PIDSortingMode);
                if (i == 1)
                    Assert.Equal(page.FilteredPids.Select(x => x.Name).OrderByDescending(x => x), page.FilteredPids.Select(x => x.Name));
            }

            Assert.Equal(new[] { Modes.NameAsc, Modes.NameDesc, Modes.Id }, modes);
        }

        [Fact]
        public void DashboardSelectorSplitsSensorsFromActions()
        {
            AppHost.Start();
            // Writes a custom profile into the app's local storage, with one sensor PID, 70001,
            // and one action, 70002, marked IsAction.
            File.WriteAllText(FileSystemHelper.GetLocalFilePath("Split.profile"), @"{ ""Name"": ""Split"", ""PidCollection"": [
                { ""Id"": 70001, ""Name"": ""Gearbox oil temperature"", ""ShortName"": ""ATF"", ""Command"": ""2101"" },
                { ""Id"": 70002, ""Name"": ""Reset service interval"", ""ShortName"": ""Service"", ""Command"": ""3B01"", ""IsAction"": true } ] }");
            CustomPIDViewModel.LoadProfile("Split.profile");

            // The constructor argument picks actions (true) or sensors (false). The action list
            // begins with PID.Empty, and the sensor list mixes profile and standard PIDs.
            var sensors = new PIDSelectorForDashboardItemPage(false).FilteredPids;
            var actions = new PIDSelectorForDashboardItemPage(true).FilteredPids;

            Assert.Equal(new[] { PID.Empty.Name, "Reset service interval" }, actions.Select(x => x.Name));
            Assert.Contains(sensors, x => x.ShortName == "ATF");
            Assert.Contains(sensors, x => x.ShortName == "RPM");
            Assert.DoesNotContain(sensors, x => x.ShortName == "Service");
            // Goes back to the empty profile so later tests see only the standard PIDs.
            CustomPIDViewModel.LoadProfile("");
        }

        [Fact]
        public void CancelAndBackRestoreTheSelectionTheyOpenedWith()
        {
            var model = new LiveDataPIDModel { SelectedPID = Standard("RPM") };
            var page = Open(() => new PIDSelectorPage(), model);
            model.SelectedPID = Standard("Speed");
            // True means the page handled the back press, and it puts back RPM, the PID selected
            // when it opened.
            Assert.True(page.SendBackButtonPressed());
            Assert.Same(Standard("RPM"), model.SelectedPID);
            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));

            // Reopened on the same model, the page again takes RPM as its opening selection, and
            // the first title button restores it as back does.
            var again = new PIDSelectorPage { BindingContext = model };
            AppHost.Navigation.PushAsync(again);
            model.SelectedPID = Standard("Fuel");
            TitleButton(again, sort: false).SendClicked();
            Assert.Same(Standard("RPM"), model.SelectedPID);
        }

        [Fact]
        public void RequestsAreQueuedOnce()
        {
            var requests = new List<OBDRequest>();
            LiveDataPIDModel.GetRequests(PID.Empty, requests);
            LiveDataPIDModel.GetRequests(Standard("MAF"), requests);
            LiveDataPIDModel.GetRequests(Standard("MAF"), requests);
            // PID.Empty adds no request and the second MAF call adds none, which leaves one "0110"
            // (mode 01, PID 0x10).
            Assert.Equal(new[] { "0110" }, requests.Select(x => x.Command));

            // Queuing the same command twice leaves it only once in the shared reader's queue.
            App.OBDReader.AddRequestToQueue(new OBDRequest("0142"));
            App.OBDReader.AddRequestToQueue(new OBDRequest("0142"));
            Assert.Single(App.OBDReader.RequestQueue, x => x.Command == "0142");
        }
    }
}
