/*
 * Exercises the Service controller of a running velsaTor.exe over HTTPS. VelsaTorFixture starts
 * the service once for the class with environment variables for a loopback Bluetooth port, a fixed
 * geo position and a WAV path for speech, then waits for the HTTPS port. All tests share its one
 * HttpClient, and Dispose closes the client before stopping the process. Tests call actions
 * through CallService and compare the raw body, usually with Json(...) of the expected text,
 * because string results arrive as JSON string literals. Every test talks to the same service, so
 * stored keys, eLogs and the FI stack id stay between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>The service started once, with a position and a WAV file for speech.</summary>
    public sealed class VelsaTorFixture : IDisposable
    {
        /// <summary>
        /// A fixed path under the temp folder, so V15 can delete it before each speech call and
        /// then poll for it.
        /// </summary>
        public static readonly string Wav = Path.Combine(Path.GetTempPath(), "velsaTor-speech.wav");
        public readonly ServiceProcess Service;
        public readonly HttpClient Http = ServiceProcess.Https();

        public VelsaTorFixture()
        {
            // FreePort gives a port nothing listens on at that moment. V16 expects the
            // GEO_POSITION values back, separated by "|".
            Service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", ServiceProcess.FreePort().ToString()),
                ("GEO_POSITION", "12.9716,77.5946,5"), ("SPEECH_OUTPUT_WAV", Wav));
            // The constructor returns only once the HTTPS port accepts TCP connections, so no test
            // calls the service before it listens.
            Service.WaitForPort(ServiceProcess.HttpsPort);
        }

        public void Dispose()
        {
            Http.Dispose();
            Service.Dispose();
        }
    }

    public class ServiceControllerTests : IClassFixture<VelsaTorFixture>
    {
        private readonly HttpClient http;

        public ServiceControllerTests(VelsaTorFixture fixture)
        {
            http = fixture.Http;
        }

        /// <summary>
        /// Serializing a string gives its quoted, escaped JSON literal, so Json("0") is the three
        /// characters "0" with quotes. This serves both for request bodies and for expected
        /// answers.
        /// </summary>
        private static string Json(string text)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(text);
        }

        [Fact]
        public void V2_GetAddAdds()
        {
            // GetAdd answers with the bare number, not a JSON string, so no Json(...) here.
            Assert.Equal("5", http.CallService("GetAdd?a=2&b=3"));
        }

        [Fact]
        public void V1_PreflightIsAnsweredFromTheControllersCorsPolicy()
        {
            // A CORS preflight: OPTIONS with Origin and the requested method and headers, sent to
            // a path relative to the client's BaseAddress.
            var request = new HttpRequestMessage(HttpMethod.Options, "Service/SetData");
            request.Headers.Add("Origin", "https://bank.example");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            request.Headers.Add("Access-Control-Request-Headers", "content-type");
            var answer = http.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal("*", string.Join(",", answer.Headers.GetValues("Access-Control-Allow-Origin")));
            Assert.Contains("POST", string.Join(",", answer.Headers.GetValues("Access-Control-Allow-Methods")));
        }

        [Fact]
        public void V3_KeyValueStore()
        {
            // SetData and DeleteKeys answer "0" on success, and GetData answers "" for a key that
            // is not stored, not an error.
            Assert.Equal(Json("0"), http.CallService("SetData", "{\"Key\":\"branch\",\"Value\":\"BLR-042\"}"));
            Assert.Equal(Json("BLR-042"), http.CallService("GetData", Json("branch")));
            Assert.Equal(Json("0"), http.CallService("DeleteKeys", Json("branch")));
            Assert.Equal(Json(""), http.CallService("GetData", Json("branch")));
            Assert.Equal(Json("0"), http.CallService("SetData", "{\"Key\":\"teller\",\"Value\":\"T-7\"}"));
            // DeleteAllKeys is posted with an empty body, so CallService still sends a POST.
            Assert.Equal(Json("0"), http.CallService("DeleteAllKeys", ""));
            Assert.Equal(Json(""), http.CallService("GetData", Json("teller")));
        }

        [Fact]
        public void V3_DeleteKeysRefusesEmptyInputAndAMissingKey()
        {
            // "1" is the failure answer, for both an empty key and one that was never stored.
            Assert.Equal(Json("1"), http.CallService("DeleteKeys", Json("")));
            Assert.Equal(Json("1"), http.CallService("DeleteKeys", Json("never-stored")));
        }

        [Fact]
        public void V3_V4_KeysAndELogsStayInTheirFolders()
        {
            // The outside file sits in Bin, and each key or file name below is
            // "../velsaTor-outside.txt". The test expects the service to refuse every such name,
            // so the file still reads "kept" afterwards.
            string outside = Path.Combine(ServiceProcess.Bin, "velsaTor-outside.txt"), tmpDir = Path.Combine(Path.GetTempPath(), "velsaTor-elogs");
            File.WriteAllText(outside, "kept");
            Assert.Equal(Json("1"), http.CallService("SetData", "{\"Key\":\"../velsaTor-outside.txt\",\"Value\":\"x\"}"));
            Assert.Equal(Json(""), http.CallService("GetData", Json("../velsaTor-outside.txt")));
            Assert.Equal(Json("1"), http.CallService("DeleteKeys", Json("../velsaTor-outside.txt")));
            Assert.Equal(Json("1"), http.CallService("eLog", "{\"Dir\":\"eLog\",\"FileName\":\"../velsaTor-outside.txt\",\"FileData\":\"x\"}"));
            // This answer is not checked; only the file's content at the next line matters.
            http.CallService("DeleteElog", "{\"Dir\":\"eLog\",\"FileName\":\"../velsaTor-outside.txt\"}");
            Assert.Equal("kept", File.ReadAllText(outside));
            // An absolute Dir outside the service's folders must be refused, and the folder must
            // not be created.
            Assert.Equal(Json("1"), http.CallService("eLog", "{\"Dir\":" + Json(tmpDir) + ",\"FileName\":\"txn.log\",\"FileData\":\"x\"}"));
            Assert.False(Directory.Exists(tmpDir));
            File.Delete(outside);
        }

        [Fact]
        public void V4_ELogsArePendingUntilDeleted()
        {
            Assert.Equal(Json("0"), http.CallService("eLog", "{\"Dir\":\"eLog\",\"FileName\":\"txn1.log\",\"FileData\":\"deposit 200\"}"));
            // The body is a JSON string whose content is itself JSON text, so it is deserialized
            // once to reach entries with fName and fContent.
            string pending = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(http.CallService("GetPendingDataToPost"));
            Assert.Contains("{\"fName\":\"txn1.log\",\"fContent\":\"deposit 200\"}", pending);
            Assert.Equal(Json("0"), http.CallService("DeleteElog", "{\"Dir\":\"eLog\",\"FileName\":\"txn1.log\"}"));
            // Once the eLog is deleted, its name no longer appears anywhere in the raw body.
            Assert.DoesNotContain("txn1.log", http.CallService("GetPendingDataToPost"));
        }

        [Fact]
        public void V5_MachineIdentity()
        {
            // The expected identity comes from this Linux machine. machine-id is 32 hex digits.
            string machineId = File.ReadAllText("/etc/machine-id").Trim(), uuid;
            // If product_uuid cannot be read, the machine-id is reformatted as a dashed GUID, with
            // its 32 hex digits grouped 8-4-4-4-12.
            try { uuid = File.ReadAllText("/sys/class/dmi/id/product_uuid").Trim(); }
            catch (Exception) { uuid = Guid.ParseExact(machineId, "N").ToString(); }
            // The service answers in upper case, and Trim('"') strips the JSON quotes.
            Assert.Equal(uuid.ToUpperInvariant(), http.CallService("GetUniqueDeviceID").Trim('"'));
            // The GetMACAddress answer, with its dashes removed, must equal the machine-id.
            Assert.Equal(machineId, http.CallService("GetMACAddress").Trim('"').Replace("-", ""));
            string macs = http.CallService("GetMACList");
            Assert.Contains("MAC1", macs);
            // Nothing after the first "MAC1" may contain it again, so the name appears exactly
            // once.
            Assert.DoesNotContain("MAC1", macs.Substring(macs.IndexOf("MAC1") + 4));
            // The body is a JSON string holding a JSON array, and the first property of its first
            // object must be MAC1.
            Assert.Equal("MAC1", ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(macs))[0]).Properties().First().Name);
            Assert.Equal(Json("1.0.0.0"), http.CallService("GetAppVersion"));
        }

        [Fact]
        public void V6_FIStackIdIsStoredEncryptedAndReadBack()
        {
            Assert.Equal(Json("0"), http.CallService("StoreFIStackID", Json("FI-STACK-7731")));
            // Reads the file the service wrote under Bin/Data, which must be non-empty and must
            // not show the plaintext.
            string stored = File.ReadAllText(Path.Combine(ServiceProcess.Bin, "Data", "fistackid"));
            Assert.NotEmpty(stored);
            Assert.DoesNotContain("FI-STACK", stored);
            Assert.Equal(Json("FI-STACK-7731"), http.CallService("GetFIStackID"));
        }

        [Fact]
        public void V7_RequestInfoRoundTrips()
        {
            // Each cipher body is posted back exactly as received. getRequestInfo pairs with
            // getRequestInfoDe, and getRequestInfo1 with getRequestInfode1.
            string cipher = http.CallService("getRequestInfo", Json("account=120020120212000145"));
            Assert.NotEqual(Json("account=120020120212000145"), cipher);
            Assert.Equal(Json("account=120020120212000145"), http.CallService("getRequestInfoDe", cipher));
            string cipher1 = http.CallService("getRequestInfo1", Json("otp=482913"));
            Assert.Equal(Json("otp=482913"), http.CallService("getRequestInfode1", cipher1));
        }

        [Fact]
        public void V7_DecryptingTextThatIsNotCipherTextGivesNothing()
        {
            // Input that is not cipher text gives the JSON literal null, with 200 OK, not an error
            // status.
            Assert.Equal("null", http.CallService("getRequestInfoDe", Json("not base64 at all")));
        }

        [Fact]
        public void V15_SpeakAndKioskVoiceReachTheSpeechEngine()
        {
            // Deleting the file first means WaitForWav only sees output from this call.
            File.Delete(VelsaTorFixture.Wav);
            Assert.Equal(Json("0"), http.CallService("Speak", "{\"textToSpeak\":\"Please collect your receipt\",\"volume\":80,\"rate\":0}"));
            WaitForWav();
            File.Delete(VelsaTorFixture.Wav);
            Assert.Equal(Json("0"), http.CallService("PlayKioskVoice", "{\"textToSpeak\":\"Namaste\",\"lang\":\"hi\"}"));
            WaitForWav();
        }

        private static void WaitForWav()
        {
            // Polls up to 100 times, 100 ms apart, about 10 s in all, until the file exists and
            // holds more than 1000 bytes.
            for (int i = 0; i < 100 && !(File.Exists(VelsaTorFixture.Wav) && new FileInfo(VelsaTorFixture.Wav).Length > 1000); i++)
                System.Threading.Thread.Sleep(100);
            // If the file never appears, FileInfo.Length throws FileNotFoundException, which fails
            // the test as well.
            Assert.True(new FileInfo(VelsaTorFixture.Wav).Length > 1000);
        }

        [Fact]
        public void V16_GeoCoordinateFromTheLocationService()
        {
            // The "12.9716,77.5946,5" from GEO_POSITION comes back with "|" in place of the
            // commas.
            Assert.Equal(Json("12.9716|77.5946|5"), http.CallService("GetGeoCoordinate"));
        }
    }
}
