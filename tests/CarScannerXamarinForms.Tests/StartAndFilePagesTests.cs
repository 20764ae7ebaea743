/*
 * Covers the app's start-page choice and the Android file export and import pages, run through
 * AppHost with scripted answers to the dialogs it raises. The strings passed to Start are consumed
 * in order by the permission and settings prompts, so each outcome depends on how many prompts a
 * page raises and in what order. The file tests build folders under AppHost.ExternalStorage and
 * push a page. They wait for its FileList to fill, tap rows through the ListView, then check the
 * copied files, the page stack and the captured output.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Settings;
using Xamarin.Forms;
using Xunit;

namespace CarScannerXamarinForms.Tests
{
    public class StartAndFilePagesTests
    {
        [Fact]
        public void StartShowsTheWizardUntilTheFirstConnectionWasAttempted()
        {
            // With no connection attempted, Start shows the welcome wizard; once the flag is set
            // it opens the main page instead.
            SharedSettings.Current.FirstConnectionAttempted = false;
            AppHost.Start();
            Assert.IsType<WelcomePage1>(App.GetCurrentPage());

            SharedSettings.Current.FirstConnectionAttempted = true;
            AppHost.Start();
            Assert.IsType<SimpleMainPage>(App.GetCurrentPage());
        }

        [Fact]
        public void ExportCopiesTheFileIntoTheChosenSubfolder()
        {
            // The target is Exports/Trips under the emulated external storage, while the source
            // file lives in the app's local folder.
            string folder = Directory.CreateDirectory(Path.Combine(AppHost.ExternalStorage, "Exports", "Trips")).FullName;
            string source = FileSystemHelper.GetLocalFilePath("trip.csv");
            File.WriteAllText(source, "speed\n42\n");
            // Two "y" answers grant the prompts so the page can list storage.
            AppHost.Start("y", "y");
            var page = new AndroidFileExportPage(AndroidFileExportPage.DroidSaveFile, source);
            AppHost.Navigation.PushAsync(page);
            var list = AppHost.Find<ListView>(page, "lv");

            AppHost.WaitUntil(() => page.FileList.Any(x => x.Name == "Exports"));
            // At the storage root no ".." entry is listed; after entering a folder it appears
            // first, at index 0.
            Assert.DoesNotContain(page.FileList, x => x.Name == "..");
            // Rows are tapped by the index of the entry with a given name, so the test does not
            // depend on listing order.
            list.NotifyRowTapped(page.FileList.IndexOf(page.FileList.First(x => x.Name == "Exports")), null);
            Assert.Equal("..", page.FileList[0].Name);
            list.NotifyRowTapped(page.FileList.IndexOf(page.FileList.First(x => x.Name == "Trips")), null);
            // OK copies the source into the current folder (Trips here) under its own file name,
            // logs the destination path and leaves the page.
            AppHost.Find<Button>(page, "btnOK").SendClicked();

            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
            Assert.Equal("speed\n42\n", File.ReadAllText(Path.Combine(folder, "trip.csv")));
            Assert.Contains(Path.Combine(folder, "trip.csv"), AppHost.Output);
        }

        [Fact]
        public void ImportListsFilesWithTheExtensionAndHandsOnTheTappedOne()
        {
            string folder = Directory.CreateDirectory(Path.Combine(AppHost.ExternalStorage, "Profiles")).FullName;
            File.WriteAllText(Path.Combine(folder, "Car.profile"), "{}");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            Directory.CreateDirectory(Path.Combine(folder, "Old"));
            string imported = null;
            AppHost.Start("y", "y");
            // The callback receives the tapped path and a close action; here it copies the file
            // into the app's directory and closes the page itself.
            var page = new AndroidFileImportPage(".profile", (path, close) =>
            {
                imported = AndroidFileImportPage.CopyFileToAppDirectory(path);
                close();
            });
            AppHost.Navigation.PushAsync(page);
            AppHost.WaitUntil(() => page.FileList.Any(x => x.Name == "Profiles"));
            var list = AppHost.Find<ListView>(page, "lv");
            list.NotifyRowTapped(page.FileList.IndexOf(page.FileList.First(x => x.Name == "Profiles")), null);

            // Only "..", subfolders and files with the given extension are listed, so notes.txt is
            // filtered out; here the folder precedes the file.
            Assert.Equal(new[] { "..", "Old", "Car.profile" }, page.FileList.Select(x => x.Name));
            // Index 2 is Car.profile, per the listing just asserted.
            list.NotifyRowTapped(2, null);

            Assert.Equal(FileSystemHelper.GetLocalFilePath("Car.profile"), imported);
            Assert.Equal("{}", File.ReadAllText(imported));
            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
        }

        [Fact]
        public void DecliningFileAccessLeavesThePage()
        {
            // A single "n" declines the first prompt; the page closes with an empty list and never
            // logs "[Android] Allow".
            AppHost.Start("n");
            var page = new AndroidFileExportPage(AndroidFileExportPage.DroidSaveFile, "unused");
            AppHost.Navigation.PushAsync(page);

            AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
            Assert.Empty(page.FileList);
            Assert.DoesNotContain("[Android] Allow", AppHost.Output);
        }

        [Fact]
        public void AFolderThatCannotBeReadOrAFailedCopyIsShownAndThePageStays()
        {
            Directory.CreateDirectory(Path.Combine(AppHost.ExternalStorage, "Kept"));
            string gone = Path.Combine(AppHost.ExternalStorage, "Gone");
            AppHost.Start("y", "y");
            var export = new AndroidFileExportPage(AndroidFileExportPage.DroidSaveFile, FileSystemHelper.GetLocalFilePath("missing.csv"));
            var import = new AndroidFileImportPage(".profile", (path, close) => close());
            foreach (ContentPage page in new ContentPage[] { export, import })
            {
                // Gone is recreated on each pass because the previous pass deleted it; deleting it
                // after it is listed makes the tap fail to read it.
                Directory.CreateDirectory(gone);
                AppHost.Navigation.PushAsync(page);
                var files = page == export ? export.FileList : import.FileList;
                AppHost.WaitUntil(() => files.Any(x => x.Name == "Gone"));
                Directory.Delete(gone);
                AppHost.Find<ListView>(page, "lv").NotifyRowTapped(files.IndexOf(files.First(x => x.Name == "Gone")), null);
                // After the failed read the page still shows a listing that holds Kept.
                Assert.Contains(files, x => x.Name == "Kept");
            }
            // The export page never left its root folder.
            Assert.Equal(export.ROOT_PATH, export.CURRENT_FOLDER);

            // With the import page popped, OK on the export page tries to copy missing.csv, which
            // was never written, so the save fails.
            AppHost.Navigation.PopAsync();
            AppHost.Find<Button>(export, "btnOK").SendClicked();
            // Gives the asynchronous save attempt time to write its messages before the output is
            // checked.
            Thread.Sleep(200);
            Assert.Contains(Translate.GetString("droid_FileNotSaved"), AppHost.Output);
            Assert.DoesNotContain(Translate.GetString("droid_FileSavedTo"), AppHost.Output);
            // A failed save leaves the export page on the stack.
            Assert.Contains(export, AppHost.Navigation.NavigationStack);
        }

        [Fact]
        public void AccessRefusedForGoodOffersTheSettingsOnce()
        {
            foreach (Func<ContentPage> create in new Func<ContentPage>[] {
                () => new AndroidFileExportPage(AndroidFileExportPage.DroidSaveFile, "unused"),
                () => new AndroidFileImportPage(".profile", (path, close) => close()) })
            {
                // Asked and refused, asked and refused for good, the settings declined, then taken.
                AppHost.Start("y", "n", "y", "n", "n", "y", "y");
                var page = create();
                AppHost.Navigation.PushAsync(page);
                AppHost.WaitUntil(() => !AppHost.Navigation.NavigationStack.Contains(page));
                // Gives the settings intent time to be logged after the page has closed.
                Thread.Sleep(300);
                // Exactly one request for the app details settings screen must appear in the
                // output for each page type.
                Assert.Single(AppHost.Output.Split("APPLICATION_DETAILS_SETTINGS").Skip(1));
            }
        }
    }
}
