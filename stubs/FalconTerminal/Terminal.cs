// Stand-in for the Evolute Falcon terminal, the Bluetooth serial-port device that BrimeBex drives:
// it listens on the loopback port BLUETOOTH_PEER_PORT (environment, default 9370), which the
// Bluetooth stand-in's BluetoothClient.Connect reaches, and speaks the terminal's frames:
// - control frames 8A cmd .. 04: mode switch (answered 80, or 60 for a bad one), reset (back to
//   printer mode, answered 80), serial number, firmware version and identity;
// - printer mode: every other byte is printed, that is appended to the file FALCON_PRINT_FILE
//   (default falcon-print.bin in the working directory);
// - contact card and SAM modes: blocks 42 PCB LEN data EDC answered 24 PCB LEN status data EDC;
// - contactless mode: PN532 frames, answered with an ACK frame and then the response frame;
// - in any mode, eight AA bytes open the Bluetooth module's command mode (answered AA AA); each
//   two-byte command is answered with its first byte and 00, and 00 80 closes it. AA bytes are held
//   back from the printer until a byte that is not AA (or a pause) shows they are not that opening;
// - FALCON_EVENT_MS (default 3500, 0 = never) after it entered printer or FPS mode with nothing
//   sent since, it swipes a magstripe card (scrambled tracks) or sends a raw fingerprint image.
// The card in the readers is a test card (applications 1PAY.SYS.DDF01 and 2PAY.SYS.DDF01);
// FALCON_CARD=0 leaves the readers empty. Each frame handled is written as a line to stdout.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FalconTerminal
{
    internal sealed class Terminal
    {
        private const byte Printer = 0x92, Fps = 0x91, ContactCard = 0x93, SecondCard = 0x94, Sam = 0x90, Contactless = 0x98;
        private static readonly byte[] Modes = { 0x90, 0x91, 0x92, 0x93, 0x94, 0x96, 0x98, 0x99 };
        private static readonly string[] Tracks = { "B4111111111111111^FALCON/TEST CARD^30121010000000000", "4111111111111111=30121010000000000" };
        private static readonly byte[] Atr = { 0x3B, 0x68, 0x00, 0x00, 0x80, 0x66, 0xB0, 0x07, 0x01, 0x01, 0x77, 0x53 };
        private static readonly byte[] Uid = { 0x04, 0xA2, 0x3C, 0x91 };
        private static readonly string PrintFile = Setting("FALCON_PRINT_FILE", "falcon-print.bin");
        private static readonly bool CardIn = Setting("FALCON_CARD", "1") != "0";
        private static readonly int EventMs = int.Parse(Setting("FALCON_EVENT_MS", "3500"));
        private static readonly Random Random = new Random();

        private readonly Socket socket;
        private readonly NetworkStream stream;
        private byte mode = Printer;
        private int pushed = -1, last = -1;
        private DateTime? due;
        private bool powered, targetSelected, module;
        private int escapes;
        private FileStream print;

        private Terminal(TcpClient client)
        {
            socket = client.Client;
            stream = client.GetStream();
            stream.ReadTimeout = 5000;
        }

        private static string Setting(string name, string value)
        {
            return Environment.GetEnvironmentVariable(name) ?? value;
        }

        private static void Log(string line)
        {
            Console.WriteLine("terminal: " + line);
        }

        private static void Main()
        {
            int port = int.Parse(Setting("BLUETOOTH_PEER_PORT", "9370"));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("listening on 127.0.0.1:" + port);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var terminal = new Terminal(client);
                    try { terminal.Run(); }
                    catch (IOException) { }
                    catch (SocketException) { }
                    finally { terminal.print?.Dispose(); }
                }
            }
        }

        private int Next()
        {
            int b = pushed;
            pushed = -1;
            if (b < 0) b = stream.ReadByte();
            if (b < 0) throw new IOException("closed");
            return b;
        }

        private byte[] Next(int count)
        {
            var bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = (byte)Next();
            return bytes;
        }

        private void Send(params byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private void Run()
        {
            while (true)
            {
                if (pushed < 0 && !socket.Poll(100000, SelectMode.SelectRead))
                {
                    Held();
                    print?.Flush();
                    if (due <= DateTime.Now) Event();
                    continue;
                }
                int b = Next();
                Frame(b);
                last = b;
            }
        }

        private void Frame(int b)
        {
            if (module)
            {
                var command = new[] { (byte)b, (byte)Next() };
                Log("bluetooth module " + BitConverter.ToString(command));
                module = command[1] != 0x80;
                Send(command[0], 0x00);
                return;
            }
            if (b == 0xAA)
            {
                if (++escapes < 8) return;
                escapes = 0;
                module = true;
                due = null;
                Log("bluetooth module command mode");
                Send(0xAA, 0xAA);
                return;
            }
            Held();
            if (b == 0x8A)
            {
                int command = Next();
                if (Control(command)) return;
                pushed = command;
            }
            if (mode == Printer) Print(b);
            else if (b == 0x42 && (mode == ContactCard || mode == SecondCard || mode == Sam)) Block();
            else if (b == 0xFF && last == 0x00 && mode == Contactless) Pn532();
        }

        private void Print(int b)
        {
            if (print == null) print = new FileStream(PrintFile, FileMode.Append);
            print.WriteByte((byte)b);
            due = null;
        }

        /// <summary>Prints the AA bytes held back while they could still open the module's command mode.</summary>
        private void Held()
        {
            for (; escapes > 0; escapes--)
                if (mode == Printer) Print(0xAA);
        }

        private bool Control(int command)
        {
            switch (command)
            {
                case 0xC8:
                    Next();
                    Log("reset");
                    Switch(Printer);
                    return true;
                case 0xC9:
                    var frame = Next(3);
                    if (Modes.Contains(frame[0]) && frame[2] == (0xC9 ^ frame[0] ^ 0x04))
                    {
                        Log("mode " + frame[0].ToString("X2"));
                        Switch(frame[0]);
                    }
                    else Send(0x60);
                    return true;
                case 0xCA:
                    Next();
                    Log("firmware version");
                    Send(new byte[] { 0x8A, 0xCA }.Concat(Encoding.ASCII.GetBytes("FALCON V1.9")).Concat(new byte[] { 0x04 }).ToArray());
                    return true;
                case 0xCD:
                    var query = Next(2);
                    Log("query " + query[0].ToString("X2"));
                    if (query[0] == 0x99) Send(new byte[] { 0x8A, 0xCD, 0x99 }.Concat(Encoding.ASCII.GetBytes("FIMP00012345")).Concat(new byte[] { 0x04 }).ToArray());
                    // Identity: byte 4 says which readers are fitted (FPS, contact card, SAM).
                    if (query[0] == 0x95) Send(0x8A, 0xCD, 0x95, 0x00, 0x23, 0x04);
                    return true;
            }
            return false;
        }

        private void Switch(byte newMode)
        {
            mode = newMode;
            powered = targetSelected = false;
            due = EventMs > 0 ? DateTime.Now.AddMilliseconds(EventMs) : (DateTime?)null;
            Send(0x80);
        }

        private void Event()
        {
            due = null;
            var out_ = new MemoryStream();
            if (mode == Printer)
            {
                Log("magstripe swipe");
                for (int t = 0; t < Tracks.Length; t++)
                {
                    out_.WriteByte(0x8A);
                    out_.WriteByte((byte)(0xD0 + t));
                    for (int j = 0; j < Tracks[t].Length; j++) out_.WriteByte(Scramble(Tracks[t][j], j));
                    out_.WriteByte(0x04);
                }
            }
            else if (mode == Fps)
            {
                Log("fingerprint image");
                const int cols = 256, rows = 400;
                out_.Write(new byte[] { 0x00, 0x0A, rows & 0xFF, rows >> 8, cols & 0xFF, cols >> 8, 0, 0, 0, 0, 0x2C, 0x08 }, 0, 12);
                for (int y = 0; y < rows; y++)
                    for (int x = 0; x < cols; x++)
                        out_.WriteByte((byte)(128 + 100 * Math.Sin(Math.Sqrt((x - 128) * (x - 128) + (y - 200) * (y - 200) * 0.6) / 2.5)));
            }
            Send(out_.ToArray());
        }

        /// <summary>The magstripe head's scrambling: the inverted byte rotated left by a key's bits.</summary>
        private static byte Scramble(char c, int index)
        {
            int value = ~c & 0xFF, shift = "IMPRESSIVE"[index % 10] & 7;
            return (byte)((value << shift | value >> (8 - shift)) & 0xFF);
        }

        private void Block()
        {
            int pcb = Next(), length = Next();
            var data = Next(length);
            int edc = Next();
            byte status = 0x00;
            var reply = new byte[0];
            if ((data.Aggregate(0x42 ^ pcb ^ length, (x, d) => x ^ d)) != edc) status = 0x1D;
            else if (data.Length == 0) status = 0x04;
            else if (data[0] == 0x12)
            {
                if (CardIn) { powered = true; reply = Atr; }
                else status = 0xFB;
            }
            else if (data[0] == 0x11) powered = false;
            else if (data[0] == 0x17) reply = new byte[] { (byte)(!CardIn ? 0x00 : powered ? 0x06 : 0x04) };
            else if (data[0] == 0x15)
            {
                if (!CardIn) status = 0xFB;
                else if (!powered) status = 0x15;
                else
                {
                    reply = Apdu(data.Skip(1).ToArray());
                    if (reply[reply.Length - 2] != 0x90) status = 0xE7;
                }
            }
            else status = 0x04;
            Log("card block " + data.FirstOrDefault().ToString("X2") + " status " + status.ToString("X2"));
            var frame = new byte[] { 0x24, (byte)pcb, (byte)(reply.Length + 1), status }.Concat(reply).ToList();
            frame.Add(frame.Aggregate((byte)0, (x, d) => (byte)(x ^ d)));
            Send(frame.ToArray());
        }

        private void Pn532()
        {
            int length = Next(), lcs = Next();
            var data = Next(length);
            int dcs = Next();
            Next();
            if (((length + lcs) & 0xFF) != 0 || ((data.Sum(d => d) + dcs) & 0xFF) != 0 || length < 2 || data[0] != 0xD4)
            {
                Send(0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00);
                return;
            }
            byte[] reply;
            switch (data[1])
            {
                case 0x14: reply = new byte[0]; break;
                case 0x60:
                    targetSelected = CardIn;
                    reply = CardIn ? new byte[] { 0x01, 0x20, 0x09, 0x01, 0x00, 0x04, 0x20, 0x04 }.Concat(Uid).ToArray() : new byte[] { 0x00 };
                    break;
                case 0x40:
                    reply = targetSelected ? new byte[] { 0x00 }.Concat(Apdu(data.Skip(3).ToArray())).ToArray() : new byte[] { 0x27 };
                    break;
                case 0x16: targetSelected = false; reply = new byte[] { 0x00 }; break;
                default: reply = new byte[] { 0x27 }; break;
            }
            Log("pn532 " + data[1].ToString("X2"));
            var body = new byte[] { 0xD5, (byte)(data[1] + 1) }.Concat(reply).ToArray();
            var frame = new byte[] { 0x00, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0x00, 0x00, 0xFF, (byte)body.Length, (byte)-body.Length }
                .Concat(body).Concat(new byte[] { (byte)-body.Sum(d => d), 0x00 }).ToArray();
            Send(frame);
        }

        /// <summary>The test card: SELECT by name of its applications, GET CHALLENGE.</summary>
        private static byte[] Apdu(byte[] apdu)
        {
            if (apdu.Length >= 5 && apdu[1] == 0xA4 && apdu[2] == 0x04)
            {
                var name = apdu.Skip(5).Take(apdu[4]).ToArray();
                string text = Encoding.ASCII.GetString(name);
                if (text != "1PAY.SYS.DDF01" && text != "2PAY.SYS.DDF01") return new byte[] { 0x6A, 0x82 };
                return new byte[] { 0x6F, (byte)(name.Length + 2), 0x84, (byte)name.Length }.Concat(name).Concat(new byte[] { 0x90, 0x00 }).ToArray();
            }
            if (apdu.Length >= 5 && apdu[1] == 0x84)
            {
                var challenge = new byte[apdu[4]];
                Random.NextBytes(challenge);
                return challenge.Concat(new byte[] { 0x90, 0x00 }).ToArray();
            }
            return new byte[] { 0x6D, 0x00 };
        }
    }
}
