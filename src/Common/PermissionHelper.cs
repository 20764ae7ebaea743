using CarScannerXamarinForms.PlatformAdapters;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Common
{
    public static class PermissionHelper
    {
        /// <summary>
        /// Opens the app's screen in the system settings, where its permissions are switched on.
        /// </summary>
        public static void OpenPermissionsSettings()
        {
            DependencyService.Get<IPlatformCommonService>().OpenPermissionsSettings();
        }
    }
}
