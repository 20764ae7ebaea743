/*
 * Implements the shared platform-service contract on Android by reading package, device and clock
 * data from the application context and by sending UI work to the current activity. It keeps no
 * state of its own: every member calls into Android, MainActivity, AndroidHelper or the sound
 * plugin each time it is used. The version and build properties both branch on
 * IsVersionEqualsOrHigher. The GetNew methods return a fresh object on every call, while
 * SoundManager hands back the plugin's shared instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Java.Util;

namespace CarScannerXamarinForms.Droid.PlatformAdapters
{
    public class PlatformCommonServiceImplementationDroid : CarScannerXamarinForms.PlatformAdapters.IPlatformCommonService
    {
        public string AppVersion
        {
            get
            {
                // API 33 added the PackageInfoFlags overload of GetPackageInfo, and older devices
                // only have the int-flags overload, so each branch calls the one its platform
                // supports with no extra flags.
                if (IsVersionEqualsOrHigher(33, 0))
                {
                    var context = Android.App.Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, (Android.Content.PM.PackageManager.PackageInfoFlags.Of(0))).VersionName;
                }
                else
                {
                    var context = Android.App.Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
            }
        }

        public string AppBuild
        {
            get
            {
                if (IsVersionEqualsOrHigher(33,0))
                {
                    var context = Android.App.Application.Context;
                    // VersionCode is the integer build number, turned into text so the contract
                    // can return it as a string.
                    return context.PackageManager.GetPackageInfo(context.PackageName, (Android.Content.PM.PackageManager.PackageInfoFlags.Of(0))).VersionCode.ToString();
                }
                else
                {
                    var context = Android.App.Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString();
                }
            }
        }

        public string DeviceID
        {
            get
            {
                // Both parts start empty, so a failure in either lookup leaves only the other, and
                // if both throw the result is empty.
                var x = "";
                try
                {
                    x = CarScannerXamarinForms.Droid.DeviceID.GetSerialField();
                }
                catch (Exception ex)
                {
                }

                var y = "";
                try
                {
                    var context = Android.App.Application.Context;
                    y = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                }
                catch
                {
                }

                // The Android ID is placed before the serial, so swapping them would give a
                // different identifier for the same device.
                return y + x;
            }
        }

        public bool IsVersionEqualsOrHigher(int major, int minor)
        {
            // Compares the device API level with major, so major 33 returns true on API 33 or 34
            // and false on API 32.
            if ((int)Android.OS.Build.VERSION.SdkInt >= major)
            {
                return true;
            }
            else
            { 
                return false;
            }
        }

        public void HideKeyboard()
        {
            // Posted to the main thread because input-method and view calls must run there, so the
            // method returns before the keyboard is hidden.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var context = AndroidHelper.GetContext();
                    var inputMethodManager = context.GetSystemService(Context.InputMethodService) as
                        Android.Views.InputMethods.InputMethodManager;
                    if (inputMethodManager != null && context is Android.App.Activity)
                    {
                        var activity = context as Android.App.Activity;
                        // WindowToken is null when no view has focus, and the hide call is still
                        // made with it.
                        var token = activity.CurrentFocus?.WindowToken;
                        inputMethodManager.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);
                        try
                        {
                            // Removes focus from whatever view in the window still holds it.
                            activity.Window.DecorView.ClearFocus();
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        public void OpenPermissionsSettings()
        {
            try
            {
                // Opens the system app-details page for this package, addressed with a package
                // URI; any failure, such as a null context throwing on PackageName, is swallowed,
                // so the caller gets no error.
                Intent intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
                var context = AndroidHelper.GetContext();
                var uri = Android.Net.Uri.FromParts("package", context.PackageName, null);
                intent.SetData(uri);
                context?.StartActivity(intent);
            }
            catch { }
        }

        public DateTime PlatformNowDateTime
        {
            get
            {
                var today = new Java.Util.Date();

                // java.util.Date counts years from 1900 and months from 0, so both are shifted to
                // DateTime's form, and a month value of 0 becomes 1; milliseconds are dropped and
                // the Kind stays Unspecified.
                return new DateTime(today.Year + 1900, today.Month + 1, today.Date, today.Hours,today.Minutes, today.Seconds);
            }
        }

        public string[] GetAvailableSounds()
        {
            return Sounds.FormsPlugin.Android.CrossSoundManager.GetAvailableSounds();
        }

        public void QuitApp()
        {
            // The activity is finished and removed from recents before the process exits with
            // status 0.
            MainActivity.Instance.FinishAndRemoveTask();
            Java.Lang.JavaSystem.Exit(0);
        }

        public CarScannerXamarinForms.Bluetooth2.IBluetooth2Manager GetNewBluetooth2Manager()
        {
            return new Common.AndroidBluetooth2Manager();
        }

        public Sounds.FormsPlugin.Abstractions.ISoundManager SoundManager
        {
            get
            {
                return Sounds.FormsPlugin.Android.CrossSoundManager.Current;
            }
        }

        public ICustomInAppManager GetNewInAppManagerInstance()
        {
            return new CarScannerXamarinForms.InApp.PluginInAppManagerV2GooglePlay();
        }
    }
}
