/*
 * Implements the Bluetooth link on Android over an RFCOMM socket to the serial port profile. One
 * field holds the open connection. Connect closes any earlier socket before making a new one.
 * SendCommand writes to that socket and reads from it, so a successful Connect must come first.
 * Disconnect closes the socket and forgets it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using CarScannerXamarinForms.Bluetooth2;
using Java.Util;

namespace CarScannerXamarinForms.Droid.Common
{
    public class AndroidBluetooth2Manager : IBluetooth2Manager
    {
        /// <summary>
        /// The serial port profile that ELM327 adapters speak.
        /// </summary>
        static readonly UUID SerialPortProfile = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Null before Connect, after a failed Connect and after Disconnect.
        /// </summary>
        BluetoothSocket socket;

        public List<(string Name, string Address)> GetPairedDevices()
        {
            return BluetoothAdapter.DefaultAdapter.BondedDevices.Select(x => (x.Name, x.Address)).ToList();
        }

        public async Task<bool> Connect(string address)
        {
            // Closing the previous socket first keeps at most one connection open.
            Disconnect();
            var device = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address);
            socket = device.CreateRfcommSocketToServiceRecord(SerialPortProfile);
            try
            {
                await socket.ConnectAsync();
                return true;
            }
            catch (Java.IO.IOException)
            {
                // A failed connect leaves no half-open socket behind, and the field is null again.
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Reads the reply up to the "&gt;" prompt, or until the adapter sends nothing more.
        /// </summary>
        public async Task<string> SendCommand(string command)
        {
            // The adapter expects each command to end in a carriage return.
            byte[] bytes = Encoding.ASCII.GetBytes(command + "\r");
            await socket.OutputStream.WriteAsync(bytes, 0, bytes.Length);

            var reply = new StringBuilder();
            var buffer = new byte[256];
            // A reply can arrive over several reads, so the chunks are joined until the prompt
            // appears in the text gathered so far.
            while (!reply.ToString().Contains(">"))
            {
                int read = await socket.InputStream.ReadAsync(buffer, 0, buffer.Length);
                // A read of zero or fewer bytes means the stream ended, so the loop stops without
                // a prompt instead of waiting.
                if (read <= 0)
                    break;
                reply.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            // Every ">" is removed, then surrounding whitespace, including the carriage returns,
            // is trimmed.
            return reply.ToString().Replace(">", "").Trim();
        }

        public void Disconnect()
        {
            socket?.Close();
            socket = null;
        }
    }
}
