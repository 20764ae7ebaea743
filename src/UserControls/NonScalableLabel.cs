using Xamarin.Forms;

namespace CarScannerXamarinForms.UserControls
{
    /// <summary>
    /// A label whose text keeps its size whatever the system's font scale; its Android renderer
    /// does that.
    /// </summary>
    public class NonScalableLabel : Label
    {
    }
}
