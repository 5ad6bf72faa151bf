/*
 * Checks the service's encryption of fingerprint and OTP data for a server certificate. PidFixture
 * makes a self-signed RSA certificate and key with openssl and starts the service once for the
 * whole class, with a finger image for the scanner stubs and an empty device list. It also shares
 * its HTTP client. Each test plugs a scanner by rewriting the device file, calls a route, then
 * decrypts the answer: first the session key with the private key through openssl, then the data
 * with that key by AES in ECB mode. Tests that hide the finger image or the certificate move it
 * back in finally, since later tests in the class need them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service started with a finger on each scanner stand-in, a device file in which a test
    /// plugs one scanner in, and the IFIS server's certificate made by openssl beside the exe.
    /// </summary>
    public sealed class PidFixture : IDisposable
    {
        /// <summary>
        /// The device list passed to the service as WMI_DEVICES_FILE. It starts empty, so no
        /// scanner is plugged until a test calls Plug.
        /// </summary>
        public static readonly string Devices = Path.Combine(Path.GetTempPath(), "velsaTor-pid-devices.txt");
        public static readonly string CertFolder = Path.Combine(ServiceProcess.Bin, "cert");
        public readonly ServiceProcess Service;
        public readonly HttpClient Http = ServiceProcess.Https();
        /// <summary>
        /// Path of the finger image given to the service both as FINGER_IMAGE and
        /// MORPHO_FINGER_IMAGES; the no-finger test moves this file away.
        /// </summary>
        public readonly string Finger = FingerprintEnrolmentTests.FingerImage("pid", 128, 200);

        public PidFixture()
        {
            Directory.CreateDirectory(CertFolder);
            File.WriteAllText(Devices, "");
            // A self-signed certificate with CN ifis_server, valid for 30 days, with an
            // unencrypted 2048-bit RSA key (-nodes), both written into CertFolder. The tests read
            // its NotAfter date as the expected ci value and use the key to decrypt session keys.
            Openssl("req -x509 -newkey rsa:2048 -nodes -subj /CN=ifis_server -days 30 -keyout ifis_server.key -out ifis_server.crt", CertFolder, null);
            Service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", ServiceProcess.FreePort().ToString()), ("WMI_DEVICES_FILE", Devices),
                ("FINGER_IMAGE", Finger), ("MORPHO_FINGER_IMAGES", Finger));
            Service.WaitForPort(ServiceProcess.HttpsPort);
        }

        /// <summary>
        /// Runs openssl in the given folder, feeds input (if any) to its standard input, and
        /// returns everything it wrote to standard output. A nonzero exit fails the test with
        /// openssl's error text.
        /// </summary>
        public static byte[] Openssl(string arguments, string folder, byte[] input)
        {
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process openssl = Process.Start(start))
            {
                if (input != null) openssl.StandardInput.BaseStream.Write(input, 0, input.Length);
                // Closing standard input, even with no input, tells openssl that no more data
                // comes. Standard output is then read to its end before WaitForExit, so the
                // process is not left waiting on a full pipe.
                openssl.StandardInput.Close();
                var output = new MemoryStream();
                openssl.StandardOutput.BaseStream.CopyTo(output);
                openssl.WaitForExit();
                Assert.True(openssl.ExitCode == 0, openssl.StandardError.ReadToEnd());
                return output.ToArray();
            }
        }

        public void Dispose()
        {
            Http.Dispose();
            Service.Dispose();
        }
    }

    public class PidEncryptionTests : IClassFixture<PidFixture>
    {
        private readonly HttpClient http;
        private readonly string finger;

        public PidEncryptionTests(PidFixture fixture)
        {
            http = fixture.Http;
            finger = fixture.Finger;
        }

        /// <summary>Plugs the scanner in as Windows lists a USB device (VID/PID), or none.</summary>
        private static void Plug(string vidPid)
        {
            // A null id writes an empty list; otherwise one line in the Win32_PnPEntity format
            // with the VID/PID inside the DeviceID.
            File.WriteAllText(PidFixture.Devices, vidPid == null ? "" : "Win32_PnPEntity|DeviceID=USB\\" + vidPid + "\\0001|Description=fingerprint scanner\n");
        }

        private string Call(HttpResponseMessage answer)
        {
            // The route's body is a JSON string whose content is itself JSON, or empty text, so it
            // is deserialised once here and parsed by the caller.
            return JsonConvert.DeserializeObject<string>(answer.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The session key decrypted with the certificate's private key, then the data with it.</summary>
        private static byte[] Decrypt(string encryptedSessionKey, string data)
        {
            // openssl pkeyutl decrypts the base64 session key with the certificate's private key.
            // The resulting bytes are used directly as the AES key, so their length decides the
            // key size.
            byte[] key = PidFixture.Openssl("pkeyutl -decrypt -inkey ifis_server.key", PidFixture.CertFolder, Convert.FromBase64String(encryptedSessionKey));
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // ECB with the default PKCS7 padding of Aes.Create; no IV is used in this mode.
                aes.Mode = CipherMode.ECB;
                byte[] cipher = Convert.FromBase64String(data);
                return aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        private static string Expiry()
        {
            // The certificate's expiry date as yyyyMMdd, the format the answers carry in ci.
            return new X509Certificate2(Path.Combine(PidFixture.CertFolder, "ifis_server.crt")).NotAfter.ToString("yyyyMMdd");
        }

        [Theory]
        [InlineData("VID_1491&PID_0088", 320, 480)] // Futronic
        [InlineData("VID_1E25&PID_2140", 256, 360)] // PB510
        [InlineData("VID_05BA&PID_000B", 352, 384)] // DigitalPersona U.are.U
        [InlineData("VID_079B&PID_0047", 256, 400)] // Morpho
        public void V8_CaptureFingerPrintIFIS_EncryptsTheCapturedTemplateForTheServer(string vidPid, int width, int height)
        {
            // Only this scanner is listed, replacing whatever the previous test plugged.
            Plug(vidPid);
            JObject answer = JObject.Parse(Call(http.GetAsync("Service/CaptureFingerPrintIFIS").Result));
            Assert.Equal(Expiry(), (string)answer["ci"]);
            // pid decrypts to base64 text, which decodes to the template itself.
            string pid = Encoding.UTF8.GetString(Decrypt((string)answer["skey"], (string)answer["pid"]));
            byte[] template = Convert.FromBase64String(pid);
            // An ISO/IEC 19794-2 finger minutiae record starts with "FMR\0" followed by the
            // version " 20\0".
            Assert.Equal("FMR\0 20\0", Encoding.ASCII.GetString(template, 0, 8));
            // Bytes 12 to 15 hold the image width and height big-endian; for 320x480 they are 1,
            // 64, 1, 224.
            Assert.Equal(new[] { width >> 8, width & 255, height >> 8, height & 255 }, template.Skip(12).Take(4).Select(b => (int)b));
            // hmac decrypts, under the same session key, to the SHA-256 of the pid text's UTF-8
            // bytes.
            Assert.Equal(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(pid)), Decrypt((string)answer["skey"], (string)answer["hmac"]));
        }

        [Fact]
        public void V9_GetOtpEncrData_EncryptsTheOtpForTheServer()
        {
            // The OTP goes in as a JSON string body.
            var request = new StringContent(JsonConvert.SerializeObject("482913"), Encoding.UTF8, "application/json");
            JObject answer = JObject.Parse(Call(http.PostAsync("Service/GetOtpEncrData", request).Result));
            string skey = (string)answer["encryptedsessionKey"];
            // encryptedData and encryptedPidBlock both carry the OTP itself and encryptedPid
            // carries its SHA-256, all under one session key.
            Assert.Equal("482913", Encoding.UTF8.GetString(Decrypt(skey, (string)answer["encryptedData"])));
            Assert.Equal("482913", Encoding.UTF8.GetString(Decrypt(skey, (string)answer["encryptedPidBlock"])));
            Assert.Equal(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("482913")), Decrypt(skey, (string)answer["encryptedPid"]));
            Assert.Equal(Expiry(), (string)answer["ci"]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("VID_1E25&PID_2140")] // PB510 with no finger on it
        [InlineData("VID_05BA&PID_000B")] // DigitalPersona U.are.U with no finger on it
        public void V8_WithNoScannerOrNoFingerOnItOnlyTheCertificateIsAnswered(string vidPid)
        {
            Plug(vidPid);
            // With the finger image moved away, the scanner stubs have no finger to read; finally
            // puts it back for the other tests sharing the fixture.
            File.Move(finger, finger + ".away");
            try
            {
                // Even with nothing captured, the certificate's expiry is answered in ci, and
                // skey, hmac and pid are empty strings.
                Assert.Equal("{\"ci\":\"" + Expiry() + "\",\"skey\":\"\",\"hmac\":\"\",\"pid\":\"\"}", Call(http.GetAsync("Service/CaptureFingerPrintIFIS").Result));
            }
            finally
            {
                File.Move(finger + ".away", finger);
            }
        }

        [Fact]
        public void V8_V9_WithoutTheServerCertificateNothingIsAnswered()
        {
            Plug("VID_1491&PID_0088");
            string certificate = Path.Combine(PidFixture.CertFolder, "ifis_server.crt");
            // The certificate file is moved aside and restored in finally. Expiry is not called
            // here because it reads that file.
            File.Move(certificate, certificate + ".away");
            try
            {
                // Without the certificate, both routes answer an empty string instead of a JSON
                // object.
                Assert.Equal("", Call(http.GetAsync("Service/CaptureFingerPrintIFIS").Result));
                Assert.Equal("", Call(http.PostAsync("Service/GetOtpEncrData", new StringContent("\"482913\"", Encoding.UTF8, "application/json")).Result));
            }
            finally
            {
                File.Move(certificate + ".away", certificate);
            }
        }
    }
}
