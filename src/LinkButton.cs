using Xamarin.Forms;

namespace CarScannerXamarinForms
{
    /// <summary>
    /// A button drawn as a link, by the styles it is given.
    /// </summary>
    public class LinkButton : Button
    {
    }
}
