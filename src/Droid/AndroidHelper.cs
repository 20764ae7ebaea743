using Android.Content;

namespace CarScannerXamarinForms.Droid
{
    public static class AndroidHelper
    {
        /// <summary>
        /// The running activity, else the application's context.
        /// </summary>
        public static Context GetContext()
        {
            return MainActivity.Instance ?? Android.App.Application.Context;
        }
    }
}
