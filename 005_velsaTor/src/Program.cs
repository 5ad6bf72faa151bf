/*
 * Runs a background process that self-hosts the Web API and relays command frames from a local
 * named pipe to a Bluetooth serial peer, then passes the peer's reply back through the pipe. The
 * main thread owns the Bluetooth side: it accepts one peer at a time, waits for a posted command,
 * writes it and blocks until the reply frame arrives. A second thread reads frames from the pipe,
 * posts each one in tlvCommand and waits on commandProcessedEvent with a timeout chosen by the
 * frame's tag; if that wait fails, it answers with an empty frame itself. locker guards the posted
 * command and the connection flag, and pipeLock guards the pipe stream, so that a command is not
 * answered both by the peer and with an empty frame.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Microsoft.Owin.Hosting;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Drawing;
using System.Windows.Forms;

namespace velsaTor
{
    /// <summary>
    /// All shared state is held in static fields, because the main thread and the pipe thread
    /// communicate only through them.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The pipe thread sets this when it posts a command while a peer is connected, and the
        /// Bluetooth loop waits on it in one-second slices; it is auto-reset, so each Set releases
        /// one wait.
        /// </summary>
        static AutoResetEvent commandReceivedEvent = new AutoResetEvent(false);
        /// <summary>
        /// The Bluetooth loop sets this after answering the current command; the pipe thread waits
        /// on it with the tag's timeout, or checks it with a zero timeout to take a signal that
        /// arrived just after that wait ended.
        /// </summary>
        static AutoResetEvent commandProcessedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards tlvCommand and bluetooth_state; where both locks are taken, both threads take
        /// pipeLock first, then this one.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Guards pipeServer and serialises the replies that the two threads write to the pipe.
        /// </summary>
        private static readonly object pipeLock = new object();
        /// <summary>
        /// True only from the moment a Bluetooth client is accepted until its loss is noticed; the
        /// pipe thread reads it to decide whether to signal a command at all.
        /// </summary>
        private static bool bluetooth_state = false;
        // For hiding and showing the console
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        [STAThread]
        static void Main()
        {
            // The Port setting must exist, because a missing key leaves appPort null and the
            // ToString call throws before the host starts.
            var appPort = System.Configuration.ConfigurationManager.AppSettings["Port"];
            // The web host listens over HTTPS on localhost only, with the routes set in
            // OwinStartup.
            WebApp.Start<OwinStartup>("https://localhost:" + appPort.ToString() + "/");
            ShowWindow(GetConsoleWindow(), SW_HIDE);
            Console.WriteLine("Server is running on port " + appPort.ToString());
            NotifyUserForRDSSuccess();
            // In normal operation this call does not return, because it loops on the main thread
            // handling Bluetooth connections.
            StartBluetoothListener();
            Console.ReadLine();
        }
        /// <summary>
        /// Shows a one-off tray balloon; when the balloon closes, the icon hides and disposes
        /// itself so it does not remain in the notification area.
        /// </summary>
        public static void NotifyUserForRDSSuccess()
        {
            try
            {
                NotifyIcon notifyIcon = new NotifyIcon
                {
                    Visible = true,
                    Icon = System.Drawing.SystemIcons.Information
                };
                notifyIcon.ShowBalloonTip(60000, "iWinNAC", "Ixveren Win Native Access Client Service started successfully.", ToolTipIcon.Info);

                notifyIcon.BalloonTipClosed += (sender, e) =>
                {
                    NotifyIcon ni = (NotifyIcon)sender;
                    ni.Visible = false;   
                    ni.Dispose();         
                };
            }
            catch
            {
                // Ignore if GUI is not allowed (session 0 isolation).
            }
        }

        /// <summary>
        /// Each pass of the outer loop builds a fresh listener, and any exception from setup,
        /// accept, send, receive or frame parsing lands in the catch, which stops the listener and
        /// retries after two seconds.
        /// </summary>
        public static void StartBluetoothListener()
        {
            // Named pipe listener in a separate thread
            Thread namedPipeThread = new Thread(() => NamedPipeListener(CancellationToken.None));
            namedPipeThread.Start();

            while (true)
            {
                try
                {
                    lock (locker)
                    {
                        // The flag is cleared before every restart, so the pipe thread answers
                        // commands empty while no peer is connected.
                        bluetooth_state = false;
                    }

                    // A new listener is built on every pass because the catch stops and discards
                    // the old one; it advertises the serial port profile under the given service
                    // name.
                    listener = new BluetoothListener(BluetoothService.SerialPort)
                    {
                        ServiceName = "MySPPService"
                    };

                    if (!IsBluetoothAvailable())
                    {
                        Console.WriteLine("Bluetooth OFF or unavailable. Waiting...");
                        // Polls once a second, and with CancellationToken.None it waits until the
                        // radio is back on.
                        WaitForBluetoothOn(CancellationToken.None);
                    }

                    Console.WriteLine("Initializing BluetoothListener...");
                    listener.Start();
                    Console.WriteLine("BluetoothListener started. Waiting for client...");

                    while (true)
                    {
                        // Checked before each accept, so a radio that is switched off between
                        // clients sends control to the catch and the outer loop rebuilds the
                        // listener.
                        if (!IsBluetoothAvailable())
                        {
                            throw new IOException("Bluetooth turned off during operation.");
                        }

                        Console.WriteLine("Waiting for a Bluetooth client to connect...");

                        // Blocks until a peer connects; only one peer is served at a time, and the
                        // using disposes it once the command loop breaks.
                        using (BluetoothClient client = listener.AcceptBluetoothClient())
                        {
                            Console.WriteLine("Bluetooth Client connected!");
                            lock (locker)
                            {
                                bluetooth_state = true;
                            }

                            peerStream = client.GetStream();

                            while (true)
                            {
                                // The one-second wait also serves as a heartbeat: when no command
                                // arrives the link is probed, so an idle peer receives one zero
                                // byte each second.
                                if (!commandReceivedEvent.WaitOne(1000))
                                {
                                    if (IsBluetoothConnected(peerStream))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        Console.WriteLine("Bluetooth connection lost.");
                                        lock (locker)
                                        {
                                            bluetooth_state = false;
                                        }
                                        // break leaves only the command loop; the using disposes
                                        // the client and the inner loop goes back to accepting.
                                        break;
                                    }
                                }
                                byte[] command;
                                lock (locker)
                                {
                                    // Read under locker because the pipe thread may withdraw the
                                    // command once its own wait has ended.
                                    command = tlvCommand;
                                }
                                // The pipe thread withdraws a command whose wait has ended.
                                if (command == null) continue;

                                Console.WriteLine("Bluetooth Command to be sent: " + Encoding.ASCII.GetString(command));
                                try
                                {
                                    peerStream.Write(command, 0, command.Length);
                                    peerStream.Flush();
                                }
                                catch (IOException)
                                {
                                    Console.WriteLine("Bluetooth write failed. Exiting connection loop.");
                                    lock (locker) bluetooth_state = false;
                                    break;
                                }

                                // Blocks this thread until the peer's full frame arrives; an early
                                // end of stream or a length field that is not a number throws out
                                // to the outer catch, and the pipe thread then sends its empty
                                // reply when its wait runs out.
                                byte[] response = ReceiveTLVFromBluetooth(peerStream).GetAwaiter().GetResult();
                                // Holding pipeLock keeps pipeServer from being cleared during the
                                // write, and the pipe thread from answering this command empty.
                                lock (pipeLock)
                                {
                                    // A reply that comes after the pipe thread's wait has ended
                                    // (it withdrew the command and sent the empty reply) is
                                    // dropped and not signalled.
                                    lock (locker)
                                    {
                                        // The comparison is by reference, so a command that was
                                        // withdrawn, or replaced by a newer one, no longer
                                        // matches, and continue releases both locks and goes back
                                        // to waiting.
                                        if (tlvCommand != command) continue;
                                        tlvCommand = null;
                                    }
                                    // pipeServer is null between pipe clients, and a client may
                                    // leave before its reply. The reply is then dropped, but the
                                    // pipe thread is still signalled.
                                    try
                                    {
                                        if (pipeServer != null && pipeServer.IsConnected)
                                        {
                                            pipeServer.Write(response, 0, response.Length);
                                            pipeServer.Flush();
                                        }
                                    }
                                    catch (IOException)
                                    {
                                    }
                                    // The signal is set while pipeLock is still held, so the pipe
                                    // thread either sees it in its timed wait or takes it with its
                                    // zero-timeout check under the same lock.
                                    commandProcessedEvent.Set();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The listener is stopped and dropped so that the next pass builds a new one,
                    // and the two-second pause keeps a lasting fault from spinning the loop.
                    Console.WriteLine("Error: " + ex.Message);

                    if (listener != null)
                    {
                        try { listener.Stop(); } catch { }
                        listener = null;
                    }
                    Thread.Sleep(2000);
                }
            }

        }

        /// <summary>
        /// Probes the link by writing one zero byte; an I/O error or a disposed stream during that
        /// write means the peer is gone.
        /// </summary>
        private static bool IsBluetoothConnected(Stream stream)
        {
            try
            {
                if (stream == null || !stream.CanWrite) return false;

                byte[] testData = Encoding.ASCII.GetBytes("\0");
                stream.Write(testData, 0, testData.Length);
                stream.Flush();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Written by the pipe thread and read by the Bluetooth loop, both under locker. Null once
        /// the command is answered or withdrawn.
        /// </summary>
        private static byte[] tlvCommand;
        // Pipe stream:
        private static NamedPipeServerStream pipeServer;
        // Peer stream:
        private static Stream peerStream;
        // Bluetooth server:
        private static BluetoothListener listener;

        /// <summary>
        /// Serves one pipe client at a time: each pass creates the single-instance pipe, publishes
        /// it for the Bluetooth loop and reads frames until the client leaves, and the using
        /// disposes the pipe before the next pass creates it again.
        /// </summary>
        private static void NamedPipeListener(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                using (var tempPipe = new NamedPipeServerStream(
                    "CommandPipe",            // Pipe name      
                    PipeDirection.InOut,      // Both ways      
                    1,                        // Max instances  
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous
                ))
                {
                    lock (pipeLock)
                    {
                        pipeServer = tempPipe;
                    }

                    try
                    {

                        Console.WriteLine("Waiting for pipe client...");
                        // With CancellationToken.None this waits until a client connects.
                        tempPipe.WaitForConnectionAsync(token).Wait(token);
                        Console.WriteLine("Pipe client connected.");

                        while (tempPipe.IsConnected && !token.IsCancellationRequested)
                        {
                            
                            // Each frame is an 8-byte header, made of 3 tag bytes and then 5 ASCII
                            // decimal digits giving the value length, followed by the value; a
                            // header ending in "00012" means 12 value bytes and a 20-byte frame.
                            byte[] header = new byte[8];
                            // A client that has disconnected reads 0 here, which ends this
                            // client's loop.
                            if (tempPipe.Read(header, 0, 8) < 8) break;
                            byte[] tag = new byte[3];
                            Array.Copy(header, 0, tag, 0, 3);
                            byte[] tempLenBytes = new byte[5];
                            Array.Copy(header, 3, tempLenBytes, 0, 5);
                            string lengthStr = Encoding.ASCII.GetString(tempLenBytes);
                            int length = int.Parse(lengthStr);
                            byte[] value = new byte[length];
                            int bytesRead = 0;

                            while (bytesRead < length)
                            {
                                int read = tempPipe.Read(value, bytesRead, length - bytesRead);
                                if (read <= 0) break;
                                bytesRead += read;
                            }

                            // The whole frame, header included, is forwarded to the peer
                            // unchanged.
                            byte[] fullTLV = new byte[8 + length];
                            Buffer.BlockCopy(header, 0, fullTLV, 0, 8);
                            Buffer.BlockCopy(value, 0, fullTLV, 8, length);

                            lock (locker)
                            {
                                // The command is posted before the connection flag is read, so the
                                // Bluetooth loop finds it as soon as it is signalled.
                                tlvCommand = fullTLV;
                            }
                            bool btconnected;
                            lock (locker)
                            {
                                btconnected = bluetooth_state;
                            }
                            // With no peer connected the event is not set, and the command is
                            // answered empty at once below.
                            if (btconnected)
                            {
                                commandReceivedEvent.Set();
                            }
                            string commandTag = Encoding.ASCII.GetString(tag);
                            // Tag "002" waits 100 seconds for the peer's reply; every other tag,
                            // "001" included, waits 12 seconds.
                            int timeout = 12000;
                            if (commandTag == "001")
                            {
                                timeout = 12000;
                            }
                            else if (commandTag == "002")
                            {
                                timeout = 100000;
                            }

                            // When no peer is connected the condition short-circuits and the timed
                            // wait is skipped.
                            if (!btconnected || !commandProcessedEvent.WaitOne(timeout))
                            {
                                Console.WriteLine($"btdevice_state : {btconnected.ToString()}");
                                // Clears a command signal that the Bluetooth loop has not taken
                                // yet; the command it pointed to is withdrawn below in any case.
                                commandReceivedEvent.Reset();
                                Console.WriteLine("Main thread did not respond in time. Sending empty response.");
                                // The empty reply repeats the request's tag with length "00000",
                                // which makes an 8-byte frame with no value.
                                byte[] finalData = new byte[8];
                                byte[] lengthBytes = Encoding.UTF8.GetBytes("00000");
                                Buffer.BlockCopy(tag, 0, finalData, 0, 3);
                                Buffer.BlockCopy(lengthBytes, 0, finalData, 3, 5);
                                // Holding pipeLock keeps pipeServer from being cleared during the
                                // write. The command is withdrawn, so the Bluetooth loop drops a
                                // later reply; a reply it wrote after the wait ended is answer
                                // enough, and its signal is taken here.
                                lock (pipeLock)
                                {
                                    lock (locker)
                                    {
                                        tlvCommand = null;
                                    }
                                    if (!commandProcessedEvent.WaitOne(0) && pipeServer != null && pipeServer.IsConnected)
                                    {
                                        pipeServer.Write(finalData, 0, finalData.Length);
                                        pipeServer.Flush();
                                    }
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Reached only through a cancelled token; with CancellationToken.None the
                        // listener runs for the life of the process.
                        break; // Cancelled
                    }
                    catch (IOException ex)
                    {
                        // An I/O error ends only this client: the pipe is disposed and a new one
                        // is created on the next pass.
                        Console.WriteLine("Pipe I/O error: " + ex.Message);
                    }

                    Console.WriteLine("Pipe client disconnected.");
                    lock (pipeLock)
                    {
                        // Cleared so that the Bluetooth loop drops replies instead of writing to a
                        // pipe that is being disposed.
                        pipeServer = null;
                    }
                }

            }
            Console.WriteLine("Pipe listener exiting.");
        }

        /// <summary>
        /// Any exception from creating the client or reading the primary radio counts as
        /// unavailable, as does a missing radio or one that is powered off.
        /// </summary>
        private static bool IsBluetoothAvailable()
        {
            try
            {
                var client = new BluetoothClient();
                var radio = BluetoothRadio.PrimaryRadio;
                return radio != null && radio.Mode != RadioMode.PowerOff;
            }
            catch
            {
                return false;
            }
        }

        private static void WaitForBluetoothOn(CancellationToken token)
        {
            while (!IsBluetoothAvailable())
            {
                token.ThrowIfCancellationRequested();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The timeout covers all reads together, not each read. Fewer than count bytes are
        /// returned only when the stream ends. The awaits do not come back on the caller's
        /// context: the main thread blocks on them, and the tray icon may have given it a UI
        /// context that nothing pumps.
        /// </summary>
        public static async Task<int> ReadExactAsync(Stream stream, byte[] buffer, int offset, int count, int timeoutMs)
        {
            int totalRead = 0;

            using (var cts = new CancellationTokenSource(timeoutMs))
            {
                while (totalRead < count)
                {
                    int read = await stream.ReadAsync(buffer, offset + totalRead, count - totalRead, cts.Token).ConfigureAwait(false);
                    if (read == 0) break; // EOF
                    totalRead += read;
                }
            }

            return totalRead;
        }


        /// <summary>
        /// Reads one frame from the peer in the same layout as pipe frames; the header may take up
        /// to 50 seconds to arrive, and the value then gets a further 10 seconds.
        /// </summary>
        static async Task<byte[]> ReceiveTLVFromBluetooth(Stream stream)
        {
            byte[] header = new byte[8];
            int headerBytesRead = await ReadExactAsync(stream, header, 0, 8, 50000).ConfigureAwait(false);
            // Fewer than 8 bytes means the peer's stream ended, and the IOException sends the main
            // loop to its restart path.
            if (headerBytesRead < 8) throw new IOException("Failed to read header");

            byte[] tag = new byte[3];
            Array.Copy(header, 0, tag, 0, 3);

            byte[] tempLenBytes = new byte[5];
            Array.Copy(header, 3, tempLenBytes, 0, 5);
            string lengthStr = Encoding.ASCII.GetString(tempLenBytes);
            int length = int.Parse(lengthStr);

            byte[] value = new byte[length];
            int bytesRead = 0;

            // ReadExactAsync returns short only at the end of the stream, so a second pass here
            // reads 0 and throws.
            while (bytesRead < length)
            {
                int read = await ReadExactAsync(stream, value, bytesRead, length - bytesRead, 10000).ConfigureAwait(false);
                if (read <= 0) throw new IOException("Bluetooth stream ended unexpectedly");
                bytesRead += read;
            }

            byte[] fullTLV = new byte[8 + length];
            Buffer.BlockCopy(header, 0, fullTLV, 0, 8);
            Buffer.BlockCopy(value, 0, fullTLV, 8, length);

            // The header is returned with the value, so the pipe client receives the peer's frame
            // exactly as it was sent.
            return fullTLV;
        }

        private static readonly SemaphoreSlim streamSemaphore = new SemaphoreSlim(1, 1);
    }

}
