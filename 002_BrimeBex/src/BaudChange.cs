/*
 * Drives fixed byte commands over a NetworkStream taken from a Setup object to move attached
 * peripherals, and then the Bluetooth link, to a new baud rate, or to reset the peripherals. Every
 * exchange goes through sendrecv, which drains stale input, writes one command and reads a fixed
 * number of reply bytes. Callers compare the hex text of each reply with expected values. Setup
 * supplies the stream, the current mode, mode switching and device reset, and this class sets
 * flags on it that report resets and needed reader toggles. iSwitchBT1152 continues the step
 * numbering from the static lastStepCount left by iSwitchPeripheral1152, and each method records
 * its progress in a text log read through the getters.
 */
using System.Net.Sockets;
using System;
using System.Linq;
using System.Threading;
using System.IO;

namespace BrimeBex
{
    public class BaudChange
    {
        /// <summary>
        /// Prefix for every console line this class writes, built from Setup.SDK.
        /// </summary>
        private static readonly string TAG = Setup.SDK + "BaudChange ";
        /// <summary>
        /// Read once from Setup.help when the type initializes; all the verbose console output
        /// below depends on this copy, so it must be set on BaudChange itself to change logging
        /// afterwards.
        /// </summary>
        public static bool help = Setup.help;
        /// <summary>
        /// Stream that every command is written to and every reply is read from; it is taken from
        /// Setup in the constructor and replaced by InitializeBaudStreams when Setup reports a new
        /// stream.
        /// </summary>
        NetworkStream mstream = null;
        /// <summary>
        /// Result codes of the public methods. Success is 10, not 0, so callers must compare with
        /// BC_SUCCESS; inside this class a 0 from Setup.iModeChange is what counts as a successful
        /// mode change.
        /// </summary>
        public const int BC_SUCCESS = 10;
        public const int BC_FAILURE = -1;
        public const int BC_PARAM_ERROR = -2;
        public const int BC_ILLEGAL_LIBRARY = -50;
        public const int BC_DEMO_VERSION = -51;
        public const int BC_INACTIVE_PERIPHERAL = -52;
        public const int BC_INVALID_DEVICE_ID = -53;
        public const int BC_DO_PERIPHERAL_CHANGE = -11;
        /// <summary>
        /// Returns the step-by-step text log of the last iSwitchPeripheral1152 call; each call
        /// overwrites it at its start and appends one line per step it reaches.
        /// </summary>
        public string getLogSwitchPeriphral()
        {
            return this.sLogSwitchPeriphral;
        }
        /// <summary>
        /// Returns the text log of the last iSwitchBT1152 call, which that method restarts at its
        /// first step.
        /// </summary>
        public string getLogSwitchBT()
        {
            return this.sLogSwitchBT;
        }
        private const int COM_FAIL = -123;
        private const int COM_DEMO_MODE = -51;
        private string sLogSwitchPeriphral = "";
        private string sLogSwitchBT = "";
        private long junktimeOut = 600;
        private Setup gSetup;
        private static volatile Boolean toWaitCommStopRecv = false;
        private System.Timers.Timer junktimer;
        private System.Timers.Timer junktask;
        private volatile Boolean toWaitForJunkAvailability;
        /// <summary>
        /// Fixed command frames sent unchanged through sendrecv; the methods below choose which one
        /// to send, how many reply bytes to read for it and which replies count as success.
        /// </summary>
        private static byte[] SCModePri =
        {
          0x8a, 0xc9, 0x93, 4, 0x5e
        };
        private static byte[] SCModeSec =
        {
          0x8a, 0xc9, 0x94, 4, 0x59
        };
        private static byte[] SCBaudChangeF6 =
        {
          0x42, 0x00, 0x02, 0x0a, 0x00, 0x4a
        };
        private static byte[] SCBaudChangeE6 =
        {
          0x42, 0x40, 0x02, 0x0a, 0x00, 0x0a
        };
        private static byte[] FpsMode = { 0x8a, 0xc9, 0x91, 0x04, 0x5c };
        private static byte[] FpsBaudChange =
        {
          0x02, 0x61, 0x00, 0xee, 0x0d, 0x00, 0x06, 0x0a, 0x00, 0x00, 0xc2,
          0x01, 0x00, 0x08, 0x01, 0x00, 0x02, 0x00, 0x00, 0xfd, 0x3b, 0x1b, 0x03
        };
        private static byte[] FpsBaudChangeAck =
        {
          0x02, 0x62, 0x00
        };
        private static byte[] PrnMode = { 0x8a, 0xc9, 0x92, 0x04, 0x5f };
        private static byte[] PrnBaudChange = { 0x8a, 0xc7, 0x04 };
        private static byte[] BTBaudChange1 =
        {
          170, 170, 170, 170, 170, 170, 170, 170
        };
        private static byte[] BTBaudChange2 = { 0x01, 0x05 };
        private static byte[] BTBaudChange2Reset = { 0x01, 0x01 };
        private static byte[] BTBaudChange3 = { 0x00, 0x80 };
        private static byte[] RESETBaudChange = { 0x8a, 0xc8, 0x04 };
        private static byte[] TEST_PRINT = { 0x8a, 0xc1, 0x04 };
        /// <summary>
        /// Static, so it is shared by all instances: the last step number reached by a completed
        /// iSwitchPeripheral1152 run, from which iSwitchBT1152 continues its console numbering.
        /// </summary>
        private static int lastStepCount = 0;
        /// <summary>
        /// Requires a Setup with a live stream and throws otherwise, so an instance never starts
        /// without a stream.
        /// </summary>
        public BaudChange(Setup setup)
        {
            if (setup == null)
            {
                throw new Exception("Invalid Socket/Socket Not Initialized");
            }
            if (setup.getGlobalStream() == null)
            {
                throw new Exception("Invalid Socket/Socket Not Initialized");
            }
            gSetup = setup;
            mstream = setup.getGlobalStream();
            // Clearing the baud-changed flag marks the stream cached here as current until Setup
            // raises the flag again.
            gSetup.setIOstBaudChChanged(false);
        }
        /// <summary>
        /// Re-reads the stream from Setup and clears the baud-changed flag, so later calls skip the
        /// re-read until Setup sets the flag again.
        /// </summary>
        private void InitializeBaudStreams()
        {
            mstream = gSetup.getGlobalStream();
            gSetup.setIOstBaudChChanged(false);
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + "IO streams Baud-Change re initialized");
            }
        }

        /// <summary>
        /// Drains pending input, writes the command, then reads exactly resLen bytes in a blocking
        /// loop. Returns null when resLen is 0 or when any exception is caught, so callers must
        /// check for null.
        /// </summary>
        private byte[] sendrecv(string modmsg, byte[] data, byte resLen)
        {
            string tag = "sendrecv() - ";
            byte xbyte = 0;
            MemoryStream stm = new MemoryStream();
            byte[] @by = null;
            try
            {
                // Draining first keeps leftover bytes from an earlier exchange from being taken as
                // part of this reply, because replies are read by a fixed count and not by
                // framing.
                vFlushStream();
                mstream.Write(data, 0, data.Length);
                if (resLen > 0)
                {
                    // Reads one byte at a time, and ReadByte blocks until a byte arrives. If a
                    // read throws part way, the bytes gathered so far are dropped and null is
                    // returned, because the result is only built after the loop.
                    for (byte m = 0; m < resLen; ++m)
                    {
                        xbyte = (byte)mstream.ReadByte();
                        stm.WriteByte(xbyte);
                    }
                    @by = stm.ToArray();
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Response: " + BitConverter.ToString(@by));
                    }
                }
                else
                {
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Not reading any Response");
                    }
                }
            }
            catch (IOException ex)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "...Exc in Sending: " + ex);
                }
            }
            catch (FormatException ex)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "...no excep Exc in Sending: " + ex);
                }
            }
            catch (Exception exception)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception : " + exception);
                }
            }
            return @by;
        }
        /// <summary>
        /// Asks the unit which devices are fitted and returns the byte at index 4 of the six-byte
        /// reply, a bit set that iSwitchPeripheral1152 tests bit by bit.
        /// </summary>
        private int identityCmd()
        {
            var tag = "identityCmd() - ";
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Inside identity command");
            }

            // sendrecv drains the stream again before writing, so this early flush only clears
            // bytes that arrive during the 50 ms pause and the logging before it.
            this.vFlushStream();
            var @by = new byte[10];
            var identityCmd2 = new byte[]
            {
                138,
                205,
                149,
                4
            };
            toWaitCommStopRecv = false;
            int idResponse;
            try
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Identity command " + BitConverter.ToString(identityCmd2));
                }
                // A failed exchange comes back from sendrecv as null; indexing it below then
                // throws NullReferenceException, which leaves this method and is handled by the
                // catch in iSwitchPeripheral1152.
                Thread.Sleep(50);
                // The reply is 8A CD 95, two bytes and 04.
                @by = this.sendrecv("IdentityCommand", identityCmd2, 6);
                if (BaudChange.help)
                {
                    Console.WriteLine("response of", "identity command" + BitConverter.ToString(@by));
                }
            }
            catch (IOException ex)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception Generated...!" + ex);
                }
                return -1;
            }
            // Only the low 8 bits are kept, so idResponse is between 0 and 255 and is never
            // negative on this path.
            idResponse = (0xff & @by[4]);
            // The value is logged in decimal here, while iSwitchPeripheral1152 logs the same value
            // in hex.
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Response of identity command : " + idResponse.ToString());
            }
            return idResponse;
        }
        /// <summary>
        /// Puts the unit into printer mode if needed and sends the reset frame. A single 0x80 reply
        /// counts as success and tells Setup that the smart card and SAM readers were reset; any
        /// other reply, a failed mode change or an exception gives -1.
        /// </summary>
        public int iResetPeripheral9600()
        {
            var tag = "iResetPeripheral9600() - ";
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Doing RESET BAUD Change Peripheral to 9600..........!");
            }
            // The stream is fetched again only when Setup reports both that its global stream
            // changed and that a baud change happened.
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstBaudChChanged())
            {
                InitializeBaudStreams();
            }
            // Returns BC_INACTIVE_PERIPHERAL without sending anything when Setup reports no
            // printer stream change; otherwise Setup resets the device before the exchange.
            int verifyResult = iDoCommVerification();
            if (verifyResult != BC_SUCCESS)
            {
                return verifyResult;
            }
            vFlushStream();
            try
            {
                // Starts at 0, so when the unit is already in printer mode no mode command is sent
                // and the reset goes ahead.
                var mode = 0;
                if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_PRINTER)
                {
                    mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_PRINTER);
                }
                // A null reply from sendrecv makes BitConverter.ToString throw
                // ArgumentNullException, which the catch below turns into -1.
                if (mode == 0)
                {
                    // The reply is the single byte 80.
                    var esc = BitConverter.ToString(sendrecv("iResetPeripheral9600", RESETBaudChange, 1));
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "BAUD Change 9600 OVER..........! " + esc);
                    }
                    // BitConverter.ToString renders a single byte as two hex digits with no dash,
                    // so a one-byte reply of 0x80 reads "80".
                    if (esc.Equals("80"))
                    {
                        gSetup.setScrResetCmdOccoured(true);
                        gSetup.setSamResetCmdOccoured(true);
                        return BC_SUCCESS;
                    }
                    else return -1;
                }
                else return -1;

            }
            catch (Exception exception)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception : " + exception);
                }
                return -1;
            }
        }
        public int iResetBT9600()
        {
            var tag = "iResetBT9600() - ";
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Doing RESET BAUD Change Bluetooth to 9600..........!");
            }
            try
            {
                return BC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception: " + exception);
                }
                return -1;
            }
        }
        /// <summary>
        /// Runs the full peripheral baud change: printer mode, identity query and reset, then a
        /// mode change and baud command for each device the identity bits report, in the order
        /// primary smart card, FPS, secondary smart card and SAM, and finally the printer. Apart
        /// from the verification code, only a failed reset or an exception returns -1; failures in
        /// the per-device stages are written to sLogSwitchPeriphral, but the method still returns
        /// BC_SUCCESS.
        /// </summary>
        public int iSwitchPeripheral1152()
        {
            var tag = "iSwitchPeripheral1152() - ";
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Doing BAUD Change to 115200..........!");
            }
            sLogSwitchPeriphral = "BAUD Change to 115200\n";
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstBaudChChanged())
            {
                InitializeBaudStreams();
            }
            int verifyResult = iDoCommVerification();
            if (verifyResult != BC_SUCCESS)
            {
                return verifyResult;
            }
            // Step counter used only for numbered console output; its final value is saved to
            // lastStepCount.
            var count = 0;
            this.vFlushStream();
            try
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Printer Mode Command ");
                }
                // Shared by every stage below. A stage calls iModeChange only when Setup is not
                // already in the target mode; otherwise mode keeps the result of the previous
                // stage, and that result decides whether this stage's baud command is sent.
                var mode = 0;
                sLogSwitchPeriphral += "Sending Printer Mode Command\n";
                // Sent with a reply length of 0, so nothing is read back and the null that
                // sendrecv returns is ignored.
                byte[] data = sendrecv("iSwitchPeripheral1152", PrnMode, 0);
                sLogSwitchPeriphral += "Sending Identity Command\n";
                var idResponse = identityCmd();
                // Formats the identity value as two uppercase hex digits for the log; for example,
                // 35 becomes " 23 ".
                var s1 = string.Format(" {0:X2} ", idResponse);
                if (idResponse < 0)
                {
                    sLogSwitchPeriphral += "Identity Command Failed\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Periphrals Identification failed " + idResponse.ToString());
                    }
                    return -1;
                }
                else
                {
                    sLogSwitchPeriphral += "Identity Command Resp " + s1 + "\n";
                }
                System.Threading.Thread.Sleep(500);
                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Send Reset Command ");
                }
                sLogSwitchPeriphral += "Sending Reset Command\n";
                // The reset reply must be the single byte 0x80. A null reply makes the indexing
                // throw, and the outer catch turns that into -1. On success Setup is flagged for
                // smart card and SAM resets and switched back to printer mode, and the result of
                // that mode change is not checked.
                if (sendrecv("iSwitchPeripheral1152", RESETBaudChange, 1)[0x00] == 0x80)
                {
                    sLogSwitchPeriphral += "Reset Command Success\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Reset of Periphrals Done.......");
                    }
                    gSetup.setScrResetCmdOccoured(true);
                    gSetup.setSamResetCmdOccoured(true);
                    gSetup.iModeChange((int)BaudMode.IBC_MODE_PRINTER);
                }
                else
                {
                    sLogSwitchPeriphral += "Reset Command Failed\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Reset of Periphrals Failed");
                    }
                    return -1;
                }
                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Primary Smartcard Mode Change");
                }

                // Bit meanings, as logged below: bit 0 FPS, bit 1 primary smart card reader, bit 2
                // secondary reader, bit 5 SAM reader. For example, 0x23 (binary 100011) sets bits
                // 0, 1 and 5, so the FPS, primary and SAM stages run and the secondary stage is
                // skipped.
                if ((((0x01 & (idResponse >> 5)) == 1) && BaudChange.help))
                {
                    Console.WriteLine(TAG + tag + "Sam Reader is Present");
                }
                if ((((0x01 & (idResponse >> 2)) == 1) && BaudChange.help))
                {
                    Console.WriteLine(TAG + tag + "Secondary Smartcard Reader is Present");
                }
                if ((((0x01 & (idResponse >> 1)) == 1) && BaudChange.help))
                {
                    Console.WriteLine(TAG + tag + "Primary Smartcard Reader is Present");
                }
                if (((0x01 & (idResponse)) == 1) && BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "FPS is Present");
                }
                if (((0x01 & (idResponse >> 1)) == 1))
                {
                    sLogSwitchPeriphral += "Sending PSC Mode Command\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Primary Smartcard Reader is Present");
                    }
                    if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_PSCP)
                    {
                        sLogSwitchPeriphral += "PSC Mode Success\n";
                        mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_PSCP);
                    }

                    // If the unit was already in PSCP mode, mode still holds 0 from its
                    // initialisation, so the baud command is sent.
                    if (mode == 0)
                    {
                        sLogSwitchPeriphral += "PSC Mode Success\n";

                        if (help)
                        {
                            Console.WriteLine(TAG + tag + ": " + ++count + " : Smartcard BAUD Change");
                        }
                        sLogSwitchPeriphral += "Sending PSC Baud Change\n";
                        // The first try sends the F6 frame, and a one-byte reply of F6 or E6
                        // counts as success and tells Setup a smart card reader toggle is needed.
                        // Any other reply leads to one retry with the E6 frame; a second mismatch
                        // or a null reply is not recorded, and the sequence moves on.
                        var btch = sendrecv("BaudchangeF6", SCBaudChangeF6, 1);
                        if (btch != null)
                        {
                            var scbaudAck = BitConverter.ToString(btch);
                            if (BaudChange.help)
                            {
                                Console.WriteLine(TAG + tag + "<><>><><><><><<>>: Smartcard BAUD Change Resp: " + scbaudAck);
                            }
                            if (scbaudAck.Equals("F6") || scbaudAck.Equals("E6"))
                            {
                                gSetup.setScrToggleRequired(true);
                                if (BaudChange.help)
                                {
                                    Console.WriteLine(TAG + tag + "SC Baud change successful verification Ack");
                                }
                                sLogSwitchPeriphral += "PSC Baud Change Success\n";
                            }
                            else
                            {
                                sLogSwitchPeriphral += "PSC Baud Change Try Again\n";
                                var btch1 = sendrecv("iSwitchPeripheral1152", SCBaudChangeE6, 1);
                                if (btch1 != null)
                                {
                                    var scbaudAck1 = BitConverter.ToString(btch1);
                                    if (scbaudAck1.Equals("E6") || scbaudAck1.Equals("F6"))
                                    {
                                        sLogSwitchPeriphral += "PSC Baud Change Success\n";
                                        gSetup.setScrToggleRequired(true);
                                        if (BaudChange.help)
                                        {
                                            Console.WriteLine(TAG + tag + "SC Baud change successful verification Ack");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : FPS Mode Change");
                }
                // Allows at most two FPSC mode attempts one second apart: after a failed first try
                // failCount drops from 1 to 0, and the second pass breaks out whatever its result.
                var failCount = 1;
                if ((((0x01 & (idResponse >> 0)) == 1)))
                {
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "FPS is Present");
                    }
                    while ((true))
                    {
                        if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_FPSC)
                        {
                            sLogSwitchPeriphral += "<" + failCount + ">Sending FPS Mode Command\n";
                            mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_FPSC);
                        }
                        if (mode == 0 || failCount <= 0)
                        {
                            break;
                        }
                        failCount--;
                        Thread.Sleep(1000);
                    }
                    if (mode == 0)
                    {
                        sLogSwitchPeriphral += "FPS Mode Success\n";
                        if (help)
                        {
                            Console.WriteLine(TAG + tag + ": " + ++count + " : FPS BAUD Change");
                        }
                        sLogSwitchPeriphral += "Sending FPS Baud Change\n";
                        // Ten reply bytes are awaited. Any non-null reply is logged as a success,
                        // and the string comparison below only decides whether the console
                        // confirmation is printed.
                        var fpsBaudResp = sendrecv("iSwitchPeripheral1152", FpsBaudChange, 10);
                        if (fpsBaudResp != null)
                        {
                            sLogSwitchPeriphral += "FPS Baud Change Success\n";
                            var fpsBaudAck = BitConverter.ToString(fpsBaudResp);
                            if (fpsBaudAck.Equals("02E20002E100EE010000801B121B03"))
                            {
                                if (BaudChange.help)
                                {
                                    Console.WriteLine(TAG + tag + "FPS Baud change successful verification Ack");
                                }
                            }
                        }
                        if (help)
                        {
                            Console.WriteLine(TAG + tag + ": " + ++count + " : FPS Ack");
                        }
                        sLogSwitchPeriphral += "Sending FPS Ack\n";
                        // This frame is sent, and ten reply bytes are awaited, whether or not the
                        // previous reply arrived; the reply is discarded.
                        sendrecv("iSwitchPeripheral1152", FpsBaudChangeAck, 10);
                    }
                }
                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Secondary Smartcard Mode Change");
                }

                // Same two-try pattern as the primary reader stage, with SCP as the target mode.
                // When no mode change is needed, mode still holds the FPS stage's result, which
                // decides whether the baud frame is sent.
                if ((((0x01 & (idResponse >> 2)) == 1)))
                {
                    sLogSwitchPeriphral += "Sending SSC Mode Command\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "Secondary Smartcard Reader is Present");
                    }
                    if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_SCP)
                        mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_SCP);
                    if (mode == 0)
                    {
                        sLogSwitchPeriphral += "SSC Mode Success\n";
                        if (help)
                        {
                            Console.WriteLine(TAG + tag + ": " + ++count + " : Smartcard BAUD Change");
                        }
                        sLogSwitchPeriphral += "Sending SSC Baud Change\n";
                        // Uses the same F6 frame and accepts the same two replies as the primary
                        // stage, so both smart card stages set the same Setup toggle flag.
                        var btch = sendrecv("iSwitchPeripheral1152", SCBaudChangeF6, 1);
                        if (btch != null)
                        {
                            var scbaudAck = BitConverter.ToString(btch);
                            if (BaudChange.help)
                            {
                                Console.WriteLine(TAG + tag + "<><>><><><><><<>>: Smartcard BAUD Change Resp: " + scbaudAck);
                            }
                            if (scbaudAck.Equals("F6") || scbaudAck.Equals("E6"))
                            {
                                sLogSwitchPeriphral += "SSC Baud change success\n";
                                gSetup.setScrToggleRequired(true);
                                if (BaudChange.help)
                                {
                                    Console.WriteLine(TAG + tag + "SC Baud change successful verification Ack");
                                }
                            }
                            else
                            {
                                sLogSwitchPeriphral += "SSC Baud change again\n";
                                var btch1 = sendrecv("iSwitchPeripheral1152", SCBaudChangeE6, 1);
                                if (btch1 != null)
                                {
                                    var scbaudAck1 = BitConverter.ToString(btch1);
                                    if (scbaudAck1.Equals("E6") || scbaudAck1.Equals("F6"))
                                    {
                                        sLogSwitchPeriphral += "SSC Baud change success\n";
                                        gSetup.setScrToggleRequired(true);
                                        if (BaudChange.help)
                                        {
                                            Console.WriteLine(TAG + tag + "SC Baud change successful verification Ack");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // SAM stage: the same two-try baud exchange, but success sets Setup's SAM toggle
                // flag instead of the smart card one.
                if (((0x01 & (idResponse >> 5)) == 1))
                {
                    sLogSwitchPeriphral += "Sending SAM Mode Command\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "SAM Reader is Present");
                    }
                    if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_SAM)
                        mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_SAM);
                    if (mode == 0)
                    {
                        sLogSwitchPeriphral += "SAM Mode Success\n";
                        if (help)
                        {
                            Console.WriteLine(TAG + tag + ": " + ++count + " : SAM BAUD Change");
                        }
                        sLogSwitchPeriphral += "Sending SAM Baud Change\n";
                        var btch = sendrecv("iSwitchPeripheral1152", SCBaudChangeF6, 1);
                        if ((btch != null))
                        {
                            var scbaudAck = BitConverter.ToString(btch);
                            if (BaudChange.help)
                            {
                                Console.WriteLine(TAG + tag + "<><>><><><><><<>>: SAM BAUD Change Resp: " + scbaudAck);
                            }
                            if ((scbaudAck.Equals("F6") || scbaudAck.Equals("E6")))
                            {
                                sLogSwitchPeriphral += "SAM Baud change success\n";
                                gSetup.setSamToggleRequired(true);
                                if (BaudChange.help)
                                {
                                    Console.WriteLine(TAG + tag + "SAM Baud change successful verification Ack");
                                }
                            }
                            else
                            {
                                sLogSwitchPeriphral += "SAM Baud change again\n";
                                var btch1 = sendrecv("iSwitchPeripheral1152", SCBaudChangeE6, 1);
                                if ((btch1 != null))
                                {
                                    var scbaudAck1 = BitConverter.ToString(btch1);
                                    if ((scbaudAck1.Equals("E6") || scbaudAck1.Equals("F6")))
                                    {
                                        sLogSwitchPeriphral += "SAM Baud change success\n";
                                        gSetup.setSamToggleRequired(true);
                                        if (BaudChange.help)
                                        {
                                            Console.WriteLine(TAG + tag + "SAM Baud change successful verification Ack");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Printer Mode Change");
                }
                sLogSwitchPeriphral += "Sending Printer Mode Command\n";
                // The printer is switched last, and its baud frame is sent with a reply length of
                // 0, so no acknowledgement is read or checked.
                if (gSetup.iGetCurrentMode() != (int)BaudMode.IBC_MODE_PRINTER)
                {
                    mode = gSetup.iModeChange((int)BaudMode.IBC_MODE_PRINTER);
                }
                if (mode == 0)
                {
                    sLogSwitchPeriphral += "Printer Mode Success\n";
                    if (help)
                    {
                        Console.WriteLine(TAG + tag + ": " + ++count + " : Printer BAUD Change");
                    }
                    sLogSwitchPeriphral += "Sending Printer Baud Change\n";
                    sendrecv("iSwitchPeripheral1152", PrnBaudChange, 0);
                    sLogSwitchPeriphral += "Printer Baud Change Complete\n";
                }
                if (help)
                {
                    Console.WriteLine(TAG + tag + "Bluetooth BAUD Change process of peripherals is over please disconnect and reconnect the BT connection");
                }

                // Saved so that iSwitchBT1152 continues the numbering from here; it is reached
                // only on the path that returns BC_SUCCESS.
                lastStepCount = count;
                sLogSwitchPeriphral += "Baud Change PROCESS Complete\n";
                return BC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception : " + exception);
                }
                return -1;
            }
        }
        /// <summary>
        /// Sends three Bluetooth baud frames in turn, each expecting a two-byte reply. Only the
        /// first reply gates the rest: AA-AA lets the second and third frames go out, and any other
        /// non-null reply skips them but still returns BC_SUCCESS. A null first reply returns -1; a
        /// null second or third reply makes BitConverter.ToString throw, and the catch turns that
        /// into -1.
        /// </summary>
        public int iSwitchBT1152()
        {
            var tag = "iSwitchBT1152() - ";
            if (BaudChange.help)
            {
                Console.WriteLine(TAG + tag + "Doing BAUD Change..........!");
            }
            // Continues from the static step count left by the last completed
            // iSwitchPeripheral1152 run, or from 0 if none has completed.
            int count = lastStepCount;
            try
            {
                if (help)
                {
                    Console.WriteLine(TAG + tag + ": " + ++count + " : Bluetooth BAUD Change");
                }
                sLogSwitchBT = "Bluetooth BAUD Change\n";
                sLogSwitchBT += "Sending BT Baud Change 8-aa cmd\n";
                var btchResp = sendrecv("iSwitchBT1152", BTBaudChange1, 2);
                if ((btchResp == null))
                {
                    sLogSwitchBT += "BT Baud Change 8-aa cmd Failed\n";
                    if (help)
                    {
                        Console.WriteLine(TAG + tag + "1st BT baud change failed");
                    }
                    return -1;
                }
                // BitConverter.ToString puts a dash between bytes, so two 0xAA bytes read "AA-AA".
                if (BitConverter.ToString(btchResp).Equals("AA-AA"))
                {
                    sLogSwitchBT += "BT Baud Change 8-aa cmd SUCCESS\n";
                    if (BaudChange.help)
                    {
                        Console.WriteLine(TAG + tag + "<<<<<<<<<<<<<<<< 1 First Ack Received >>>>>>>>>>>>>>>>>>>>");
                    }
                    if (help)
                    {
                        Console.WriteLine(TAG + tag + ": " + ++count + " : Bluetooth BAUD Change");
                    }
                    sLogSwitchBT += "Sending BT Baud Change 2nd 0105 cmd\n";
                    var btchResp1 = sendrecv("iSwitchBT1152", BTBaudChange2, 2);
                    // The second and third replies are compared only to choose log lines; a
                    // mismatch does not stop the sequence or change the result.
                    if (((BitConverter.ToString(btchResp1)).Equals("01-00")))
                    {
                        sLogSwitchBT += "BT Baud Change 2nd 0105 cmd Ack RECEIVED 0x01 0x00\n";
                        if (BaudChange.help)
                        {
                            Console.WriteLine(TAG + tag + "<<<<<<<<<<<<<<<< 2 Second Ack Received >>>>>>>>>>>>>>>>>>>>");
                        }
                    }
                    if (help)
                    {
                        Console.WriteLine(TAG + tag + ": " + ++count + " : Bluetooth BAUD Change");
                    }
                    sLogSwitchBT += "Sending BT Baud Change 3rd 0080 cmd\n";
                    var btchResp2 = sendrecv("iSwitchBT1152", BTBaudChange3, 2);
                    if (((BitConverter.ToString(btchResp2)).Equals("00-00")))
                    {
                        sLogSwitchBT += "BT Baud Change 3rd 0080 cmd Ack RECEIVED 0x00 0x00\n";
                        if (BaudChange.help)
                        {
                            Console.WriteLine(TAG + tag + "<<<<<<<<<<<<<<<< 3 Third Ack Received >>>>>>>>>>>>>>>>>>>>");
                        }
                    }
                }
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Bluetooth BAUD Change process is OVER ");
                }
                sLogSwitchBT += "BT Baud Change OVER\n";
                return BC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (help)
                {
                    Console.WriteLine(TAG + tag + "Exception : " + exception);
                }
                return -1;
            }
        }
        /// <summary>
        /// Discards the bytes the stream already holds, reading only while DataAvailable is true,
        /// so it does not wait for more data; exceptions are logged and swallowed.
        /// </summary>
        void vFlushStream()
        {
            var tag = "vFlushStream() - ";
            try
            {
                if (mstream != null)
                {
                    while (mstream.DataAvailable)
                    {
                        mstream.ReadByte();
                    }
                }
            }
            catch (Exception exception)
            {
                if (BaudChange.help)
                {
                    Console.WriteLine(TAG + tag + "Exception in vFlushStream :" + exception);
                }
            }
            return;
        }
        /// <summary>
        /// Gate used by iResetPeripheral9600 and iSwitchPeripheral1152: it returns
        /// BC_INACTIVE_PERIPHERAL when Setup reports no printer stream change; otherwise it asks
        /// Setup to reset the device, ignores that call's result and returns BC_SUCCESS.
        /// </summary>
        int iDoCommVerification()
        {
            if (!gSetup.isIOstPrintrChanged())
            {
                return BC_INACTIVE_PERIPHERAL;
            }
            gSetup.iResetDevice();
            return BC_SUCCESS;
        }
    }
}
