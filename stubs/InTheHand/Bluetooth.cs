// Stand-in for 32feet.NET (InTheHand.Net), the Bluetooth stack: the radio is a loopback TCP port,
// the setting BLUETOOTH_LOOPBACK_PORT (environment, default 9360), so a test or a stand-in peer
// connects there and plays the phone; PrimaryRadio answers that a radio is on. A client's Connect
// reaches the remote device at the loopback port BLUETOOTH_PEER_PORT (environment, default 9370).
using System;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly long address;

        private BluetoothAddress(long address)
        {
            this.address = address;
        }

        /// <summary>Reads "00:11:22:33:44:55" or "001122334455".</summary>
        public static BluetoothAddress Parse(string text)
        {
            return new BluetoothAddress(Convert.ToInt64(text.Replace(":", ""), 16));
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public enum RadioMode
    {
        PowerOff,
        Connectable,
        Discoverable
    }

    public sealed class BluetoothRadio
    {
        public static BluetoothRadio PrimaryRadio
        {
            get { return new BluetoothRadio(); }
        }

        public RadioMode Mode
        {
            get { return RadioMode.Connectable; }
        }

        internal static int LoopbackPort
        {
            get { return int.Parse(Environment.GetEnvironmentVariable("BLUETOOTH_LOOPBACK_PORT") ?? "9360"); }
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothListener
    {
        private readonly TcpListener listener;

        public BluetoothListener(Guid service)
        {
            listener = new TcpListener(IPAddress.Loopback, Bluetooth.BluetoothRadio.LoopbackPort);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public string ServiceName { get; set; }

        public void Start()
        {
            listener.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public BluetoothClient AcceptBluetoothClient()
        {
            return new BluetoothClient(listener.AcceptTcpClient());
        }
    }

    public class BluetoothClient : IDisposable
    {
        private readonly TcpClient client;

        public BluetoothClient()
        {
            client = new TcpClient();
        }

        internal BluetoothClient(TcpClient client)
        {
            this.client = client;
        }

        /// <summary>Connects to the service of the device; the device is the loopback peer port.</summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            client.Connect(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("BLUETOOTH_PEER_PORT") ?? "9370"));
        }

        public NetworkStream GetStream()
        {
            return client.GetStream();
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
