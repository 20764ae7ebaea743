using System;
using System.Threading.Tasks;
using CarScannerXamarinForms.PlatformAdapters;
using CarScannerXamarinForms.Settings;
using Xamarin.Forms;

namespace CarScannerXamarinForms.OBD2
{
    /// <summary>
    /// Finds the OBD adapter among the paired Bluetooth devices.
    /// </summary>
    public class ConnectionDetector
    {
        public event EventHandler FinishedWithSuccess;

        /// <summary>
        /// Connects to each paired device in turn and sends ATZ. The first that answers as an
        /// ELM327 is stored as the adapter, and FinishedWithSuccess is raised; when none does,
        /// nothing is stored.
        /// </summary>
        public async Task DetectAndSetSettings()
        {
            var manager = DependencyService.Get<IPlatformCommonService>().GetNewBluetooth2Manager();
            foreach (var device in manager.GetPairedDevices())
            {
                try
                {
                    if (!await manager.Connect(device.Address))
                        continue;
                    if (!(await manager.SendCommand("ATZ")).Contains("ELM327"))
                        continue;
                }
                finally
                {
                    manager.Disconnect();
                }

                SharedSettings.Current.BluetoothDeviceName = device.Name;
                SharedSettings.Current.BluetoothDeviceAddress = device.Address;
                FinishedWithSuccess?.Invoke(this, EventArgs.Empty);
                return;
            }
        }
    }
}
