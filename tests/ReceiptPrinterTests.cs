/*
 * Checks the service's receipt printer routes by what the printers received. ReceiptPrinterFixture
 * clears a temporary folder and starts two serial printer stubs that write what they get to
 * COM8.bin and COM9.bin there and add themselves to a shared WMI device file. It then starts the
 * service once for the class with that file and a fixed peer port for the type 3 terminal. Serial
 * tests note the output file's length before calling and wait for the expected bytes past it. The
 * type 3 tests start the terminal stub with their own file, and the type 5 test looks for a
 * printed PDF. Routes answer "0" on success and "1" when no printer is reached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service with two serial receipt printer stand-ins announced to the WMI stand-in: type 1
    /// (USB 0416:5011) on COM8 and type 4 (USB 0483:5720) on COM9.
    /// </summary>
    public sealed class ReceiptPrinterFixture : IDisposable
    {
        /// <summary>
        /// Picked once per test run and shared by the service, as BLUETOOTH_PEER_PORT, and by every
        /// terminal stub the tests start.
        /// </summary>
        public static readonly string FalconPort = ServiceProcess.FreePort().ToString();
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "velsaTor-printers");
        public readonly ServiceProcess[] Printers;
        public readonly ServiceProcess Service;
        public readonly HttpClient Http = ServiceProcess.Https();

        public ReceiptPrinterFixture()
        {
            // A fresh folder, so the printer output and the WMI file hold nothing from an earlier
            // run.
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // The same WMI file setting goes to both printers and to the service, so the service
            // sees the devices the printers add.
            var wmi = ("WMI_DEVICES_FILE", Path.Combine(Folder, "wmi-devices.txt"));
            Printers = new[] { Printer("COM8", "0416:5011", wmi), Printer("COM9", "0483:5720", wmi) };
            Service = new ServiceProcess("velsaTor.exe", wmi, ("LD_PRELOAD", Path.Combine(ServiceProcess.Bin, "libptyshim.so")),
                ("BLUETOOTH_LOOPBACK_PORT", ServiceProcess.FreePort().ToString()), ("BLUETOOTH_PEER_PORT", FalconPort));
            Service.WaitForPort(ServiceProcess.HttpsPort);
        }

        private static ServiceProcess Printer(string port, string usbId, (string, string) wmi)
        {
            // Arguments are the serial port, the USB id and the file that receives the printed
            // bytes.
            var printer = new ServiceProcess(Path.Combine("..", "stubs", "serial", "receiptprinter.py") + " " + port + " " + usbId + " " + Path.Combine(Folder, port + ".bin"), wmi);
            printer.WaitFor("receipt printer " + usbId + " on " + port);
            return printer;
        }

        public void Dispose()
        {
            Http.Dispose();
            Service.Dispose();
            // The service is disposed first, then the printers it had open.
            foreach (var printer in Printers) printer.Dispose();
        }
    }

    /// <summary>Job V14: the receipt printers (serial types 1 and 4, Everycom type 5 through CUPS, the
    /// Evolute Falcon type 3), each checked by what its stand-in received.</summary>
    public class ReceiptPrinterTests : IClassFixture<ReceiptPrinterFixture>
    {
        /// <summary>
        /// EscImage is ESC * in mode 33 with nL 0x7C and nH 0x01: a 380-dot wide band with 3 bytes
        /// per column, hence the 380 * 3 data bytes checked below. GsRaster is GS v 0 with a raster
        /// 48 bytes (384 dots) wide and 76 rows high, so 48 * 76 data bytes follow its 8 header
        /// bytes.
        /// </summary>
        private static readonly byte[] EscImage = { 0x1B, (byte)'*', 33, 0x7C, 0x01 }, GsRaster = { 0x1D, 0x76, 0x30, 0x00, 48, 0, 76, 0 };
        private readonly HttpClient http;

        public ReceiptPrinterTests(ReceiptPrinterFixture fixture)
        {
            http = fixture.Http;
        }

        private string Call(string action, string json = null)
        {
            // CallService returns the route's body, a JSON string, which is deserialised to its
            // text.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(http.CallService(action, json));
        }

        private static string Receipt(string type, string text)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { printerDeviceType = type, textToPrint = text });
        }

        /// <summary>What the file got past its length before, once it holds the expected bytes.</summary>
        private static byte[] Received(string file, long before, byte[] expected)
        {
            // Polls every 100 ms, at most 100 times (about 10 s). Each round reads the file from
            // offset before, so only bytes written after the caller noted the length count. Tests
            // in one class run one at a time, so this offset keeps each test's output apart.
            byte[] got = new byte[0];
            for (int i = 0; i < 100 && IndexOf(got, expected) < 0; i++)
            {
                Thread.Sleep(100);
                if (File.Exists(file)) got = File.ReadAllBytes(file).Skip((int)before).ToArray();
            }
            Assert.True(IndexOf(got, expected) >= 0, "not received: " + BitConverter.ToString(expected));
            return got;
        }

        private static int IndexOf(byte[] data, byte[] part)
        {
            // A plain scan for the first position where part occurs, or -1; an empty part matches
            // at 0.
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part)) return i;
            return -1;
        }

        private static string Printed(string port)
        {
            return Path.Combine(ReceiptPrinterFixture.Folder, port + ".bin");
        }

        private static long Length(string file)
        {
            // A printer that has printed nothing yet may have no file, which counts as length 0.
            return File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        private static ServiceProcess Falcon(string printFile)
        {
            // The terminal stub writes what it is asked to print into printFile. The test waits
            // until the stub accepts connections on the peer port the service uses.
            var falcon = new ServiceProcess("FalconTerminal.exe", ("BLUETOOTH_PEER_PORT", ReceiptPrinterFixture.FalconPort),
                ("FALCON_PRINT_FILE", printFile), ("FALCON_EVENT_MS", "0"));
            falcon.WaitForPort(int.Parse(ReceiptPrinterFixture.FalconPort));
            return falcon;
        }

        [Fact]
        public void V14_GetPOSPrinterComPortByDeviceFindsThePortOfTheType()
        {
            // Each type maps to the port of the printer announced with its USB id.
            Assert.Equal("COM9", Call("GetPOSPrinterComPortByDevice", "\"4\""));
            Assert.Equal("COM8", Call("GetPOSPrinterComPortByDevice", "\"1\""));
        }

        [Fact]
        public void V14_PrintImageInDapperprinterPrintsTheLogo()
        {
            long before = Length(Printed("COM8"));
            Assert.Equal("0", Call("PrintImageInDapperprinter", "\"1\""));
            // Waits for ESC 3 30, then checks the first 10 bytes: ESC @, ESC 3 24 and the image
            // band header.
            var got = Received(Printed("COM8"), before, new byte[] { 0x1B, 0x33, 30 });
            Assert.Equal(new byte[] { 0x1B, (byte)'@', 0x1B, 0x33, 24 }.Concat(EscImage), got.Take(10));
            // At least one of the first band's 380 * 3 image bytes is set, so the logo is not
            // blank.
            Assert.Contains(got.Skip(10).Take(380 * 3), b => b != 0);
        }

        [Fact]
        public void V14_PrintInputImageInPOSPrinterSavesAndPrintsTheImage()
        {
            // The logo with every pixel black: each dot of the printed image is set.
            var black = File.ReadAllBytes(Path.Combine(ServiceProcess.Bin, "image_384x76.bmp"));
            // Offset 54 is the end of the BMP's 14-byte file header and 40-byte info header;
            // everything after it is zeroed.
            for (int i = 54; i < black.Length; i++) black[i] = 0;
            long before = Length(Printed("COM8"));
            Assert.Equal("0", Call("PrintInputImageInPOSPrinter", Receipt("1", Convert.ToBase64String(black))));
            // The service stores the decoded image beside the exe as InputImage.bmp, byte for
            // byte.
            Assert.Equal(black, File.ReadAllBytes(Path.Combine(ServiceProcess.Bin, "InputImage.bmp")));
            var got = Received(Printed("COM8"), before, new byte[] { 0x1B, 0x33, 30 });
            // Black pixels print as set dots, so every byte of the first band is 0xFF.
            Assert.All(got.Skip(10).Take(380 * 3), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void V14_PrintLogoAndReceiptType4PrintsTheRasterLogoThenTheText()
        {
            long before = Length(Printed("COM9"));
            Assert.Equal("0", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("4", "TYPE 4 RECEIPT")));
            var got = Received(Printed("COM9"), before, Encoding.ASCII.GetBytes("TYPE 4 RECEIPT"));
            Assert.Equal(GsRaster, got.Take(GsRaster.Length));
            // The text follows right after the raster: 8 header bytes plus 48 * 76 = 3648 data
            // bytes put it at offset 3656.
            Assert.Equal(GsRaster.Length + 48 * 76, IndexOf(got, Encoding.ASCII.GetBytes("TYPE 4 RECEIPT")));
        }

        [Fact]
        public void V14_PrintLogoAndReceiptOtherTypePrintsTheEscImageLogoThenTheText()
        {
            long before = Length(Printed("COM8"));
            Assert.Equal("0", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("1", "TYPE 1 RECEIPT")));
            var got = Received(Printed("COM8"), before, Encoding.ASCII.GetBytes("TYPE 1 RECEIPT"));
            // The ESC * band appears no later than the text.
            Assert.InRange(IndexOf(got, EscImage), 0, IndexOf(got, Encoding.ASCII.GetBytes("TYPE 1 RECEIPT")));
        }

        [Fact]
        public void V14_PrintLogoAndReceiptType5PrintsOnTheEverycomPrinter()
        {
            // Digits only: the PDF's font sets "ff" as a ligature, which pdftotext gives back as one character.
            string text = "EVERYCOM " + new Random().Next(100000000).ToString("D8");
            // Starts one second back, so a PDF written in the same second still counts despite
            // timestamp rounding.
            var start = DateTime.Now.AddSeconds(-1);
            Assert.Equal("0", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("5", "Receipt\n" + text)));
            string pdfs = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Searches the PDF folder under HOME every 200 ms, up to 100 times (about 20 s), for a
            // PDF written since start that contains this run's random text.
            for (int i = 0; i < 100; i++, Thread.Sleep(200))
                if (Directory.Exists(pdfs) && Directory.GetFiles(pdfs, "*.pdf").Where(f => File.GetLastWriteTime(f) >= start).Any(f => PdfText(f).Contains(text)))
                    return;
            Assert.Fail("no PDF printed with " + text);
        }

        private static string PdfText(string pdf)
        {
            // pdftotext with output "-" writes the text to standard output, which is read to the
            // end before waiting.
            var run = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return text;
        }

        [Fact]
        public void V14_PrintLogoAndReceiptType3PrintsOnTheFalcon()
        {
            string file = Path.Combine(ReceiptPrinterFixture.Folder, "falcon-type3.bin");
            using (Falcon(file))
            {
                Assert.Equal("0", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("3", "FALCON RECEIPT")));
                // Read from offset 0, since each terminal test has its own file name in the folder
                // the fixture cleared.
                var got = Received(file, 0, Encoding.ASCII.GetBytes("FALCON RECEIPT"));
                // As for type 4, the text comes 8 + 48 * 76 = 3656 bytes after the start of the
                // raster, wherever the raster begins.
                Assert.Equal(GsRaster.Length + 48 * 76, IndexOf(got, Encoding.ASCII.GetBytes("FALCON RECEIPT")) - IndexOf(got, GsRaster));
            }
        }

        [Fact]
        public void V14_TestEvoluteFalconPrintsTheSampleReceipt()
        {
            string file = Path.Combine(ReceiptPrinterFixture.Folder, "falcon-test.bin");
            using (Falcon(file))
            {
                // This route answers an empty string; the sample receipt carries "Deposit Receipt"
                // after a raster image.
                Assert.Equal("", Call("TestEvoluteFalcon"));
                var got = Received(file, 0, Encoding.ASCII.GetBytes("Deposit Receipt"));
                Assert.InRange(IndexOf(got, GsRaster), 0, IndexOf(got, Encoding.ASCII.GetBytes("Deposit Receipt")));
            }
        }

        [Fact]
        public void V14_PrinterAbsentAnswersNotConnected()
        {
            // No printer of type 2 is announced, so no port is found and printing answers "1".
            Assert.Equal("", Call("GetPOSPrinterComPortByDevice", "\"2\""));
            Assert.Equal("1", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("2", "NO PRINTER")));
            // No Falcon terminal in reach.
            Assert.Equal("1", Call("PrintLogoAndReceiptInPOSPrinter", Receipt("3", "NO TERMINAL")));
        }
    }
}
