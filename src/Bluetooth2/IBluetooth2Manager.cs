namespace CarScannerXamarinForms.Bluetooth2
{
    /// <summary>
    /// Talks to Bluetooth adapters for the shared code.
    /// </summary>
    public interface IBluetooth2Manager
    {
    }
}
