// Stand-in for Android.Bluetooth, with an ELM327 adapter behind it. The paired devices come from
// ANDROID_PAIRED_DEVICES: "name,address[,elm327];..." (none when unset). Connecting to a device
// marked elm327 reaches an ELM327 adapter; connecting to any other fails as it does on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public ICollection<BluetoothDevice> BondedDevices =>
            (System.Environment.GetEnvironmentVariable("ANDROID_PAIRED_DEVICES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(','))
                .Select(fields => new BluetoothDevice(fields[0].Trim(), fields[1].Trim(), fields.Length > 2 && fields[2].Trim() == "elm327"))
                .ToList();

        public BluetoothDevice GetRemoteDevice(string address) =>
            BondedDevices.FirstOrDefault(x => x.Address == address) ?? new BluetoothDevice(null, address, false);
    }

    public class BluetoothDevice
    {
        internal BluetoothDevice(string name, string address, bool isElm327)
        {
            Name = name;
            Address = address;
            IsElm327 = isElm327;
        }

        public string Name { get; }

        public string Address { get; }

        internal bool IsElm327 { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);
    }

    public class BluetoothSocket
    {
        readonly BluetoothDevice device;

        internal BluetoothSocket(BluetoothDevice device) { this.device = device; }

        public Stream InputStream { get; private set; }

        public Stream OutputStream { get; private set; }

        public Task ConnectAsync()
        {
            if (!device.IsElm327)
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            InputStream = OutputStream = new Elm327Stream();
            return Task.CompletedTask;
        }

        public void Close()
        {
            InputStream = OutputStream = null;
        }
    }

    /// <summary>
    /// The ELM327 at the other end of the socket. A command ends with a carriage return; ATZ and
    /// ATI answer "ELM327 v1.5", other AT commands "OK", and requests to the car "NO DATA", as no
    /// car is behind it. Each reply ends with the "&gt;" prompt.
    /// </summary>
    class Elm327Stream : Stream
    {
        readonly StringBuilder command = new StringBuilder();
        readonly Queue<byte> reply = new Queue<byte>();

        public override void Write(byte[] buffer, int offset, int count)
        {
            foreach (char c in Encoding.ASCII.GetString(buffer, offset, count))
            {
                if (c != '\r')
                {
                    command.Append(c);
                    continue;
                }
                string text = command.ToString().Replace(" ", "").ToUpperInvariant();
                command.Clear();
                string answer = text == "ATZ" || text == "ATI" ? "ELM327 v1.5" : text.StartsWith("AT") ? "OK" : "NO DATA";
                foreach (byte b in Encoding.ASCII.GetBytes(answer + "\r\r>"))
                    reply.Enqueue(b);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count && reply.Count > 0)
                buffer[offset + read++] = reply.Dequeue();
            return read;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace Java.Util
{
    public class UUID
    {
        /// <summary>Throws for a text that is no UUID, as Java does.</summary>
        public static UUID FromString(string text)
        {
            Guid.Parse(text);
            return new UUID();
        }
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
