/*
 * Drives velsaTor.exe's bridge between the named pipe "CommandPipe" and a peer that connects over
 * TCP to the port given in BLUETOOTH_LOOPBACK_PORT. Each test starts its own service, and Start
 * returns only after the HTTPS port answers and both listeners have printed their waiting
 * messages. Frames are ASCII: a three-character prefix, a five-digit body length and the body. For
 * example, "00100007GPSDATA" is "001", "00007" and the seven characters "GPSDATA". Tests write a
 * frame on one side and read an exact byte count on the other.
 */
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Tests
{
    public class VelsaTorServiceTests
    {
        /// <summary>
        /// One port for the whole class, chosen once. Each test's service listens on it in turn,
        /// which works because test parallelization is disabled.
        /// </summary>
        private static readonly int RadioPort = ServiceProcess.FreePort();

        private static ServiceProcess Start()
        {
            var service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", RadioPort.ToString()));
            service.WaitForPort(ServiceProcess.HttpsPort);
            service.WaitFor("Waiting for a Bluetooth client to connect");
            service.WaitFor("Waiting for pipe client");
            return service;
        }

        private static NamedPipeClientStream Pipe()
        {
            var pipe = new NamedPipeClientStream(".", "CommandPipe", PipeDirection.InOut);
            // Waits at most 10000 ms for the server side of the pipe.
            pipe.Connect(10000);
            return pipe;
        }

        /// <summary>
        /// Loops because one read may return fewer bytes than asked. It stops early at end of
        /// stream, so the result can be shorter than count.
        /// </summary>
        private static string Read(System.IO.Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) break;
                read += n;
            }
            return Encoding.ASCII.GetString(buffer, 0, read);
        }

        private static void Write(System.IO.Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        [Fact]
        public void V1_StartServesHttpsThePipeAndTheBluetoothListener()
        {
            using (var service = Start())
            using (var http = ServiceProcess.Https())
            {
                // An unknown route gives 404 with the framework's "No HTTP resource was found"
                // text.
                var answer = http.GetAsync("Unknown/Action").Result;
                Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
                Assert.Contains("No HTTP resource was found", answer.Content.ReadAsStringAsync().Result);
                // Opening and closing both connections only checks that the pipe and the peer port
                // accept clients.
                using (Pipe()) { }
                using (new TcpClient("127.0.0.1", RadioPort)) { }
            }
        }

        [Fact]
        public void V18_PipeFrameReachesThePeerAndItsOwnReplyComesBack()
        {
            using (var service = Start())
            using (var peer = new TcpClient("127.0.0.1", RadioPort))
            using (var pipe = Pipe())
            {
                var radio = peer.GetStream();
                // Waits until the service has taken the peer before anything is written to the
                // pipe.
                service.WaitFor("Bluetooth Client connected");
                Write(pipe, "00100007GPSDATA");
                Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                Write(radio, "00100009 12.3,4.5");
                // 17 bytes are the 8-byte header plus the 9-byte body " 12.3,4.5".
                Assert.Equal("00100009 12.3,4.5", Read(pipe, 17));
                // A reply after the bridge's 12 s wait is dropped, and the next command gets its own.
                Write(pipe, "00100007GPSDATA");
                Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                // No peer reply was written, so the pipe gets a zero-length frame with the
                // request's prefix.
                Assert.Equal("00100000", Read(pipe, 8));
                Write(radio, "00100004LATE");
                Write(pipe, "00100007GPSDATA");
                Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                Write(radio, "00100003NEW");
                // The pipe gets NEW, not the LATE reply that was written before this command.
                Assert.Equal("00100003NEW", Read(pipe, 11));
            }
        }

        /// <summary>Reads one frame the bridge sent to the peer, past its zero-byte probes.</summary>
        private static string ReadFrame(System.IO.Stream radio)
        {
            // Zero bytes from the bridge are skipped until the first real header character
            // arrives.
            string first = Read(radio, 1);
            while (first == "\0") first = Read(radio, 1);
            string header = first + Read(radio, 7);
            // Substring(3) is the five-digit length, e.g. "00007" reads 7 more bytes.
            return header + Read(radio, int.Parse(header.Substring(3)));
        }

        [Fact]
        public void V18_GeoDataAndFacePidGoThroughTheBridge()
        {
            using (var service = Start())
            using (var http = ServiceProcess.Https())
            using (var peer = new TcpClient("127.0.0.1", RadioPort))
            {
                var radio = peer.GetStream();
                service.WaitFor("Bluetooth Client connected");
                // The request is started without waiting for it, so the test can answer the frame
                // on the peer side before reading the result.
                var geo = http.GetStringAsync("Service/GetBluetoothGeoData");
                Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                // The header "00100015" announces the 15-character body "12.9716,77.5946", and the
                // HTTP answer is that body as a JSON string.
                Write(radio, "0010001512.9716,77.5946");
                Assert.Equal("\"12.9716,77.5946\"", geo.Result);

                // Encrypts "<PidData/>" through the service itself and strips the JSON quotes, so
                // the result can serve as the peer's reply.
                string cipher = http.PostAsync("Service/getRequestInfo", new System.Net.Http.StringContent("\"<PidData/>\"", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result.Trim('"');
                var pid = http.PostAsync("Service/GetFacePidData", new System.Net.Http.StringContent("\"<PidOptions/>\"", Encoding.UTF8, "application/json"));
                // The posted JSON string reaches the peer without its quotes: 13 characters of
                // "<PidOptions/>".
                Assert.Equal("00200013<PidOptions/>", ReadFrame(radio));
                // "D5" pads the length to five digits. The service answers the HTTP call with the
                // decrypted "<PidData/>".
                Write(radio, "002" + cipher.Length.ToString("D5") + cipher);
                Assert.Equal("\"<PidData/>\"", pid.Result.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void V18_APipeClientLeavingBeforeItsReplyKeepsThePeer()
        {
            using (var service = Start())
            using (var peer = new TcpClient("127.0.0.1", RadioPort))
            {
                var radio = peer.GetStream();
                service.WaitFor("Bluetooth Client connected");
                // The pipe client closes right after writing, before any reply can come back.
                using (var pipe = Pipe()) Write(pipe, "00100007GPSDATA");
                Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                System.Threading.Thread.Sleep(500);
                Write(radio, "00100003ONE");
                // ONE arrives while no pipe client is connected, and the sleeps give the bridge
                // time to handle it.
                System.Threading.Thread.Sleep(1000);
                using (var pipe = Pipe())
                {
                    Write(pipe, "00100007GPSDATA");
                    Assert.Equal("00100007GPSDATA", ReadFrame(radio));
                    Write(radio, "00100003TWO");
                    // The next client gets TWO, so the peer link stayed up and ONE was not handed
                    // to the new client.
                    Assert.Equal("00100003TWO", Read(pipe, 11));
                }
            }
        }

        [Fact]
        public void V18_WithNoPeerThePipeGetsTheEmptyReplyAtOnce()
        {
            using (Start())
            using (var pipe = Pipe())
            {
                Write(pipe, "00200003abc");
                // With no peer connected, the reply is the request's prefix with a zero length.
                Assert.Equal("00200000", Read(pipe, 8));
            }
        }
    }
}
