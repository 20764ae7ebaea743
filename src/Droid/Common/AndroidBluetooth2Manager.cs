using CarScannerXamarinForms.Bluetooth2;

namespace CarScannerXamarinForms.Droid.Common
{
    public class AndroidBluetooth2Manager : IBluetooth2Manager
    {
    }
}
