// Stand-in for Mono.Android, the Android host: only the Android.* and Java.* members the app
// calls. Values come from this machine, from the app's AndroidManifest.xml (copied next to the
// program) and from the environment variables the README names. Prompts the Android system would
// show are printed, and their answers (y/n) read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Android
{
    /// <summary>The app's AndroidManifest.xml, read from the program's folder.</summary>
    internal static class AndroidManifest
    {
        static readonly XNamespace ns = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<XElement> root = new Lazy<XElement>(() =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")));

        public static string Package => (string)root.Value.Attribute("package");
        public static string VersionName => (string)root.Value.Attribute(ns + "versionName");
        public static int VersionCode => (int)root.Value.Attribute(ns + "versionCode");
        public static int TargetSdkVersion => (int)root.Value.Element("uses-sdk").Attribute(ns + "targetSdkVersion");
    }

    /// <summary>Asks the person at the console, as a system dialog would: y is yes; anything else, or the end of input, is no.</summary>
    internal static class HostConsole
    {
        public static bool Ask(string question)
        {
            Console.WriteLine(question + " [y/n]");
            string answer = Console.In.ReadLine();
            return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value) => values[key] = value;

        public override string ToString() => string.Join(", ", values.Select(x => x.Key + "=" + x.Value));
    }

    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        /// <summary>This machine's name.</summary>
        public static string Serial => System.Environment.MachineName;

        public static class VERSION
        {
            /// <summary>The API level the app targets, from its manifest.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidManifest.TargetSdkVersion;
        }
    }

    public interface IBinder
    {
    }

    public static class Environment
    {
        /// <summary>ANDROID_EXTERNAL_STORAGE, else a folder "sdcard" in the temp folder, created on first use.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(Path.GetFullPath(path));
            }
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The Android ID is the first 16 digits of this machine's /etc/machine-id.</summary>
            public static string GetString(Content.ContentResolver resolver, string name)
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                return name == AndroidId ? id.Substring(0, Math.Min(16, id.Length)) : null;
            }
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        readonly string action;
        Net.Uri data;

        public Intent(string action) { this.action = action; }

        public Intent SetData(Net.Uri uri)
        {
            data = uri;
            return this;
        }

        public override string ToString() => $"Intent {{ act={action} dat={data} }}";
    }

    public class ContentResolver
    {
    }

    public class Context
    {
        public const string InputMethodService = "input_method";

        public string PackageName => AndroidManifest.Package;

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name) =>
            name == InputMethodService ? new Views.InputMethods.InputMethodManager() : null;

        /// <summary>Prints the intent: this host has no other activities to open.</summary>
        public void StartActivity(Intent intent) => Console.WriteLine("[Android] StartActivity: " + intent);
    }
}

namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    /// <summary>Knows this app's package only, from its manifest.</summary>
    public class PackageManager
    {
        public class PackageInfoFlags
        {
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags();
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, 0);

        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { VersionName = AndroidManifest.VersionName, VersionCode = AndroidManifest.VersionCode };
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Views
{
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }

    public class View
    {
        public OS.IBinder WindowToken => null;

        public void ClearFocus()
        {
        }
    }

    /// <summary>Nothing is drawn here: there is no status bar to show or hide.</summary>
    public class Window
    {
        public View DecorView { get; } = new View();

        public void ClearFlags(WindowManagerFlags flags)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>No soft keyboard is ever shown here, so there is none to hide.</summary>
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        readonly HashSet<string> granted = new HashSet<string>();
        readonly Dictionary<string, int> denials = new Dictionary<string, int>();

        public Views.Window Window { get; } = new Views.Window();

        /// <summary>No view has the focus: nothing is drawn here.</summary>
        public Views.View CurrentFocus => null;

        public void FinishAndRemoveTask() => Console.WriteLine("[Android] FinishAndRemoveTask");

        /// <summary>Runs OnCreate, as Android does when it starts the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        public Permission CheckSelfPermission(string permission) =>
            granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>True after one refusal; after two, Android stops asking.</summary>
        public bool ShouldShowRequestPermissionRationale(string permission) =>
            denials.TryGetValue(permission, out int count) && count == 1;

        /// <summary>
        /// Shows the system prompt for each permission not yet held, unless it was refused twice.
        /// The activity pauses while the prompt is up; the results and the resume arrive later, as
        /// on Android.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            OnPause();
            var results = permissions.Select(permission =>
            {
                denials.TryGetValue(permission, out int count);
                if (granted.Contains(permission) || (count < 2 && HostConsole.Ask($"[Android] Allow {PackageName} {permission}?")))
                {
                    granted.Add(permission);
                    return Permission.Granted;
                }
                denials[permission] = count + 1;
                return Permission.Denied;
            }).ToArray();
            Task.Delay(100).ContinueWith(_ =>
            {
                OnRequestPermissionsResult(requestCode, permissions, results);
                OnResume();
            });
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Java.Lang
{
    public class Class
    {
        Class(string name) { Name = name; }

        public string Name { get; }

        public static Class FromType(Type type) => new Class(type.FullName);
    }

    public static class JavaSystem
    {
        public static void Exit(int status) => System.Environment.Exit(status);
    }
}

namespace Java.Util
{
    /// <summary>Holds the day of the month: C# lets no member of Date be named Date.</summary>
    public abstract class DateBase
    {
        protected readonly DateTime now = DateTime.Now;

        public int Date => now.Day;
    }

    /// <summary>The clock's local time, in java.util.Date's terms (years from 1900, months from 0).</summary>
    public class Date : DateBase
    {
        public int Year => now.Year - 1900;
        public int Month => now.Month - 1;
        public int Hours => now.Hour;
        public int Minutes => now.Minute;
        public int Seconds => now.Second;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }

        public string AbsolutePath { get; }
    }
}
