// Stand-in for 32feet.NET (InTheHand.Net), the Bluetooth stack: the radio is a loopback TCP port,
// the setting BLUETOOTH_LOOPBACK_PORT (environment, default 9360), so a test or a stand-in peer
// connects there and plays the phone; PrimaryRadio answers that a radio is on.
using System;
using System.Net;
using System.Net.Sockets;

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
