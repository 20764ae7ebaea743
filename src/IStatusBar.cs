/*
 * Lets the shared code show the status bar again through the platform's implementation.
 */
namespace CarScannerXamarinForms
{
    public interface IStatusBar
    {
        void ShowStatusBar();
    }
}
