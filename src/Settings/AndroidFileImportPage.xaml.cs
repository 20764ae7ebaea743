/*
 * Lists the folders and files under the device's external storage root so the user can pick a file
 * with a given extension, then passes its path to a callback. On the first Appearing, InitAsync
 * asks CheckPermissions for storage access. That may mean a runtime request or a trip to the app's
 * settings screen, and the root is listed only once access is held. Tapping a folder lists it
 * through LoadFolder, which keeps FileList and CURRENT_PATH in step. Tapping a file invokes the
 * callback with an action that closes the page.
 */
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.Droid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CarScannerXamarinForms.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidFileImportPage : ContentPage
    {
        /// <summary>
        /// Set on the first Appearing so that later Appearing events do not run setup again.
        /// </summary>
        bool Initialized;
        /// <summary>
        /// True only after the user accepted the runtime request in CheckPermissions; InitAsync
        /// reads it to decide whether a refusal needs the settings route.
        /// </summary>
        bool PermissionRequested;
        /// <summary>
        /// Receives the chosen file's path and an action that pops this page.
        /// </summary>
        System.Action<string, Action> Callback;

        public string ROOT_PATH = "";
        public string CURRENT_PATH = "";

        /// <summary>
        /// Compared with the end of each file's lowercased extension, so it must be lowercase to
        /// match; an empty value lets every file through.
        /// </summary>
        public string EXT = "";

        public ObservableCollection<FileSystemElement> FileList { get; private set; } = new ObservableCollection<FileSystemElement>();
        
        public AndroidFileImportPage(string ext, Action <string, Action> callback)
        {
            InitializeComponent();

            // Also the upper limit of navigation, because GetFilesAndSubfolders adds no parent
            // entry for this path.
            ROOT_PATH = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            CURRENT_PATH = ROOT_PATH;

            

            lv.ItemsSource = FileList;
            EXT = ext;
            Callback = callback;
        }
        
        void Handle_SizeChanged(object sender, EventArgs e)
        {


        }

        async void ContentPage_Appearing(System.Object sender, System.EventArgs e)
        {
            if (Initialized)
                return;

            Initialized = true;

            InitAsync();
        }

        async void InitAsync()
        {
            if (await CheckPermissions())
            {
                LoadFolder(ROOT_PATH);
                return;
            }

            // Only after a request was made from this page: the settings prompt is shown only when
            // the runtime dialog can no longer be offered.
            if (PermissionRequested && !MainActivity.Instance.CanRequestStoragePermission())
            {
                await RequestPermissionUsingSettings();
            }

            // Reached whenever access is missing, so the next Appearing, for instance after the
            // permission dialog or settings screen closes, runs the check again.
            Initialized = false;
        }

        async System.Threading.Tasks.Task RequestPermissionUsingSettings()
        {
            if (await DisplayAlert(Translate.GetString("droid_FileSystemAccessTitle"), Translate.GetString("droid_FileSystemAccessText"), Translate.GetString("ios_Yes"), Translate.GetString("ios_No")))
            {
                var appPermissionSettingsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                var uri = Android.Net.Uri.FromParts("package", MainActivity.Instance.PackageName, null);
                appPermissionSettingsIntent.SetData(uri);
                MainActivity.Instance.StartActivity(appPermissionSettingsIntent);

                // Pops the picker once the app's settings screen is opened; declining leaves the
                // page open with nothing listed.
                await Navigation.PopAsync();
            }
        }

        void LoadFolder(string path)
        {
            FileList.Clear();
            var elements = GetFilesAndSubfolders(path);
            
            // CURRENT_PATH is updated only after the listing succeeds. If the folder cannot be
            // read, the exception leaves it at the previous folder, which the tap handler lists
            // again.
            CURRENT_PATH = path;

            foreach (var element in elements)
                FileList.Add(element);
        }

        List<FileSystemElement> GetFilesAndSubfolders(string path)
        {
            List<FileSystemElement> ret = new List<FileSystemElement>();

            // A plain string comparison with the root. Every other folder gets a leading parent
            // entry marked with true, e.g. /storage/emulated/0/Download yields
            // /storage/emulated/0.
            if (path != ROOT_PATH)
            {
                string parantFolderPath = Path.GetDirectoryName(path);
                ret.Add(new FileSystemElement(parantFolderPath, FileSystemElementType.Folder, true));
            }

            foreach (string dir in Directory.GetDirectories(path))
            {
                ret.Add(new FileSystemElement(dir, FileSystemElementType.Folder, false));
            }

            foreach (string file in Directory.GetFiles(path))
            {
                string fileExt = Path.GetExtension(file);
                // Path.GetExtension returns an empty string, not null, for a file without an
                // extension, so such files pass only when EXT is empty.
                if (fileExt == null)
                    continue;

                fileExt = fileExt.ToLowerInvariant();

                // E.g. with EXT "txt", "Log.TXT" gives ".txt", which ends with "txt" and is kept.
                if (!fileExt.EndsWith(EXT))
                    continue;

                ret.Add(new FileSystemElement(file, FileSystemElementType.File, false));
            }

            return ret;
        }

        /// <summary>
        /// Returns true only when access is already held. After starting the runtime request it
        /// returns false, so the folder is listed on a later Appearing.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CheckPermissions()
        {
            MainActivity.Instance.CheckStoragePermision();

            if (MainActivity.HasStoragePermission)
            {
                return true;
            }

            if (MainActivity.Instance.CanRequestStoragePermission())
            {
                bool request = await DisplayAlert(Translate.GetString("droid_FileSystemAccessTitle"), Translate.GetString("droid_FileSystemAccessText2"), Translate.GetString("ios_Yes"), Translate.GetString("ios_No"));

                if (request)
                {
                    PermissionRequested = true;
                    MainActivity.Instance.RequestStoragePermission();
                }
                else
                {
                    // Declining the request closes the picker.
                    await Navigation.PopAsync();
                    return false;
                }
            }
            else
            {
                // The settings prompt is shown here, so InitAsync does not show it again.
                PermissionRequested = false;
                bool setPermissions = await DisplayAlert(Translate.GetString("droid_FileSystemAccessTitle"), Translate.GetString("droid_FileSystemAccessText"), Translate.GetString("ios_Yes"), Translate.GetString("ios_No"));
                if (setPermissions)
                {
                    var appPermissionSettingsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                    var uri = Android.Net.Uri.FromParts("package", MainActivity.Instance.PackageName, null);
                    appPermissionSettingsIntent.SetData(uri);
                    MainActivity.Instance.StartActivity(appPermissionSettingsIntent);

                    await Navigation.PopAsync();
                }
            }

            return false;
        }

        async void lv_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            FileSystemElement element = e.Item as FileSystemElement;
            // This assumes every tapped item is a FileSystemElement, since element is used without
            // a null check.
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
            else
            {
                // The page stays open until the supplied action is invoked.
                Callback.Invoke(element.Path, () => { Navigation.PopAsync(); });
                
            }
        }

        public static string CopyFileToAppDirectory(string in_file)
        {
            string newFileName = Path.GetFileName(in_file);
            string local_path = FileSystemHelper.GetLocalFilePath(newFileName);

            // File.Copy without the overwrite flag throws IOException if a file with that name
            // already exists in the app directory.
            System.IO.File.Copy(in_file, local_path);
            return local_path;
        }
    }
}
