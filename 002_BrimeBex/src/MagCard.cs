/*
 * Reads magnetic card track data from a device over a NetworkStream taken from a Setup object. If
 * the device is not already in the mag mode, a read first switches it there through
 * InitializePrinter. It then drains stale input and polls the stream until data arrives or a
 * System.Timers timer sets the shared toWait flag. The received bytes are scanned for track
 * markers, and each track is copied up to its terminator byte and unscrambled by sDecryption.
 * Results stay in fields for the sGetTrackNData methods, and each outcome goes into iReturnCode,
 * which is read through iGetReturnCode after a read or a getter call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace BrimeBex
{
    /// <summary>
    /// A caller constructs it with a connected Setup, calls vReadMagCardData, checks
    /// iGetReturnCode, then fetches the tracks it needs. Results are kept in instance fields
    /// between calls, so one instance serves one read at a time.
    /// </summary>
    public class MagCard
    {
        //Error Constants starts
        public const int MAG_SUCCESS = 0;
        /// <summary>
        /// The negative codes are the failure values stored in iReturnCode; each path through
        /// vReadMagCardData leaves exactly one of these or MAG_SUCCESS.
        /// </summary>
        public const int MAG_FAILURE = -1;
        public const int MAG_SWIPE_ERROR = -2;
        public const int MAG_PARAM_ERROR = -3;
        public const int MAG_LRC_ERROR = -4;
        public const int MAG_NO_DATA = -5;
        public const int MAG_TIMEOUT = -6;
        public const int MAG_TRACK1_READERROR = -7;
        public const int MAG_TRACK2_READERROR = -8;
        public const int MAG_TRACK3_READERROR = -9;
        public const int MAG_INACTIVE_PERIPHERAL = -52;
        public const int MAG_INVALID_DEVICE_ID = -53;
        // error constants end

        private BrimeBex.Setup gSetup;
        /// <summary>
        /// Prefix for every console log line in this class, combined with a per-method TAGM string.
        /// </summary>
        private static String TAG = (Setup.SDK + "MagCard ");

        //Log Variable
        public static bool help = (Setup.help);

        //Other Globals
        private System.Timers.Timer at = new System.Timers.Timer();
        /// <summary>
        /// Count of bytes copied into the matching Track buffer on the last read; sDecryption only
        /// emits this many characters.
        /// </summary>
        private int Track1Len;
        private int Track2Len;
        private int Track3Len;
        /// <summary>
        /// Track buffers are reused across reads without being cleared, which is harmless because
        /// only the first TrackNLen bytes are ever decoded.
        /// </summary>
        private byte[] Track1 = new byte[80];//MAX digit in Track1 is 76 + 1 Byte for field1 separator
        private byte[] Track2 = new byte[40];//MAX digit in Track2 is 37 + 1 Byte for field2 separator
        private byte[] Track3 = new byte[105];
        private String CardTrack1Data;
        private String CardTrack2Data;
        private String CardTrack3Data;
        private Boolean bTrack1Avl, bTrack2Avl, bTrack3Avl;
        private int iTrack1StrtIdx, iTrack2StrtIdx, iTrack3StrtIdx;
        private int iReturnCode;
        /// <summary>
        /// Overwritten with the caller's iTimeout on every read, so the one-hour default is only
        /// the initial value.
        /// </summary>
        private double timeOut = (1000 * 60 * 60); // default 1hour

        /// <summary>
        /// Static, so every MagCard instance shares one stream and each constructor replaces it for
        /// all of them.
        /// </summary>
        private static NetworkStream mstream = null;

        //For Timer
        private static volatile Boolean toWait = false;

        /**
         * Mag Card interface is to get the Magnetic information's.
         * Before using this interface please initialize this device using
         * ConnectToPrinter - connecting device via LAN.
         * ConnectToPrinter_COM - connecting device via COM Port.
         * USBConnect - connecting device via USB Port.
         * Path for the C# SDK setup - new Setup(new Socket object is created while connecting to the device).
         **/
        public MagCard(Setup setup)
        {
             // Both checks throw the same message, so a caller cannot tell a null Setup from a
             // Setup without a stream.
             if (setup == null)
             {
                 //setup object null
                 throw new System.Exception("Invalid Socket/Socket Not Initialized");
             }
             if (setup.getGlobalStream() == null)
             {
                 //networkstream null
                 throw new System.Exception("Invalid Socket/Socket Not Initialized");
             }
             // The stream is cached here; InitializePrinter only re-reads it from Setup if this
             // field is null.
             mstream = setup.getGlobalStream();
             gSetup = setup;
        }

        /**
        * start the timeout timer
        */
        private void startTimer(double Timeout)
        {
            String TAGM = "startTimer() - ";
            try
            {
                //start timeout timer
                toWait = false;
                //init timer
                at = new System.Timers.Timer();
                // Interval is in milliseconds; the timer auto-resets by default, but OnTimedEvent
                // only sets a flag, so repeat firings change nothing.
                at.Interval = Timeout;
                at.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                //start timer
                at.Start();

                if (MagCard.help)
                {
                    Console.WriteLine(TAG + TAGM + "startTimer");
                }
            }
            catch (System.Exception e)
            {
                //failed to start timer
                if (MagCard.help)
                {
                    Console.WriteLine(TAG + TAGM + "Exception : " + e);
                }
                if (this.iReturnCode != MAG_TIMEOUT)
                {
                    iReturnCode = MAG_FAILURE;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it communicates with the polling loop only through the
        /// volatile toWait flag, which is why that flag must be volatile.
        /// </summary>
        private static void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            String TAGM = "OnTimedEvent() - ";

            if (MagCard.help)
            {
                Console.WriteLine(TAG + TAGM + "startTimer Started\n");
            }

            // The polling loop in vReadMagCardData sees this on its next pass and returns
            // MAG_TIMEOUT.
            toWait = true;
        }

        /**
        * Stop the timeout timer
        */
        private void cancelTimer()
        {
            String TAGM = "cancelTimer() - ";
            try
            {
                //close timer
                at.Close();
                // Nulling is fine because startTimer always builds a fresh timer before it is used
                // again.
                at = null;
            }
            catch (System.Exception e)
            {
                //failed to close timer
                if (MagCard.help)
                {
                    Console.WriteLine(TAG + TAGM + "Exception : " + e);
                }
                if (this.iReturnCode != MAG_TIMEOUT)
                {
                    iReturnCode = MAG_FAILURE;
                }
            }
        }

        /**
        * Reads Card Data about TrackData. 
        * 
        * @param iTimeout - the waiting time in milliseconds for you to swipe
        * the mag card.
        **/

        public void vReadMagCardData(int iTimeout)
        {
            String TAGM = "vReadMagCardData() - ";
            try
            {
                //Check printer mode
                if (gSetup.iGetCurrentMode() != (int)Setup.Modes.PRINTER_MAG_MODE)
                {
                    // InitializePrinter returns 0 on success or -1 when the device did not answer
                    // with the expected byte; only the failure case stops the read here.
                    if(InitializePrinter() == 0)//for Printer Mode
                    {
                       //Initialize Success
                        gSetup.iSetCurrentMode(Setup.Modes.PRINTER_MAG_MODE);
                    }
                    else
                    {
                        // Setting the mode just above is redundant with InitializePrinter, which
                        // already records PRINTER_MAG_MODE on success.
                        iReturnCode = MAG_INACTIVE_PERIPHERAL;
                        return;
                    }
                }

                // The timeout is validated after the mode switch, so a zero or negative iTimeout
                // still sends the init command before returning MAG_PARAM_ERROR.
                timeOut = iTimeout;
                if (timeOut < 1)
                {
                    //parameter error
                    iReturnCode = MAG_PARAM_ERROR;
                    return;
                }

                //flush inputstream data
                vFlushStream();

                // Starts as MAG_FAILURE so any early exit without a more specific code reports a
                // generic failure.
                iReturnCode = MAG_FAILURE;
                int maxIndex = 0;
                // 256 bytes holds the whole response; the marker scan below looks at indices up to
                // 230.
                byte[] dataBuffer = new byte[256];
                CardTrack1Data = "";
                CardTrack2Data = "";
                CardTrack3Data = "";
                iTrack2StrtIdx = 0;
                iTrack1StrtIdx = 0;
                iTrack3StrtIdx = 0;
                bTrack1Avl = false;
                bTrack2Avl = false;
                bTrack3Avl = false;
                Track1Len = 0;
                Track2Len = 0;
                Track3Len = 0;
                // Resetting all track state here means getters after a failed read return ""
                // rather than the previous card's data.
                toWait = false;

                // The timer must be started before the loop, since the loop's only exit besides
                // data arriving is toWait becoming true.
                startTimer(timeOut);
                //wait till swipe complete
                do
                {
                    // Busy-polls DataAvailable with no sleep; each pass either exits on timeout or
                    // checks the stream again.
                    if (toWait)
                    {
                        iReturnCode = MAG_TIMEOUT;
                        if (MagCard.help)
                        {
                            Console.WriteLine(TAG + TAGM + "Timeout");
                        }
                        cancelTimer();
                        return;
                    }
                    if (MagCard.help)
                    {
                        Console.WriteLine(TAG + TAGM + "polling");
                    }
                }
                while (!mstream.DataAvailable);
                // The timer is stopped as soon as the first byte is available, so a slow remainder
                // of the response cannot trigger MAG_TIMEOUT.
                cancelTimer();

                //Delay for data
                System.Threading.Thread.Sleep(500);

                //read available data
                do
                {
                    // Reading continues while DataAvailable is true, so the earlier 500 ms pause
                    // is what lets the full response arrive before this loop drains it.
                    dataBuffer[maxIndex++] = (byte)mstream.ReadByte();
                } while (mstream.DataAvailable);

                //Validate tailer
                if ((dataBuffer[maxIndex - 1] == 210) && (dataBuffer[maxIndex - 2] == 04))
                {
                    // A response ending in 04 followed by 210 is reported as a swipe error before
                    // any track parsing.
                    iReturnCode = MAG_SWIPE_ERROR;
                    return;
                }

                //read track data
                int i = 0;
                // Scans for a 138 byte followed by 208, 209 or 211, which mark where tracks 1, 2
                // and 3 begin; if a marker repeats, the last occurrence wins.
                do
                {
                    //For Track1
                    if (dataBuffer[i] == 208 && dataBuffer[i - 1] == 138)
                    {
                        // The start index points one past the marker, at the first data byte of
                        // the track.
                        bTrack1Avl = true;
                        iTrack1StrtIdx = i+1;
                    }

                    //For Track2
                    if (dataBuffer[i] == 209 && dataBuffer[i - 1] == 138)
                    {
                        //track2 read success
                        bTrack2Avl = true;
                        iTrack2StrtIdx = i+1;
                    }

                    //For Track3
                    if (dataBuffer[i] == 211 && dataBuffer[i - 1] == 138)
                    {
                        //track3 read success
                        bTrack3Avl = true;
                        iTrack3StrtIdx = i+1;
                    }
                    i++;
                }
                while (i <= 230);

                //Failed even data ready
                if (!bTrack1Avl && !bTrack2Avl && !bTrack3Avl)
                {
                    // Data arrived but carried no track markers, so the swipe is treated as
                    // failed.
                    iReturnCode = MAG_SWIPE_ERROR;
                    return;
                }

                // Copies at least one byte, then keeps copying until the next byte is 04; for
                // example a start index of 10 with 04 at index 14 copies bytes 10 to 13 and gives
                // Track1Len 4.
                if (bTrack1Avl)
                {
                    // Counts copied bytes; it becomes Track1Len after the loop.
                    int track1MaxIndex = 0;
                    do
                    {
                        Track1[track1MaxIndex++] = dataBuffer[iTrack1StrtIdx++];
                    }
                    while (dataBuffer[iTrack1StrtIdx] != 04); //while not EoT

                    // The whole 80-byte buffer becomes an 80-char string, one char per byte,
                    // including stale bytes past the track; sDecryption trims to Track1Len.
                    String zTrack1 = new string(Array.ConvertAll(Track1, x => (char)x));

                    //setup track1 vars
                    Track1Len = track1MaxIndex;

                    //decrypt
                    CardTrack1Data = sDecryption(zTrack1, Track1Len);
                }

                // Same copy-until-04 logic as track 1, into the 40-byte Track2 buffer.
                if (bTrack2Avl)
                {
                    int track2MaxIndex = 0;
                    do
                    {
                        Track2[track2MaxIndex++] = dataBuffer[iTrack2StrtIdx++];
                    }
                    while (dataBuffer[iTrack2StrtIdx] != 04); //while not EoT

                    String zTrack2 = new string(Array.ConvertAll(Track2, x => (char)x));

                    //setup track2 vars
                    Track2Len = track2MaxIndex;

                    //decrypt
                    CardTrack2Data = sDecryption(zTrack2, Track2Len);
                }

                // Same copy-until-04 logic as track 1, into the 105-byte Track3 buffer.
                if (bTrack3Avl)
                {
                    int track3MaxIndex = 0;
                    do
                    {
                        Track3[track3MaxIndex++] = dataBuffer[iTrack3StrtIdx++];
                    }
                    while (dataBuffer[iTrack3StrtIdx] != 04); //while not EoT

                    String zTrack3 = new string(Array.ConvertAll(Track3, x => (char)x));

                    //setup track3 vars
                    Track3Len = track3MaxIndex;

                    //decrypt
                    CardTrack3Data = sDecryption(zTrack3, Track3Len);
                }
                // Reached only when at least one track was found and copied; absent tracks keep
                // their "" value.
                iReturnCode = MAG_SUCCESS;
            }
            catch (Exception e)
            {
                // Any exception during the read, including stream errors, ends here and discards
                // the detailed cause.
                iReturnCode = MAG_NO_DATA;
            }
        }

        /**
         * function to get the checksum
         *
         * @param string encryption text
         * @return int returns checksum value
         **/
        private int CalcLRC(String encText)
        {
            // XOR of every character code, finally XORed with 4; for "AB" (65, 66) the result is
            // 65^66 = 3, then 3^4 = 7.
            int lrc = 0;
            for (int i = 0; i < encText.Length; i++)
            {
                // Widens the char to its integer code so the XOR works on the full value.
                int LRCTempData = encText[i];
                lrc = lrc ^ LRCTempData;
            }
            lrc = lrc ^ 4;
            return lrc;
        }

        /**
        * function to retrieve Track1Data
        */
        public String sGetTrack1Data()
        {
            // After any read that reaches the state reset this field is "" rather than null, so
            // null here means no such read has run or decoding returned null.
            if (CardTrack1Data == null)
            {
                iReturnCode = MAG_TRACK1_READERROR;
                return null;
            }
            return (CardTrack1Data);
        }

        /**
        * function to retrieve Track2Data
        */
        public String sGetTrack2Data()
        {
            // Unlike the track 1 getter, this one also sets MAG_SUCCESS, replacing the code left
            // by the last read.
            if (CardTrack2Data != null)
            {
                iReturnCode = MAG_SUCCESS;
                return (CardTrack2Data);
            }
            iReturnCode = MAG_TRACK2_READERROR;
            return null;
        }
        /**
        * function to retrieve Track3Data
        */

        public String sGetTrack3Data()
        {
            // Same pattern as the track 2 getter: overwrites iReturnCode on both paths.
            if (CardTrack3Data != null)
            {
                iReturnCode = MAG_SUCCESS;
                return (CardTrack3Data);
            }
            iReturnCode = MAG_TRACK3_READERROR;
            return null;
        }

        /**
        * function to decrypt string
        */
        private String sDecryption(String Message, int TrackLen)
        {
            try
            {
                // Each character of this string supplies a shift count through its low three bits,
                // cycled with j % 10.
                String lstr = "IMPRESSIVE";
                StringBuilder decryptedCardData = new StringBuilder();
                if (MagCard.help)
                {
                    System.Console.WriteLine((Message.Length).ToString() + ":" + Message.Length);
                }
                // Every character of Message is transformed, but only the first TrackLen results
                // are used below.
                int[] SourceToEncrypt = new int[Message.Length];
                for (int j = 0; j < Message.Length; j++)
                {
                    SourceToEncrypt[j] = Message[j];
                    // Shift count is 0 to 7; for 'I' (0x49) the low three bits give 1.
                    int numBitsToShift = (lstr[j % 10] & 0x07);
                    for (int k = 0; k < numBitsToShift; k++)
                    {
                        if ((SourceToEncrypt[j] & 0x01) != 0)
                        {
                            // Shifting right and moving the dropped low bit into bit 7 rotates the
                            // byte right by one within 8 bits, which holds because each char came
                            // from a single byte.
                            SourceToEncrypt[j] = SourceToEncrypt[j] >> 1;
                            SourceToEncrypt[j] = SourceToEncrypt[j] | (0x80);
                        }
                        else
                        {
                            SourceToEncrypt[j] = SourceToEncrypt[j] >> 1;
                        }
                    }

                    // Bitwise NOT of a value 0..255 gives -(value+1), a negative int, which the
                    // output step corrects.
                    SourceToEncrypt[j] = ~(SourceToEncrypt[j]);
                }
                for (int i = 0; i < TrackLen; i++)
                {
                    // Adding 256 turns the negative NOT result into the 8-bit inverse; for input
                    // 0x02 with shift 1, rotation gives 0x01, NOT gives -2, and -2+256 = 254
                    // (0xFE).
                    decryptedCardData.Append((char)(SourceToEncrypt[i] + 256));
                }
                return (decryptedCardData.ToString());
            }
            catch (Exception e)
            {
                // A null here is stored as that track's data, so the matching getter then reports
                // a read error.
                return null;
            }
        }

        /**
        * initialize the printer from cardreader case
        **/
        private int InitializePrinter()
        {
            // Recovers the stream from Setup if the shared static field was never set or was
            // cleared.
            if (mstream == null)
            {
                mstream = gSetup.getGlobalStream();
            }

            // Skips the handshake when Setup already records the mag mode.
            if (gSetup.iGetCurrentMode() == (int)Setup.Modes.PRINTER_MAG_MODE)
            {
                return 0;
            }

            // Five-byte command sent to switch the device; the device is expected to answer with
            // 128 in its first byte.
            byte[] cmd = { 138, 201, 146, 04, 95 };
            Writing(cmd, 0, 5);
            // If Reading returns null, indexing it throws, which the catch in vReadMagCardData
            // turns into MAG_NO_DATA.
            if (Reading()[0] == 128)
            {
                gSetup.iSetCurrentMode(Setup.Modes.PRINTER_MAG_MODE);
                return 0;
            }
            // Any other first byte leaves the mode unchanged and makes the caller report
            // MAG_INACTIVE_PERIPHERAL.
            return -1;
        }

        /**
        * sends the commands thru network stream
        **/
        private void Writing(byte[] buffer, int offset, int length)
        {
           String TAGM = "Writing() - ";
            // With no stream the command is silently not sent, and the following Reading call then
            // fails too.
            if (mstream != null)
            {
                try
                {
                    //Flush Stream before execution
                    vFlushStream();

                    // Writes byte by byte from offset, so offset+length must stay within buffer.
                    for (int i = 0; i < length; i++)
                    {
                        mstream.WriteByte(buffer[i + offset]);
                    }
                    // Flush pushes the command out before Reading waits for the reply.
                    mstream.Flush();
                }
                catch (System.ObjectDisposedException o)
                {
                    // Write failures are only logged; iReturnCode is not touched, so the caller
                    // learns of them only through the reply check.
                    if (MagCard.help)
                    {
                        Console.WriteLine(TAG + TAGM + "Object Disposed Exception occured, reconnect the device");
                    }
                }
                catch (System.Exception e)
                {
                    if (MagCard.help)
                    {
                        System.Console.WriteLine(TAG + TAGM + "Exception Occures in FPS write" + e);
                    }
                }
            }
        }

        /**
        * 
        * calls getReturnCode function
        * 
        * **/
        public int iGetReturnCode()
        {
            // Holds the outcome of the last read or getter call; values are MAG_SUCCESS or one of
            // the negative constants.
            return iReturnCode;
        }

        /**
        * Reads data stream 
        * **/
        private byte[] Reading()
        {
            try
            {
                if (mstream != null)
                {
                    // A single Read may fill fewer than 10 bytes; unused slots stay 0, and only
                    // index 0 is checked by InitializePrinter.
                    byte[] buffer = new byte[10];
                    // Blocks until at least one byte arrives, since NetworkStream.Read waits for
                    // data.
                    mstream.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
                // Returning null makes InitializePrinter's index of the result throw.
                iReturnCode = MAG_FAILURE;
                return null;
            }
            catch
            {
                iReturnCode = MAG_FAILURE;
                return null;
            }
        }

        /**
        * Flush any data available on inputstream
        **/
        private void vFlushStream()
        {
            String TAGM = "vFlushStream() - ";
            try
            {
                if (mstream != null)
                {
                    // Reads and discards bytes until DataAvailable is false, so leftovers from
                    // earlier replies are not mistaken for card data; errors are only logged.
                    while (mstream.DataAvailable)
                    {
                        mstream.ReadByte();
                    }
                }
            }
            catch (Exception e)
            {
                if (MagCard.help)
                {
                    Console.WriteLine(TAG + TAGM + "Exception :" + e);
                }
            }
        }
    }
}
