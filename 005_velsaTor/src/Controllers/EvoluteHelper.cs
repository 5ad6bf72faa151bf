using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace velsaTor.Controllers
{
    /// <summary>
    /// Prints on the Evolute Falcon terminal, paired over Bluetooth at the address FalconAddress
    /// (App.config): connecting resets the terminal into its printer mode, where what is written
    /// is printed.
    /// </summary>
    public class EvoluteHelper : IDisposable
    {
        private readonly BluetoothClient client = new BluetoothClient();
        private readonly NetworkStream stream;

        public EvoluteHelper()
        {
            try
            {
                client.Connect(BluetoothAddress.Parse(ConfigurationManager.AppSettings["FalconAddress"]), BluetoothService.SerialPort);
                var setup = new BrimeBex.Setup();
                if (setup.bInitialize(client.GetStream()))
                    stream = client.GetStream();
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>Prints the logo image_384x76.bmp (a raster image, GS v 0).</summary>
        public void EvolutePrintImage()
        {
            if (stream != null)
                Write(ServiceController.GetLogoForPrint("image_384x76.bmp", 384));
        }

        /// <summary>Prints the text: "0" printed, "1" no terminal connected, "2" the write failed.</summary>
        public string EvolutePrintData(string text)
        {
            if (stream == null)
                return "1";
            try
            {
                Write(Encoding.ASCII.GetBytes(text + "\n\n\n"));
                return "0";
            }
            catch (IOException)
            {
                return "2";
            }
        }

        private void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
