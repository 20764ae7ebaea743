/*
 * Lets the user browse folders on Android external storage, choose one as an export destination,
 * and copy a file into it. When the page first appears it checks storage permission: it asks the
 * user, issues a runtime request, or sends them to the app's settings screen, and lists the root's
 * subfolders only once permission is held. Tapping a folder lists its subfolders. OK hands the
 * chosen folder, the original file path and a page-closing action to the constructor's callback.
 * The static DroidSaveFile matches that callback's shape and closes the page only after a
 * successful copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarScannerXamarinForms.Common;

namespace CarScannerXamarinForms.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidFileExportPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor to the external storage directory; no parent entry is offered
        /// here, so browsing through parent entries cannot go above it.
        /// </summary>
        public string ROOT_PATH = "";
        /// <summary>
        /// Updated only after a folder's listing succeeds, so it still holds the last readable
        /// folder when a read throws.
        /// </summary>
        public string CURRENT_PATH = "";
        public string EXT = "";
        /// <summary>
        /// Stops Appearing from starting a second initialisation; InitAsync resets it when
        /// permission is missing so a later appearance retries.
        /// </summary>
        bool Initialized = false;
        bool PermissionRequested = false;

        /// <summary>
        /// Set before the directory read, so after a failed read it briefly names the unreadable
        /// folder until the fallback reload overwrites it; OK passes this value.
        /// </summary>
        public string CURRENT_FOLDER;

        string originalPath = "";

        public ObservableCollection<FileSystemElement> FileList { get; private set; } = new ObservableCollection<FileSystemElement>();



        /// <summary>
        /// Receives the chosen folder, the file to export and an action that pops this page.
        /// </summary>
        System.Action<string, string, System.Action> Callback;

        public AndroidFileExportPage(Action<string, string, Action> callback, string originalPath)
        {
            InitializeComponent();
            ROOT_PATH = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            CURRENT_PATH = ROOT_PATH;

            lv.ItemsSource = FileList;
            this.Callback = callback;
            this.originalPath = originalPath;
        }

        void Handle_SizeChanged(object sender, EventArgs e)
        {
            
        }

        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            if (!Initialized)
            {
                Initialized = true;
                // Not awaited, because InitAsync is async void.
                InitAsync();
            }
        }

        private async void InitAsync()
        {
            if (await CheckPermissions())
            {
                LoadFolder(ROOT_PATH);
            }
            else
            {
                // A runtime request was already issued and another can no longer be made, so the
                // settings route is offered instead.
                if (PermissionRequested && !CarScannerXamarinForms.Droid.MainActivity.Instance.CanRequestStoragePermission())
                {
                    await RequestPermissionUsingSettings();
                }
                Initialized = false;
            }

        }

        void LoadFolder(string path)
        {
            // Cleared before reading, so a failed read leaves the list empty and CURRENT_PATH
            // unchanged.
            FileList.Clear();
            var list = GetSubfolders(path);
            CURRENT_PATH = path;
            foreach (var element in list)
            {
                FileList.Add(element);
            }
            
        }

        List<FileSystemElement> GetSubfolders(string path)
        {
            var folders = new List<FileSystemElement>();
            CURRENT_FOLDER = path;
            labelPath.Text = path;

            // For example, /storage/emulated/0/Download gets a parent entry for
            // /storage/emulated/0.
            if (path != ROOT_PATH)
            {
                var parent = Path.GetDirectoryName(path);
                folders.Add(new FileSystemElement(parent, FileSystemElementType.Folder, isParent: true));
            }

            // Only directories are listed. Exceptions from this call propagate to lv_ItemTapped.
            foreach (var d in Directory.GetDirectories(path))
            {
                folders.Add(new FileSystemElement(d, FileSystemElementType.Folder));
            }
            
            
            return folders;
        }

        async System.Threading.Tasks.Task<bool> CheckPermissions()
        {
            // Refreshes the permission state before HasStoragePermission is read.
            CarScannerXamarinForms.Droid.MainActivity.Instance.CheckStoragePermision();

            if (CarScannerXamarinForms.Droid.MainActivity.HasStoragePermission)
            {
                return true;
            }
            else
            {
                if (CarScannerXamarinForms.Droid.MainActivity.Instance.CanRequestStoragePermission())
                {
                    if (await DisplayAlert(Translate.GetString("droid_FileSystemAccessTitle"), Translate.GetString("droid_FileSystemAccessText2"), Translate.GetString("ios_Yes"), Translate.GetString("ios_No")))
                    {
                        PermissionRequested = true;
                        CarScannerXamarinForms.Droid.MainActivity.Instance.RequestStoragePermission();
                    }
                    else
                    {
                        // Declining leaves the page entirely.
                        await Navigation.PopAsync();
                        return false;
                    }
                }
                else
                {
                    // The settings prompt is shown here, so InitAsync does not show it again.
                    PermissionRequested = false;
                    await RequestPermissionUsingSettings();
                }
            }


            // Reached after a request or the settings prompt, so InitAsync does not list folders
            // on this pass.
            return false;
        }

        async System.Threading.Tasks.Task RequestPermissionUsingSettings()
        {
            if (await DisplayAlert(Translate.GetString("droid_FileSystemAccessTitle"), Translate.GetString("droid_FileSystemAccessText"), Translate.GetString("ios_Yes"), Translate.GetString("ios_No")))
            {
                // Opens this package's details screen in system settings and pops the page. If the
                // user declines, the page stays with an empty list until it appears again.
                Android.Content.Intent intent = new Android.Content.Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
                Android.Net.Uri uri = Android.Net.Uri.FromParts("package", CarScannerXamarinForms.Droid.MainActivity.Instance.PackageName, null);
                intent.SetData(uri);
                CarScannerXamarinForms.Droid.MainActivity.Instance.StartActivity(intent);
                await Navigation.PopAsync();
            }
        }



        async void lv_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var element = e.Item as FileSystemElement;
            // The parent entry is also a folder, so tapping it moves up one level.
            if (element.ElementType == FileSystemElementType.Folder)
            {
                try
                {
                    LoadFolder(element.Path);
                }
                catch (Exception ex)
                {
                    // A folder that cannot be read: the one shown before is listed again.
                    LoadFolder(CURRENT_PATH);
                    await DisplayAlert(element.Name, ex.Message, "OK");
                }
            }
        }

        void BtnOK_Clicked(object sender, EventArgs e)
        {
            // The pop is left to the callback, so the page stays open if the callback never
            // invokes it.
            Callback(CURRENT_FOLDER, originalPath, () =>
            {
                Navigation.PopAsync();
            });
        }

        public static async void DroidSaveFile(string destination_folder, string originalPath, System.Action callback)
        {
            string filename = System.IO.Path.GetFileName(originalPath);
            // Keeps the source file name; for example, log.csv copied into
            // /storage/emulated/0/Download becomes /storage/emulated/0/Download/log.csv, and
            // FileMode.Create overwrites any existing file.
            string dest_path = System.IO.Path.Combine(destination_folder, filename);
            try
            {
                using (Stream in_stream = File.OpenRead(originalPath))
                {
                    using (Stream out_stream = File.Open(dest_path, FileMode.Create))
                    {
                        await in_stream.CopyToAsync(out_stream);
                        await out_stream.FlushAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown instead of the confirmation, and the page stays open.
                await App.GetCurrentPage().DisplayAlert(Translate.GetString("droid_FileNotSaved"), ex.Message, "OK");
                return;
            }
            await App.GetCurrentPage().DisplayAlert(Translate.GetString("droid_FileSavedTo"), dest_path, "OK");
            // Reached only after the copy and the confirmation succeed.
            callback();
        }
    }
}
