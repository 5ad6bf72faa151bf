// Short example of the Falcon terminal SDK: connects to the terminal over Bluetooth (its serial
// port service; BLUETOOTH_PEER_PORT names the stand-in radio's peer) and runs the jobs B1-B6,
// printing what each returns.
using System;
using System.IO;
using System.Text;
using BrimeBex;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace BrimeBexExample
{
    internal static class Program
    {
        private static string Hex(byte[] bytes)
        {
            return bytes == null ? "null" : BitConverter.ToString(bytes);
        }

        private static byte[] SelectApdu(string name)
        {
            var apdu = new byte[] { 0x00, 0xA4, 0x04, 0x00, (byte)name.Length };
            Array.Resize(ref apdu, 5 + name.Length);
            Encoding.ASCII.GetBytes(name).CopyTo(apdu, 5);
            return apdu;
        }

        private static void Main(string[] args)
        {
            Setup.help = false;
            using (var client = new BluetoothClient())
            {
                client.Connect(BluetoothAddress.Parse(args.Length > 0 ? args[0] : "00:12:6F:00:00:01"), BluetoothService.SerialPort);
                var stream = client.GetStream();
                var setup = new Setup();

                Console.WriteLine("B1 connect and reset: " + setup.bInitialize(stream) + ", mode " + setup.iGetCurrentMode());

                var mag = new MagCard(setup);
                mag.vReadMagCardData(10000);
                Console.WriteLine("B2 magstripe: " + mag.iGetReturnCode() + ", track 1 " + mag.sGetTrack1Data() + ", track 2 " + mag.sGetTrack2Data());

                var card = new SmartCard(setup);
                Console.WriteLine("B3 select: " + card.iSelectSCReader(SmartCard.READERTYPE.SMART_CARD_PRIMARY));
                var powerUp = card.bSCPowerUp();
                Console.WriteLine("B3 power up: " + (powerUp == null ? "null, " + card.iGetReturnCode() : Hex(powerUp).Substring(0, 3 * (powerUp[2] + 4) - 1)));
                Console.WriteLine("B3 status: " + card.iSCGetCardStatus());
                Console.WriteLine("B3 APDU select: " + Hex(card.bSendReceiveApduCommand(SelectApdu("1PAY.SYS.DDF01"))));
                Console.WriteLine("B3 power down: " + card.iSCPowerDown() + ", status " + card.iSCGetCardStatus());

                var clscr = new Clscr(setup);
                Console.WriteLine("B4 contactless init: " + clscr.iInitialize());
                Console.WriteLine("B4 ATQ: " + Hex(clscr.bGetATQ()));
                Console.WriteLine("B4 APDU select: " + Hex(clscr.bSendRecvAPDU(SelectApdu("2PAY.SYS.DDF01"))));
                Console.WriteLine("B4 APDU get challenge: " + Hex(clscr.bSendRecvAPDU_Scosta(new byte[] { 0x00, 0x84, 0x00, 0x00, 0x08 })));
                Console.WriteLine("B4 power down: " + clscr.iPowerdown());

                // The scanner answers the probe in FPS mode and sends the raw image of the finger.
                Console.WriteLine("B5 FPS probe: " + setup.iIsDeviceConnected() + ", mode " + setup.iGetCurrentMode());
                var raw = new byte[12];
                Read(stream, raw, 0);
                int size = FpsImageApi.Compress_Getrawimagesize(raw, raw.Length);
                Array.Resize(ref raw, size);
                Read(stream, raw, 12);
                var bmp = FpsImageApi.bConvertRaw2bmp(raw, raw.Length, "finger.bmp");
                Console.WriteLine("B5 raw image " + size + " bytes -> finger.bmp " + new FileInfo("finger.bmp").Length + " bytes, returned " + (bmp == null ? "null" : bmp.Length + " bytes"));

                // Mode changes (mode:result); the current mode, FPS, needs none.
                Console.Write("B6 mode changes:");
                for (int mode = 1; mode <= 8; mode++) Console.Write(" " + mode + ":" + setup.iModeChange(mode));
                var sam = new SAM(setup);
                Console.WriteLine(Environment.NewLine + "B6 SAM power up: " + Hex(sam.bPowerUpCommand(0)) + ", " + sam.iGetReturnCode());
                var port = new BrimeBex.SerialPort(setup);
                Console.WriteLine("B6 terminal serial port read: " + Hex(port.bReadBinaryData(1000, 16)) + ", " + port.iGetReturnCode());
                var baud = new BaudChange(setup);
                Console.WriteLine("B6 baud change: reset to 9600 " + baud.iResetPeripheral9600() + ", to 115200 " + baud.iSwitchPeripheral1152() + ", Bluetooth to 115200 " + baud.iSwitchBT1152());
            }
        }

        private static void Read(Stream stream, byte[] buffer, int offset)
        {
            while (offset < buffer.Length)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0) throw new EndOfStreamException();
                offset += n;
            }
        }
    }
}
