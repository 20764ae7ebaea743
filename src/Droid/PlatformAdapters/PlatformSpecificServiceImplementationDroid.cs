/*
 * Adapts Android window, locale, storage, permission and Bluetooth features for shared code,
 * mostly by forwarding to MainActivity, AndroidHelper, FileMigrator, PowerHacks and
 * Xamarin.Essentials Permissions. Window members cast MainActivity.Instance to an Activity and act
 * on its Window. Some of them guard against a missing activity or window with null-conditional
 * calls or a fallback value. The status-bar members and Window_NavigationBarColor dereference it
 * directly, so they need the activity to exist first. The class holds no fields, so each call
 * reads the current platform state.
 */
using Android.OS;
using System;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.Widget;
using Android.Runtime;
using Android.Net;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using CarScannerXamarinForms.PlatformAdapters;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Environment = Android.OS.Environment;
using Android.Provider;

namespace CarScannerXamarinForms.Droid.PlatformAdapters
{
    class PlatformSpecificServiceImplementationDroid : IPlatformSpecificServiceDroid
    {

        /// <summary>
        /// Falls back to opaque black as an ARGB int when no activity or window is available, so it
        /// can be read before MainActivity is created.
        /// </summary>
        public int NavigationBarColor => MainActivity.Instance != null && ((Android.App.Activity)MainActivity.Instance).Window != null ? ((Android.App.Activity)MainActivity.Instance).Window.NavigationBarColor : Android.Graphics.Color.Black.ToArgb();

        public string GetExternalStoragePath
        {
            get
            {
                // Passing null asks for the root of the app-specific external files directory.
                var path = AndroidHelper.GetContext().GetExternalFilesDir(null);
                
                // When no external directory is available, the shared local storage path is used
                // instead.
                if(path == null)
                {
                    return CarScannerXamarinForms.Common.FileSystemHelper.LocalStoragePath;
                }

                // The state is checked for this directory, and any value other than mounted, such
                // as a removed or read-only medium, makes the property return null.
                if (global::Android.OS.Environment.GetExternalStorageState(path) != "mounted")
                {
                    return null;
                }

                if (global::Android.OS.Environment.GetExternalStorageState(path) != "mounted")
                {
                    return null;
                }
                else
                {
                    return path.AbsolutePath;
                }
            }
        }
        /// <summary>
        /// Matches the state string compared against in GetExternalStoragePath.
        /// </summary>
        public string Android_OS_Environment_MediaMounted => "mounted";

        public string Android_OS_Environment_ExternalStorageState => Environment.ExternalStorageState;

        public int Window_NavigationBarColor => ((Android.App.Activity)MainActivity.Instance).Window.NavigationBarColor;

        public string Resources_Configuration_Locale_Country
        {
            get
            {
                // API 24 introduced a locale list whose first entry is the primary locale, while
                // older releases expose a single Locale.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                {
                    return AndroidHelper.GetContext().Resources.Configuration.Locales.Get(0).Country;
                }
                else
                {
                    return AndroidHelper.GetContext().Resources.Configuration.Locale.Country;
                }
            }
        }

        public bool HasLocationPermission => MainActivity.HasLocationPermission;

        public int Window_StatusBarColor => ((Android.App.Activity)MainActivity.Instance).Window.StatusBarColor;

        public bool HasStoragePermission => MainActivity.HasStoragePermission;

        public bool HasBluetoothPermission => MainActivity.HasBluetoothPermission;

        public void Window_SetNavigationBarColor(Xamarin.Forms.Color xfcolor)
        {
            // ToAndroid converts the Forms color to an Android color, and the call is skipped if
            // the activity or its window is null.
            global::Android.Graphics.Color androidColor = xfcolor.ToAndroid();
            ((Android.App.Activity)MainActivity.Instance)?.Window?.SetNavigationBarColor(androidColor);
        }

        public Task AndroidHelper_RequestBluetoothPowerOn()
        {
            return AndroidHelper.RequestBluetoothPowerOn();
        }

        public void AndroidHelper_StartService()
        {
            AndroidHelper.StartService();
        }

        public void AndroidHelper_StopService()
        {
            AndroidHelper.StopService();
        }

        public void FileMigrator_MigrateBackups(IProgress<string> progress)
        {
            FileMigrator.MigrateBackups(progress);
        }

        /// <summary>
        /// Checks the status without prompting the user, while
        /// RequestBluetoothPermissionAndroid12Async below shows the prompt.
        /// </summary>
        public Task<PermissionStatus> GetBluetoothStatusAndroid12Async()
        {
            return Permissions.CheckStatusAsync<Common.Android12BTPermission>();
        }

        public System.Net.Http.HttpMessageHandler GetNewDroid_http_BypassSslValidationClientHandler()
        {
            return new CarScannerXamarinForms.Droid.http.BypassSslValidationClientHandler();
        }

        public void KillApp()
        {
            // Ends this process at once without finishing the activity, unlike QuitApp in the
            // common service.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void Log_Debug(string tag, string message)
        {
            Android.Util.Log.Debug(tag, message);
        }

        public Task<PermissionStatus> RequestBluetoothPermissionAndroid12Async()
        {
            return Permissions.RequestAsync<Common.Android12BTPermission>();
        }

        public void SetNavigationBarColor(Xamarin.Forms.Color forms_color)
        {
            // This overload converts through System.Drawing.Color with Xamarin.Essentials, and any
            // exception from setting the color is ignored.
            global::Android.Graphics.Color a_color = ((System.Drawing.Color)forms_color).ToPlatformColor();
            try
            {
                ((Activity)MainActivity.Instance)?.Window?.SetNavigationBarColor(a_color);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// The int is read as a packed ARGB value, the same form NavigationBarColor returns.
        /// </summary>
        public void SetNavigationBarColor(int icolor)
        {
            try
            {
                ((Activity)MainActivity.Instance)?.Window?.SetNavigationBarColor(new global::Android.Graphics.Color(icolor));
            }
            catch (Exception e) { }
        }

        public bool PowerHacks_CanShowPowerManagerActivity()
        {
            return PowerHacks.CanShowPowerManagerActivity();
        }

        public void PowerHacks_LaunchPowerManagerActivity()
        {
            PowerHacks.LaunchPowerManagerActivity();
        }

        public void FileMigrator_MigrateRecords(IProgress<string> progress)
        {
            FileMigrator.MigrateRecords(progress);
        }

        public Task AndroidHelper_RequestBluetoothPowerOff()
        {
            return AndroidHelper.RequestBluetoothPowerOff();
        }

        /// <summary>
        /// The Fullscreen window flag hides the status bar, and Window_SetFullscreenOff clears the
        /// same flag.
        /// </summary>
        public void Window_SetFullscreenOn()
        {
            ((Activity)MainActivity.Instance)?.Window?.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);
        }

        public void Window_SetFullscreenOff()
        {
            ((Activity)MainActivity.Instance)?.Window?.ClearFlags(Android.Views.WindowManagerFlags.Fullscreen);
        }

        public void Window_SetStatusBarColor(Xamarin.Forms.Color xfcolor)
        {
            ((Android.App.Activity)MainActivity.Instance).Window.SetStatusBarColor(xfcolor.ToAndroid());
        }

        /// <summary>
        /// Unlike the navigation-bar setters, this has no null check, so it throws if
        /// MainActivity.Instance or its window is null.
        /// </summary>
        public void Window_SetStatusBarColor(int icolor)
        {
            ((Android.App.Activity)MainActivity.Instance).Window.SetStatusBarColor(new global::Android.Graphics.Color(icolor));
        }

        public void CheckLocationPermission()
        {
            MainActivity.Instance.CheckLocationPermission();
        }
    }

}
