/*
 * Starts the service once for the class with a preloaded shim library and a device list file. Each
 * test then starts a Python device script on named COM ports, calls the payment actions over
 * HTTPS, and checks the answers and the lines the script logs. The script and the service are
 * given the same list file path. The fixture deletes that file before the service starts and each
 * test's Dispose deletes it afterwards, so a test that starts no devices finds none. Tdes, Kcv and
 * ClearBlock recompute the expected cryptographic values from the known keys, the script's PIN and
 * OTP, and the card's track 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using ftrScanCom.Utils;
using Xunit;

namespace Tests
{
    /// <summary>The service started once, with the pseudo-terminal shim and its own WMI device file.</summary>
    public sealed class PaymentServiceFixture : IDisposable
    {
        public static readonly string DevicesFile = Path.Combine(Path.GetTempPath(), "velsaTor-payment-devices.txt");
        public readonly ServiceProcess Service;
        public readonly HttpClient Http = ServiceProcess.Https();

        public PaymentServiceFixture()
        {
            // Deleted first, so a list left over from an earlier run can't show devices to the new
            // service.
            File.Delete(DevicesFile);
            Service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", "9364"), ("WMI_DEVICES_FILE", DevicesFile),
                ("LD_PRELOAD", Path.Combine(ServiceProcess.Bin, "libptyshim.so")));
            Service.WaitForPort(ServiceProcess.HttpsPort);
        }

        public void Dispose()
        {
            Http.Dispose();
            Service.Dispose();
        }
    }

    /// <summary>Jobs V10 and V11 over HTTPS, with the payment device stand-ins (kiosk COM5, Kaifa COM6, PAX COM7).</summary>
    public class PaymentDeviceTests : IClassFixture<PaymentServiceFixture>, IDisposable
    {
        private const string Track2 = "6070930000000018=29122200000000000000", Track1 = "B6070930000000018^DEVI/ANU^29122200000000000000";
        private const string Tmk = "0123456789ABCDEFFEDCBA9876543210", Tpk = "F1E2D3C4B5A697880011223344556677";
        private const string Key8 = "0123456789ABCDEF", Key24 = Tpk + Key8;
        private readonly HttpClient http;

        public PaymentDeviceTests(PaymentServiceFixture fixture)
        {
            http = fixture.Http;
        }

        public void Dispose()
        {
            File.Delete(PaymentServiceFixture.DevicesFile); // the stand-ins are killed before they can withdraw
        }

        private static ServiceProcess Devices(string devices, params (string name, string value)[] environment)
        {
            // The caller's variables come first, then the list file, the card tracks, the PIN and
            // the OTP that the script answers with.
            var stand = new ServiceProcess(Path.Combine("..", "stubs", "serial", "devices.py") + " " + devices,
                environment.Concat(new[] { ("WMI_DEVICES_FILE", PaymentServiceFixture.DevicesFile), ("CARD_TRACK1", Track1), ("CARD_TRACK2", Track2), ("PIN", "4321"), ("OTP", "908172") }).ToArray());
            try
            {
                // Waits for the last device in the list: "kiosk=COM5 kaifa=COM6 pax=COM7" gives
                // "pax", so it waits for "pax on".
                stand.WaitFor(devices.Split(' ').Last().Split('=')[0] + " on");
            }
            catch
            {
                // The script is stopped before the failure is rethrown, so it isn't left running.
                stand.Dispose();
                throw;
            }
            return stand;
        }

        private static ServiceProcess All(params (string name, string value)[] environment)
        {
            return Devices("kiosk=COM5 kaifa=COM6 pax=COM7", environment);
        }

        private static string Json(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        private static byte[] Hex(string hex)
        {
            // Two hex digits make one byte, so "0A1B" gives { 0x0A, 0x1B }, and a trailing odd
            // digit is dropped.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] Tdes(string key, byte[] data, bool encrypt)
        {
            using (var des = TripleDES.Create())
            {
                // TripleDES accepts only 16- or 24-byte keys. Single DES keys such as Key8 can't
                // go through this method.
                des.Key = Hex(key);
                des.Mode = CipherMode.ECB;
                // No padding, so the data must be a whole number of 8-byte blocks.
                des.Padding = PaddingMode.None;
                using (var transform = encrypt ? des.CreateEncryptor() : des.CreateDecryptor())
                    return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static string Kcv(string key)
        {
            // Encrypts one block of eight zero bytes under the key, then writes the first three
            // bytes as six hex digits without dashes.
            return BitConverter.ToString(Tdes(key, new byte[8], true), 0, 3).Replace("-", "");
        }

        /// <summary>The clear ISO 9564 format 0 block under the block's PAN field for the card.</summary>
        private static string ClearBlock(string pinBlockJson, string track2 = Track2)
        {
            // The JSON string answer is decrypted under the TPK the test injected.
            byte[] block = Tdes(Tpk, Hex(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(pinBlockJson)), false);
            string digits = track2.Split('=')[0];
            // Worked example: "6070930000000018" has 16 digits, so the substring starts at 3 and
            // gives "093000000001". This is the 12 rightmost digits without the last one. The PAN
            // field is then "0000093000000001".
            byte[] pan = Hex("0000" + digits.Substring(digits.Length - 13, 12));
            // XORing removes the PAN field and leaves the PIN field's clear block.
            return BitConverter.ToString(block.Select((b, i) => (byte)(b ^ pan[i])).ToArray()).Replace("-", "");
        }

        private string InjectTpk()
        {
            // The TPK goes as tpk, and Tmk goes as tdk.
            return http.CallService("InjectTpkTdk", "{\"swipeDeviceType\":\"2\",\"tpk\":\"" + Tpk + "\",\"tdk\":\"" + Tmk + "\"}");
        }

        [Fact]
        public void V10_GetSwipeCardDataReadsTheCardOnTheKiosk()
        {
            using (All())
                Assert.Equal(Json("0" + Track1 + "|" + Track2), http.CallService("GetSwipeCardData"));
        }

        [Fact]
        public void V10_GetSwipeCardDataEMVReadsTheChipForTheAmount()
        {
            using (All())
            {
                string emv = http.CallService("GetSwipeCardDataEMV", Json("1500.00"));
                Assert.StartsWith("\"05A08607093000000001857", emv);
                // The amount 1500.00 appears as the twelve digits 000000150000, with no decimal
                // point.
                Assert.Contains("9F0206000000150000", emv);
            }
        }

        [Fact]
        public void V10_CompleteEMVTransactionHandsTheHostsAnswerToTheCard()
        {
            using (var devices = All())
            {
                Assert.StartsWith("\"09F270140", http.CallService("CompleteEMVTransaction", "{\"swipeDeviceType\":\"1\",\"otherParams\":\"8A023030\"}"));
                // The script logs what the kiosk receives, and the test waits for that line.
                devices.WaitFor("kiosk <- 32 good");
            }
        }

        [Theory]
        [InlineData(Track2)]
        [InlineData("6070930000000000026=29122200000000000000")]
        public void V11_GetPinBlockDataIsTheIso0BlockUnderTheTpk(string track2)
        {
            using (All())
            {
                Assert.Equal("true", InjectTpk());
                // Clear block: format 0, length 4, the script's PIN 4321, then F fill.
                Assert.Equal("044321FFFFFFFFFF", ClearBlock(http.CallService("GetPinBlockData", "{\"swipeDeviceType\":\"2\",\"track2Data\":\"" + track2 + "\"}"), track2));
            }
        }

        [Fact]
        public void V11_GetOtpBlockDataIsTheOtpsBlockUnderTheTpk()
        {
            using (All())
            {
                Assert.Equal("true", InjectTpk());
                // The OTP block has the same layout: length 6, the OTP 908172, then F fill.
                Assert.Equal("06908172FFFFFFFF", ClearBlock(http.CallService("GetOtpBlockData", "{\"swipeDeviceType\":\"2\",\"track2Data\":\"" + Track2 + "\",\"otpLength\":\"6\"}")));
            }
        }

        [Fact]
        public void V11_InjectTpkTdkLoadsBothKeys()
        {
            using (var devices = All())
            {
                Assert.Equal("true", InjectTpk());
                // Both injected keys must appear as key check values in the pin pad's log for the
                // same command.
                devices.WaitFor("kaifa <- B601 good -> " + Kcv(Tpk));
                devices.WaitFor("kaifa <- B601 good -> " + Kcv(Tmk));
            }
        }

        [Fact]
        public void V11_InjectTmkLoadsTheTmkFromItsTr31Block()
        {
            using (var devices = All())
            {
                Assert.Equal("true", http.CallService("InjectTmk", "{\"swipeDeviceType\":\"2\",\"tmk\":\"" + Tmk + "\"}"));
                devices.WaitFor("kaifa <- B605 good -> " + Kcv(Tmk));
            }
        }

        /// <summary>Single and triple length keys (8, 24 bytes; D5D44F is Key8's DES KCV) load as double length ones.</summary>
        [Theory]
        [InlineData("InjectTpkTdk", "B601")]
        [InlineData("InjectTmk", "B605")]
        [InlineData("InjectDtmk", "B604")]
        public void V11_InjectLoadsSingleAndTripleLengthKeys(string action, string command)
        {
            using (var devices = All())
                foreach (string key in new[] { Key8, Key24 })
                {
                    // One request carries the key in all three fields, so whichever action runs
                    // finds it.
                    Assert.Equal("true", http.CallService(action, "{\"swipeDeviceType\":\"2\",\"tpk\":\"" + key + "\",\"tdk\":\"" + key + "\",\"tmk\":\"" + key + "\"}"));
                    // Kcv can't take an 8-byte key, so Key8's check value is a constant.
                    devices.WaitFor("kaifa <- " + command + " good -> " + (key == Key8 ? "D5D44F" : Kcv(key)));
                }
        }

        /// <summary>A fingerprint verify frame's length field holds the whole length of a 300-byte template.</summary>
        [Fact]
        public void FingerprintVerifyFramesCarryTheWholeLength()
        {
            byte[] template = new byte[300];
            // Worked example: 0x012F is 303, three more than the template's 300 bytes. The other
            // frame holds the same value in four bytes.
            Assert.Equal(new byte[] { 0x01, 0x2F }, SerialPortHelper.CreateFPVerifyRequest(template, 0x20).Skip(2).Take(2));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x2F }, SerialPortHelper.CreateFPVerifyRequestiMFAST(template, 0x20).Skip(2).Take(4));
        }

        [Fact]
        public void V11_InjectDtmkLoadsTheKey()
        {
            using (var devices = All())
            {
                Assert.Equal("true", http.CallService("InjectDtmk", "{\"swipeDeviceType\":\"2\",\"tmk\":\"" + Tpk + "\"}"));
                devices.WaitFor("kaifa <- B604 good -> " + Kcv(Tpk));
            }
        }

        [Fact]
        public void V11_GetPaxDeviceIDReadsTheSerialNumber()
        {
            using (All(("PAX_SERIAL", "1850777001")))
                Assert.Equal(Json("1850777001"), http.CallService("GetPaxDeviceID"));
        }

        [Fact]
        public void V11_RuPayTestAndIsPinpadDeviceConnectedFindThePinPadByItsUsbIds()
        {
            // Only the pin pad on COM6 is started.
            using (Devices("kaifa=COM6"))
            {
                Assert.Equal(Json("2"), http.CallService("RuPayTest"));
                Assert.Equal("true", http.CallService("IsPinpadDeviceConnected"));
            }
        }

        [Fact]
        public void V11_NoDeviceAttached()
        {
            // No script is started here, so the device list file is absent and every action fails:
            // "0" for counts and IDs, false for checks and injection, an empty string for data.
            Assert.Equal(Json("0"), http.CallService("RuPayTest"));
            Assert.Equal("false", http.CallService("IsPinpadDeviceConnected"));
            Assert.Equal(Json(""), http.CallService("GetSwipeCardData"));
            Assert.Equal(Json(""), http.CallService("GetPinBlockData", "{\"swipeDeviceType\":\"2\",\"track2Data\":\"" + Track2 + "\"}"));
            Assert.Equal("false", http.CallService("InjectTmk", "{\"swipeDeviceType\":\"2\",\"tmk\":\"" + Tmk + "\"}"));
            Assert.Equal(Json("0"), http.CallService("GetPaxDeviceID"));
        }

        [Fact]
        public void V11_AFrameTheDeviceFindsABadCrcInIsRefused()
        {
            using (All(("DEVICE_NOISE", "1")))
            {
                // The card data answer then starts with "1" followed by the error text, where a
                // good read starts with "0".
                Assert.Equal(Json("1CRC error"), http.CallService("GetSwipeCardData"));
                Assert.Equal(Json(""), http.CallService("GetPinBlockData", "{\"swipeDeviceType\":\"2\",\"track2Data\":\"" + Track2 + "\"}"));
                Assert.Equal("false", http.CallService("InjectTmk", "{\"swipeDeviceType\":\"2\",\"tmk\":\"" + Tmk + "\"}"));
            }
        }
    }
}
