using Android.Views;

namespace CarScannerXamarinForms.Droid
{
    public class StatusBarImplementation : IStatusBar
    {
        /// <summary>
        /// Leaves full screen, so the system's status bar shows again.
        /// </summary>
        public void ShowStatusBar()
        {
            MainActivity.Instance.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }
    }
}
