using System.Collections.Generic;
using System.Threading.Tasks;

namespace CarScannerXamarinForms.Bluetooth2
{
    /// <summary>
    /// Talks to Bluetooth adapters for the shared code: one connection at a time.
    /// </summary>
    public interface IBluetooth2Manager
    {
        List<(string Name, string Address)> GetPairedDevices();

        /// <summary>
        /// False when the device can't be reached.
        /// </summary>
        Task<bool> Connect(string address);

        /// <summary>
        /// Sends a command and gives the reply, without the adapter's prompt.
        /// </summary>
        Task<string> SendCommand(string command);

        void Disconnect();
    }
}
