/*
 * Runs the pad service host against a Python serial stub on COM3 and calls its routes over plain
 * HTTP on port 9412. Most tests start a fresh stub, then a fresh host, and dispose both at the
 * end. Each stub is given the card tracks, PIN or line noise it should present through environment
 * variables. Every test but ConnectWithoutADeviceFails connects with Connect/3 first. Answers are
 * checked as exact or partial JSON text, and some tests also wait for the frame the stub logs as
 * received.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace Tests
{
    /// <summary>Jobs P1-P7 of the PIN pad service (008 over 007) through the HTTP routes of its host,
    /// with the PIN pad stand-in on COM3.</summary>
    public class PinPadServiceTests
    {
        private const int Port = 9412; // VFServiceHost's App.config
        /// <summary>
        /// The card number is the part before '=', and the four digits after it, 3001, come back as
        /// cardExpiry.
        /// </summary>
        private const string Track2 = "5123450000000008=30011010000000000000";
        private const string Track1 = "B5123450000000008^SMITH/JANE^3001101000000000000";

        /// <summary>
        /// Returns only after WaitFor has seen the stub's start text, so the host is started once
        /// the stub is up.
        /// </summary>
        private static ServiceProcess PinPad(params (string name, string value)[] environment)
        {
            var pad = new ServiceProcess(Path.Combine("..", "stubs", "serial", "pinpad.py") + " COM3", environment);
            pad.WaitFor("PIN pad on COM3");
            return pad;
        }

        private static ServiceProcess Host()
        {
            // The host runs with libptyshim.so preloaded and is used only after WaitForPort on
            // 9412.
            var host = new ServiceProcess("VFServiceHost.exe", ("LD_PRELOAD", Path.Combine(ServiceProcess.Bin, "libptyshim.so")));
            host.WaitForPort(Port);
            return host;
        }

        private static string Get(string route)
        {
            // A new client per call with a 60 s timeout. .Result blocks the test until the route
            // answers, and a non-success status throws.
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
                return http.GetStringAsync("http://localhost:" + Port + "/" + route).Result;
        }

        private const string Connected = "{\"Status\":\"1\",\"message\":\"Connection Successful\"}";

        [Fact]
        public void P1_ConnectOpensThePadAndDisconnectForgetsIt()
        {
            using (var pad = PinPad())
            using (Host())
            {
                Assert.Equal(Connected, Get("Connect/3"));
                // The stub has logged the frame it received on connect before Disconnect is
                // called.
                pad.WaitFor("<- '11'");
                Assert.Equal("{\"Status\":\"1\",\"message\":\"Disconnection Successful\"}", Get("Disconnect"));
                // No port any more: the text goes to the default COM9, which is not there.
                Assert.Equal("{\"Status\":\"0\",\"message\":\"No such file or directory\"}", Get("DisplayText/AFTER"));
            }
        }

        [Fact]
        public void P2_DisplayTextShowsOnThePadAndDataEchoes()
        {
            using (var pad = PinPad())
            using (Host())
            {
                Get("Connect/3");
                Assert.Equal("{\"Status\":\"1\",\"message\":\"Message displayed successfully.\"}", Get("DisplayText/HELLO%20BANK"));
                // The %20 in the route arrives at the pad as a space within the displayed text.
                pad.WaitFor("<- 'Z2\\x00HELLO BANK'");
                Assert.Contains("\"message\":\"You entered: abc\"", Get("Data/abc"));
            }
        }

        [Fact]
        public void P3_GetVersionReadsThePadsVersionAndIdentity()
        {
            using (PinPad())
            using (Host())
            {
                Get("Connect/3");
                var version = Get("GetVersion");
                Assert.Contains("\"Application_Version\":\"STANDIN 1.0\"", version);
                Assert.Contains("\"Device_SerialNumber\":\"000-000-001\",\"Model\":\"STANDIN\"", version);
                Assert.Contains("\"Status\":\"1\"", version);
            }
        }

        [Fact]
        public void P4_GetCardDetailsReadsTheSwipedCard()
        {
            using (PinPad(("PINPAD_TRACK2", Track2), ("PINPAD_TRACK1", Track1)))
            using (Host())
            {
                Get("Connect/3");
                // The serialised fields come in alphabetical order and slashes are escaped as \/.
                // Track 1 fills cardHolderName, track 2 fills the card number and expiry, and
                // PinBlock is null on a card read alone.
                Assert.Equal("{\"Encryption\":\"0\",\"PinBlock\":null,\"cardExpiry\":\"3001\",\"cardHolderName\":\"SMITH\\/JANE\"," +
                    "\"cardNumber\":\"5123450000000008\",\"message\":null,\"status\":\"1\",\"track1Data\":\"B5123450000000008^SMITH\\/JANE^3001101000000000000\"," +
                    "\"track2Data\":\"" + Track2 + "\"}", Get("GetCardDetails/0"));
            }
        }

        [Fact]
        public void P5_DoTranReadsTheCardAndThePinBlock()
        {
            using (PinPad(("PINPAD_TRACK2", Track2), ("PINPAD_TRACK1", Track1), ("PINPAD_PIN", "4321")))
            using (Host())
            {
                Get("Connect/3");
                var tran = Get("DoTran/0");
                // The block matches ISO 9564 format 0 for PIN 4321: 044321FFFFFFFFFF XOR
                // 0000345000000000 gives 044315AFFFFFFFFF. The second value holds the last 12 card
                // digits before the check digit.
                Assert.Contains("\"PinBlock\":\"044315AFFFFFFFFF\"", tran);
                Assert.Contains("\"cardNumber\":\"5123450000000008\"", tran);
                Assert.Contains("\"status\":\"1\"", tran);
            }
        }

        [Fact]
        public void P6_AcceptEncryptPinAfterACardRead()
        {
            using (PinPad(("PINPAD_TRACK2", Track2), ("PINPAD_TRACK1", Track1), ("PINPAD_PIN", "4321")))
            using (Host())
            {
                Get("Connect/3");
                // The card is read first; the PIN answer then carries the same block as DoTran
                // gives for this card and PIN.
                Get("GetCardDetails/0");
                Assert.Equal("{\"Status\":\"1\",\"message\":\"PIN has been entered.....! PPAD RESP:044315AFFFFFFFFF\"}", Get("AcceptEncryptPin"));
            }
        }

        [Fact]
        public void P7_InjectKeyLoadsTmk1TpkAndTdk()
        {
            using (var pad = PinPad())
            using (Host())
            {
                Get("Connect/3");
                // A 16-digit key is refused. The three loads below use 32 hex digits each, with
                // the first route number choosing TMK1, TPK or TDK as the messages show.
                Assert.Equal("{\"Status\":\"0\",\"message\":\"Key Length is not valid \"}", Get("InjectKey/0/0123456789ABCDEF"));
                Assert.Equal("{\"Status\":\"1\",\"message\":\"TMK1-Key Loaded Successfully\"}", Get("InjectKey/0/0123456789ABCDEFFEDCBA9876543210"));
                Assert.Equal("{\"Status\":\"1\",\"message\":\"TPK-Key Loaded Successfully\"}", Get("InjectKey/2/11111111111111112222222222222222"));
                Assert.Equal("{\"Status\":\"1\",\"message\":\"TDK-Key Loaded Successfully\"}", Get("InjectKey/3/33333333333333334444444444444444"));
                // The pad has received the digits of the key from the last load.
                pad.WaitFor("<- '16133333333333333334444444444444444'");
            }
        }

        [Fact]
        public void ConnectWithoutADeviceFails()
        {
            // No stub is running, so Connect/5 finds no device.
            using (Host())
                Assert.Equal("{\"Status\":\"0\",\"message\":\"Connection failure\"}", Get("Connect/5"));
        }

        [Fact]
        public void AnAnswerWithABadLrcIsNakedAndTheTransactionFails()
        {
            using (var pad = PinPad(("PINPAD_NOISE", "1")))
            using (Host())
            {
                Get("Connect/3");
                // The pad sends its answer again three times, each spoiled; then no answer comes.
                Assert.Contains("\"message\":\"Failed to swipe the card\",\"status\":\"-127\"", Get("DoTran/0"));
                // The host's negative acknowledgement of the spoiled answers shows in the stub's
                // log.
                pad.WaitFor("NAK");
            }
        }

        [Fact]
        public void AFrameSpoiledOnTheLineIsSentAgainEachWay()
        {
            using (var pad = PinPad(("PINPAD_NOISE", "once")))
            using (Host())
            {
                Get("Connect/3");
                // The connect exchange completes on the stub despite one spoiled frame each way,
                // and the version answer arrives intact.
                pad.WaitFor("<- '11'");
                Assert.Contains("\"Application_Version\":\"STANDIN 1.0\"", Get("GetVersion"));
            }
        }

        [Fact]
        public void ACardWhoseTrack1IsNotReadFails()
        {
            using (PinPad(("PINPAD_TRACK2", Track2), ("PINPAD_TRACK1", "")))
            using (Host())
            {
                Get("Connect/3");
                // An empty track 1 makes the card read fail with the index error message, leaving
                // every card field null; DoTran fails as well.
                Assert.Equal("{\"Encryption\":null,\"PinBlock\":null,\"cardExpiry\":null,\"cardHolderName\":null,\"cardNumber\":null," +
                    "\"message\":\"Index was outside the bounds of the array.\",\"status\":\"0\",\"track1Data\":null,\"track2Data\":null}", Get("GetCardDetails/0"));
                Assert.Contains("\"status\":\"0\"", Get("DoTran/0"));
            }
        }
    }
}
