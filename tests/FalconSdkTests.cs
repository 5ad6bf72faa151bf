using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BrimeBex;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Falcon terminal SDK (002_BrimeBex) driven through its own classes over the Bluetooth
    /// stand-in, against the terminal stand-in.
    /// </summary>
    public class FalconSdkTests
    {
        private const int PeerPort = 9376;
        private static readonly byte[] GetChallenge = { 0x00, 0x84, 0x00, 0x00, 0x08 };

        static FalconSdkTests()
        {
            Setup.help = false;
        }

        private sealed class Falcon : IDisposable
        {
            public readonly ServiceProcess Terminal;
            public readonly BluetoothClient Client = new BluetoothClient();
            public readonly Setup Setup = new Setup();

            public Falcon(string card = "1")
            {
                Terminal = new ServiceProcess("FalconTerminal.exe", ("BLUETOOTH_PEER_PORT", PeerPort.ToString()), ("FALCON_CARD", card));
                Terminal.WaitForPort(PeerPort);
                Environment.SetEnvironmentVariable("BLUETOOTH_PEER_PORT", PeerPort.ToString());
                Client.Connect(BluetoothAddress.Parse("00:12:6F:00:00:01"), BluetoothService.SerialPort);
                Assert.True(Setup.bInitialize(Client.GetStream()));
            }

            public void Dispose()
            {
                Client.Dispose();
                Terminal.Dispose();
            }
        }

        private static byte[] Select(string name)
        {
            return new byte[] { 0x00, 0xA4, 0x04, 0x00, (byte)name.Length }.Concat(Encoding.ASCII.GetBytes(name)).ToArray();
        }

        private static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count; ) read += stream.Read(bytes, read, count - read);
            return bytes;
        }

        [Fact]
        public void B1_ConnectAndResetLeaveTheTerminalInPrinterMode()
        {
            using (var falcon = new Falcon())
            {
                // The reset's reply is waited for and read, so no reply is left on the stream.
                Assert.False(falcon.Client.GetStream().DataAvailable);
                falcon.Terminal.WaitFor("mode 92");
                falcon.Terminal.WaitFor("reset");
                Assert.Equal(Setup.PRINTER_MAGCARD, falcon.Setup.iGetCurrentMode());
            }
        }

        [Fact]
        public void B2_MagstripeSwipeIsReadAndItsTracksDecoded()
        {
            using (var falcon = new Falcon())
            {
                var mag = new MagCard(falcon.Setup);
                mag.vReadMagCardData(10000);
                Assert.Equal(MagCard.MAG_SUCCESS, mag.iGetReturnCode());
                Assert.Equal("B4111111111111111^FALCON/TEST CARD^30121010000000000", mag.sGetTrack1Data());
                Assert.Equal("4111111111111111=30121010000000000", mag.sGetTrack2Data());
            }
        }

        [Fact]
        public void B3_ContactCardSelectPowerUpStatusApduPowerDown()
        {
            using (var falcon = new Falcon())
            {
                var card = new SmartCard(falcon.Setup);
                Assert.Equal(SmartCard.SC_SUCCESS, card.iSelectSCReader(SmartCard.READERTYPE.SMART_CARD_PRIMARY));
                var powerUp = card.bSCPowerUp();
                Assert.Equal(new byte[] { 0x24, 0x00, 0x0D, 0x00, 0x3B }, powerUp.Take(5));
                Assert.Equal(SmartCard.SC_INSERTED_AND_POWERED, card.iSCGetCardStatus());
                var answer = card.bSendReceiveApduCommand(Select("1PAY.SYS.DDF01"));
                Assert.Equal("1PAY.SYS.DDF01", Encoding.ASCII.GetString(answer, 4, 14));
                Assert.Equal(new byte[] { 0x90, 0x00 }, answer.Skip(18));
                Assert.Equal(SmartCard.SC_SUCCESS, card.iSCPowerDown());
                Assert.Equal(SmartCard.SC_INSERTED_BUT_NOT_POWERED, card.iSCGetCardStatus());
                // The Bluetooth link drops: the power-up fails, not the success left from before.
                falcon.Client.Dispose();
                Assert.Null(card.bSCPowerUp());
                Assert.Equal(SmartCard.SC_FAILURE, card.iGetReturnCode());
            }
        }

        [Fact]
        public void B3_NoCardInTheReaderAndThePowerUpStatusItAnswers()
        {
            using (var falcon = new Falcon("0"))
            {
                var card = new SmartCard(falcon.Setup);
                Assert.Equal(SmartCard.SC_SUCCESS, card.iSelectSCReader(SmartCard.READERTYPE.SMART_CARD_PRIMARY));
                Assert.Equal(SmartCard.SC_NOT_INSERTED, card.iSCGetCardStatus());
                Assert.Null(card.bSCPowerUp());
                Assert.Equal(SmartCard.SC_NOT_INSERTED, card.iGetReturnCode());
            }
        }

        [Fact]
        public void B4_ContactlessInitAtqApduPowerDown()
        {
            using (var falcon = new Falcon())
            {
                var clscr = new Clscr(falcon.Setup);
                Assert.Equal(Clscr.CLSCR_SUCCESS, clscr.iInitialize());
                var atq = clscr.bGetATQ();
                Assert.Equal(new byte[] { 0x01, 0x20, 0x09, 0x01, 0x00, 0x04, 0x20, 0x04 }, atq.Take(8));
                var select = clscr.bSendRecvAPDU(Select("2PAY.SYS.DDF01"));
                Assert.Equal(new byte[] { 0x41, 0x00, 0x6F, 0x10, 0x84, 0x0E }, select.Take(6));
                Assert.Equal(new byte[] { 0x90, 0x00 }, select.Skip(20));
                // A 240-byte APDU: its frame's length checksum is below 0x10.
                Assert.Equal(new byte[] { 0x41, 0x00, 0x6A, 0x82 }, clscr.bSendRecvAPDU(Select(new string('A', 235))));
                var raw = clscr.bSendRecvAPDU_Raw(new byte[] { 0x40, 0x01 }.Concat(GetChallenge).ToArray());
                Assert.Equal(12, raw.Length);
                var challenge = clscr.bSendRecvAPDU_Scosta(GetChallenge);
                Assert.Equal(10, challenge.Length);
                Assert.Equal(new byte[] { 0x90, 0x00 }, challenge.Skip(8));
                Assert.Equal(Clscr.CLSCR_SUCCESS, clscr.iPowerdown());
            }
        }

        [Fact]
        public void B4_ContactlessAfterTheContactCardSwitchesTheTerminalsMode()
        {
            using (var falcon = new Falcon())
            {
                Assert.Equal(SmartCard.SC_SUCCESS, new SmartCard(falcon.Setup).iSelectSCReader(SmartCard.READERTYPE.SMART_CARD_PRIMARY));
                var clscr = new Clscr(falcon.Setup);
                Assert.Equal(Clscr.CLSCR_SUCCESS, clscr.iInitialize());
                Assert.Equal(new byte[] { 0x01, 0x20, 0x09, 0x01 }, clscr.bGetATQ().Take(4));
            }
        }

        [Fact]
        public void B4_ASilentReaderTimesOut()
        {
            using (var falcon = new Falcon())
            {
                var clscr = new Clscr(falcon.Setup);
                Assert.Equal(Clscr.CLSCR_SUCCESS, clscr.iInitialize());
                falcon.Terminal.Dispose();
                var exchange = System.Threading.Tasks.Task.Run(() => clscr.bSendRecvAPDU(GetChallenge));
                Assert.True(exchange.Wait(20000));
                Assert.Null(exchange.Result);
                Assert.Equal(Clscr.CLSCR_READ_TIME_OUT, clscr.iGetReturnCode());
            }
        }

        [Fact]
        public void B4_NoCardInTheFieldAndTheExchangeStatusItAnswers()
        {
            using (var falcon = new Falcon("0"))
            {
                var clscr = new Clscr(falcon.Setup);
                Assert.Equal(Clscr.CLSCR_SUCCESS, clscr.iInitialize());
                Assert.Equal(new byte[] { 0x00 }, clscr.bGetATQ());
                Assert.Null(clscr.bSendRecvAPDU_Scosta(GetChallenge));
                Assert.Equal(Clscr.COMMAND_NOT_ACCEPTED_27, clscr.iGetReturnCode());
            }
        }

        [Fact]
        public void B5_FpsRawImageBecomesAn8BitBmp()
        {
            using (var falcon = new Falcon())
            {
                Assert.Equal(Setup.SUCCESS, falcon.Setup.iIsDeviceConnected());
                Assert.Equal((int)BaudMode.IBC_MODE_FPSC, falcon.Setup.iGetCurrentMode());
                var header = Read(falcon.Client.GetStream(), 12);
                var raw = header.Concat(Read(falcon.Client.GetStream(), FpsImageApi.Compress_Getrawimagesize(header, 12) - 12)).ToArray();
                string bmp = Path.Combine(Path.GetTempPath(), "falcon-finger.bmp");
                File.Delete(bmp);
                FpsImageApi.bConvertRaw2bmp(raw, raw.Length, bmp);
                var file = File.ReadAllBytes(bmp);
                Assert.Equal("BM", Encoding.ASCII.GetString(file, 0, 2));
                Assert.Equal(256, BitConverter.ToInt32(file, 18));
                Assert.Equal(400, BitConverter.ToInt32(file, 22));
                Assert.Equal(8, BitConverter.ToInt16(file, 28));
                Assert.Equal(raw.Skip(12), file.Skip(1078));
            }
        }

        /// <summary>
        /// A compressed 8 x 8 image: header, pass and band exponents, then per pass a histogram of
        /// one symbol (so its samples need no coded bits) and the 16 bits the decoder preloads.
        /// </summary>
        private static byte[] Compressed(int passes, params int[] symbols)
        {
            var image = new List<byte> { 0x00, 0x0A, 8, 0, 8, 0, 0, 0, 0, 0, 0, 0, (byte)(passes - 1 << 4 | 1), 0x11 };
            foreach (int symbol in symbols)
            {
                for (int zeros = symbol; zeros > 0; zeros -= 63) image.Add((byte)(0x80 | Math.Min(zeros, 63)));
                image.Add(1);
                for (int zeros = 255 - symbol; zeros > 0; zeros -= 63) image.Add((byte)(0x80 | Math.Min(zeros, 63)));
                image.AddRange(new byte[2]);
            }
            return image.ToArray();
        }

        [Fact]
        public void B5_CompressedImagesDecodeEachBandAtItsOffset()
        {
            // Band 0 (differences) is 0; each 2x2 block is rebuilt from bands 1 (two samples) and 2.
            Func<int, int, int[]> blocks = (b1, b2) => Enumerable.Range(0, 64).Select(p =>
                (p / 8 % 2 == 0 ? (p % 2 == 0 ? b1 + b1 + b2 : -b2) : (p % 2 == 0 ? -b2 : b2 - b1 - b1)) & 0xFF).ToArray();
            Assert.Equal(new byte[64], FpsImageApi.bGetUncompressedRawData(Compressed(1, 0)).Skip(12));
            Assert.Equal(blocks(1, 1), FpsImageApi.bGetUncompressedRawData(Compressed(2, 0, 1)).Skip(12).Select(b => (int)b));
            Assert.Equal(blocks(1, 2), FpsImageApi.bGetUncompressedRawData(Compressed(3, 0, 1, 2)).Skip(12).Select(b => (int)b));
            Assert.Null(FpsImageApi.bGetUncompressedRawData(Compressed(2, 0)));
        }

        [Fact]
        public void B6_TheDeviceLicenceRefusesModeChangesSamAndSerialPortsAndTheBaudChangeCompletes()
        {
            using (var falcon = new Falcon())
            {
                falcon.Terminal.WaitFor("reset");
                for (int mode = Setup.PRINTER_MAGCARD; mode <= (int)BaudMode.IBC_MODE_SAM; mode++)
                    Assert.Equal(Setup.SM_INACTIVE_PERIPHERAL, falcon.Setup.iModeChange(mode));
                var sam = new SAM(falcon.Setup);
                Assert.Null(sam.bPowerUpCommand(0));
                Assert.Equal(SAM.SAM_INACTIVE_PERIPHERAL, sam.iGetReturnCode());
                var port = new BrimeBex.SerialPort(falcon.Setup);
                Assert.Null(port.bReadBinaryData(1000, 16));
                Assert.Equal(BrimeBex.SerialPort.SP_INACTIVE_PERIPHERAL, port.iGetReturnCode());
                Thread.Sleep(500);
                string output = falcon.Terminal.Output.ToString();
                Assert.DoesNotContain("mode", output.Substring(output.LastIndexOf("reset")));
                // The baud change has no licence check: it resets the terminal (printer mode needs no
                // mode change) and sends its own reset, answered 80. The switch to 115200 reads the
                // identity and resets; the readers' modes are refused, so their baud changes are not sent.
                var baud = new BaudChange(falcon.Setup);
                Assert.Equal(BaudChange.BC_SUCCESS, baud.iResetPeripheral9600());
                Assert.Equal(BaudChange.BC_SUCCESS, baud.iSwitchPeripheral1152());
                Assert.Equal(BaudChange.BC_SUCCESS, baud.iSwitchBT1152());
                Assert.Contains("BT Baud Change 3rd 0080 cmd Ack RECEIVED", baud.getLogSwitchBT());
                Assert.Contains("Identity Command Resp  23 \nSending Reset Command\nReset Command Success\n", baud.getLogSwitchPeriphral());
            }
        }
    }
}
