using System.Linq;
using Android;
using Android.Content.PM;
using Android.OS;
using CarScannerXamarinForms.Droid.PlatformAdapters;
using CarScannerXamarinForms.PlatformAdapters;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Droid
{
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        const int StoragePermissionRequestCode = 1;

        public static MainActivity Instance { get; private set; }

        public static bool HasStoragePermission { get; private set; }

        bool storagePermissionRequested;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Instance = this;
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            DependencyService.Register<IPlatformCommonService, PlatformCommonServiceImplementationDroid>();
            LoadApplication(new App());
        }

        public void CheckStoragePermision()
        {
            HasStoragePermission = CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted;
        }

        /// <summary>
        /// False once the system no longer shows the prompt: it was asked and refused for good.
        /// </summary>
        public bool CanRequestStoragePermission()
        {
            string permission = Manifest.Permission.WriteExternalStorage;
            return !storagePermissionRequested || CheckSelfPermission(permission) == Permission.Granted || ShouldShowRequestPermissionRationale(permission);
        }

        public void RequestStoragePermission()
        {
            storagePermissionRequested = true;
            RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage }, StoragePermissionRequestCode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == StoragePermissionRequestCode)
                HasStoragePermission = grantResults.All(x => x == Permission.Granted);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
