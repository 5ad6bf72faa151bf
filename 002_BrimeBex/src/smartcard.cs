#region Using directives

using System;
using System.Net.Sockets;
using System.Timers;

#endregion

/// <summary>
///  Class For implementing all the smart card operations.
/// </summary>
namespace BrimeBex
{
    /// <summary>
    ///  Class For implementing all the smart card operations.
    /// </summary>
    public class SmartCard
    {
        /// <summary>
        ///  Request was successful.
        /// </summary>
        public const int SC_SUCCESS = 0;
        /// <summary>
        ///  Request was not successful.
        /// </summary>
        public const int SC_FAILURE = -1;
        /// <summary>
        ///  Wrong input parameter.
        /// </summary>
        public const int SC_PARAM_ERROR = -2;
        /// <summary>
        ///  Response timed out.
        /// </summary>
        public const int SC_TIME_OUT = -3;
        /// <summary>
        ///  PCB mismatch.
        /// </summary>
        public const int SC_PCB_ERROR = -4;
        /// <summary>
        ///  Smart card not initialized.
        /// </summary>
        public const int NOT_IN_SMARTCARD_MODE = -5;
        /// <summary>
        ///  Smart Card is inserted, but not Powered.
        /// </summary>
        public const int SC_INSERTED_BUT_NOT_POWERED = -11;
        /// <summary>
        ///  Smart Card is inserted and Powered.
        /// </summary>
        public const int SC_INSERTED_AND_POWERED = -12;
        /// <summary>
        ///  Length of the Data to send is larger than maximum size.
        /// </summary>
        public const int SC_Lc_Length_EXCEEDED = -13;
        /// <summary>
        ///  Exceeds the allocated maximum Power to the Smart Card.
        /// </summary>
        public const int SC_HIGH_POWER_USAGE = 14;
        /// <summary>
        ///  Finding a problem with the Smart Card.
        /// </summary>
        public const int SC_MALFUNCTION = 15;
        /// <summary>
        ///  Smart Card is already in ISO Mode.
        /// </summary>
        public const int SC_ISO_MODE = 21;
        /// <summary>
        ///  Smart Card is already in EMV Mode.
        /// </summary>
        public const int SC_EMV_MODE = 22;
        /// <summary>
        ///  Peripheral consumer is currently not in picture.
        /// </summary>
        public const int SC_INACTIVE_PERIPHERAL = -52;
        /// <summary>
        ///  Device Id Verification was not successful.
        /// </summary>
        public const int SC_INVALID_DEVICE_ID = -53;
        /// <summary>
        ///  To select the top most File.
        /// </summary>
        public const int SC_MASTER_FILE = (0);
        /// <summary>
        ///  In Smart Card Current File is an EF (Elementary File, refer EMV Standards for more info) or DF (Dedicated File)
        ///  whereas in GemCore POS it is the DF, which is not the MF.
        /// </summary>
        public const int SC_CURRENT_FILE = (1);
        /// <summary>
        ///  Selects the DF given by its name in s.length and s.buffer given in the C_Apdu.
        /// </summary>
        public const int SC_DEDICATED_FILE_NAME = (2);
        /// <summary>
        ///  Selects the DF given by the 2 byte ID (2f01 or 2f00 only) given in P1P2 of the C_Apdu.
        /// </summary>
        public const int SC_DEDICATED_FILE_ID = (3);
        /// <summary>
        ///  Selects the EF given by its 2 B ID. Length of FileId [in Lc] should be equal to 2. Data should be in Command Data Field.
        /// </summary>
        public const int SC_ELEMENTARY_FILE_ID = (4);
        /// <summary>
        ///  To store the returned Error codes of various APIs.
        /// </summary>
        private int retCode;
        /// <summary>
        ///  To read from the Smart Card.
        /// </summary>
        private byte[] readbyte;
        /// <summary>
        ///  To store the Primary reader's PCB.
        /// </summary>
        private byte PCB_PRI;
        /// <summary>
        ///  To store the Secondary reader's PCB.
        /// </summary>
        private byte PCB_SEC;
        /// <summary>
        ///  Command Driver Unknown.
        /// </summary>
        public const int UNKNOWN_DRIVER = (-2001);
        /// <summary>
        ///  Impossible Driver Operation.
        /// </summary>
        public const int IMPOSSIBLE_OP_DRIVER = (-2002);
        /// <summary>
        ///  Incorrect Arguments.
        /// </summary>
        public const int INCORRECT_ARGUMENTS = (-2003);
        /// <summary>
        ///  Unknown Reader Command.
        /// </summary>
        public const int UNKNOWN_READER_CMD = (-2004);
        /// <summary>
        ///  Response Buffer OverFlow.
        /// </summary>
        public const int RESP_BUFFER_OVERFLOW = (-2005);
        /// <summary>
        ///  Wrong Response after RESET.
        /// </summary>
        public const int WRONG_RES_UPON_RESET = (-2006);
        /// <summary>
        ///  Maximum Message Length Exceeds.
        /// </summary>
        public const int MSG_LEN_EXCEEDS = (-2007);
        /// <summary>
        ///  Byte Reading Error.
        /// </summary>
        public const int BYTE_READING_ERR = (-2008);
        /// <summary>
        ///  Card Already Powered Down.
        /// </summary>
        public const int CARD_POWERED_DOWN = (-2009);
        /// <summary>
        ///  Command Incorrect Parameter.
        /// </summary>
        public const int CMD_INCORRECT_PARAM = (-2010);
        /// <summary>
        ///  Incorrect TCK Byte.
        /// </summary>
        public const int INCORRECT_TCK_BYTE = (-2011);
        /// <summary>
        ///  Card Reset Error.
        /// </summary>
        public const int CARD_RESET_ERROR = (-2012);
        /// <summary>
        ///  Transmission Protocol Error.
        /// </summary>
        public const int PROTOCOL_ERROR = (-2013);
        /// <summary>
        ///  Undefined Card Error.
        /// </summary>
        public const int CARD_MALFUNCTION = (-2014);
        /// <summary>
        ///  Byte Parity Error.
        /// </summary>
        public const int PARITY_ERROR = (-2015);
        /// <summary>
        ///  Card Command Aborted.
        /// </summary>
        public const int CARD_ABORTED = (-2016);
        /// <summary>
        ///  Reader Aborted.
        /// </summary>
        public const int READER_ABORTED = (-2017);
        /// <summary>
        ///  Resynch Successful. Retry.
        /// </summary>
        public const int RESYNCH_SUCCESS = (-2018);
        /// <summary>
        ///  Protocol Parameters Error At Reader.
        /// </summary>
        public const int PROTOCOL_PARAM_ERR = (-2019);
        /// <summary>
        ///  Already Card Powered Down.
        /// </summary>
        public const int ALREADY_CARD_POWERED_DOWN = (-2020);
        /// <summary>
        ///  PC Link Command Not Supported.
        /// </summary>
        public const int PCLINK_CMD_NOT_SUPPORTED = (-2021);
        /// <summary>
        ///  Incorrect Procedure Byte.
        /// </summary>
        public const int INVALID_PROCEDUREBYTE = (-2022);
        /// <summary>
        ///  More Data Will Be Sent or Received.
        /// </summary>
        public const int MORE_DATA_SENT_OR_RECV = (-2023);
        /// <summary>
        ///  Card Responded with Error Code.
        /// </summary>
        public const int CARD_RESP_ERROR = (-2024);
        /// <summary>
        ///  Card is Removed.
        /// </summary>
        public const int CARD_REMOVED = (-2025);
        /// <summary>
        ///  Working Beyond Fixed Power. [Recommended to Remove Card]
        /// </summary>
        public const int CARD_CONSUMING_MORE_POWER = (-2026);
        /// <summary>
        ///  Smart Card is not inserted.
        /// </summary>
        public const int SC_NOT_INSERTED = (-2027);
        /// <summary>
        ///  Response code of a successful reader command.
        /// </summary>
        private const byte GBP_SUCCESS = 0x00;
        /// <summary>
        ///  Enum to Represent Reader type which is currently in consideration.
        /// </summary>
        public enum READERTYPE
        {
            /// <summary>
            ///  Primary Smart Card.
            /// </summary>
            SMART_CARD_PRIMARY,
            /// <summary>
            ///  Secondary Smart Card.
            /// </summary>
            SMART_CARD_SECONDARY
        }
        ;
        /// <summary>
        ///  APDU to switch the running mode from Magstripe to Primary Smart Card.
        /// </summary>
        private byte[] Smart1mdcmd = new byte[] { 0x8a, 0xc9, 0x93, 0x04, 0x5e };
        /// <summary>
        ///  APDU to switch the running mode from Magstripe to Secondary Smart Card.
        /// </summary>
        private byte[] Smart2mdcmd = new byte[] { 0x8a, 0xc9, 0x94, 0x04, 0x59 };
        /// <summary>
        ///  NAD value of the primary reader to be used in interface.
        /// </summary>
        private byte NAD_PRI = 0x42;
        /// <summary>
        ///  NAD value of the secondary reader to be used in interface.
        /// </summary>
        private byte NAD_SEC = 0x42;
        /// <summary>
        ///  Return code of the latest API.
        /// </summary>
        private int iReturnCode;
        /// <summary>
        ///  This flag is set if secondary smart card is being used.
        /// </summary>
        private bool ScReader2;
        /// <summary>
        ///  This flag is set if global secondary smart card is being used.
        /// </summary>
        private bool Gssc;
        /// <summary>
        ///  True if the mode has been changed.
        /// </summary>
        private bool changed;
        /// <summary>
        ///  Primary / Secondary.
        /// </summary>
        private READERTYPE Readertype;
        /// <summary>
        ///  True for Debug mode.
        /// </summary>
        public static bool help = Setup.help;
        /// <summary>
        ///  Current PCB value for Primary Smart Card.
        /// </summary>
        private byte curPCB_Pri;
        /// <summary>
        ///  Current PCB value for Secondary Smart Card.
        /// </summary>
        private byte curPCB_Sec;
        /// <summary>
        ///  Current NAD value for Primary Smart Card.
        /// </summary>
        private byte curNAD_Pri = 0x42;
        /// <summary>
        ///  Current NAD value for Secondary Smart Card.
        /// </summary>
        private byte curNAD_Sec = 0x42;
        /// <summary>
        ///  The default time out value to use.
        /// </summary>
        private double timeOut = 5000;
        /// <summary>
        ///  This flag is set if standard primary smart card is being used.
        /// </summary>
        private bool ScReader1 = true;
        /// <summary>
        ///  This flag is set if global primary smart card is being used.
        /// </summary>
        private bool Gpsc = true;
        /// <summary>
        ///  NetworkStream Object.
        /// </summary>
        private static NetworkStream mstream = null;
        /// <summary>
        ///  To verify whether the reply is received or not within time.
        /// </summary>
        private static volatile bool toWait = false;
        /// <summary>
        ///  Timer Object.
        /// </summary>
        private System.Timers.Timer at = new System.Timers.Timer();
        /// <summary>
        ///  TAG for parsing console output in Debug mode.
        /// </summary>
        private static String TAG = "" + Setup.SDK + "SmartCard ";
        /// <summary>
        ///  Acceptable Response Codes.
        /// </summary>
        private byte[] GBP_ERROR_CODES = new byte[]{ 0x00, 0x01, 0x02, 0x03, 0x04,0x05,0x10,0x12,0x13,0x15,0x1b,0x1d,
        0xa0,0xa1,0xa2,0xa3,0xa4,0xa5,0xa6,0xa7,0xa8,0xb0,0xe4,0xe5,0xe7,0xf7,0xf8,0xfB};
        /// <summary>
        ///  Acceptable Response Codes String for Debugging purpose.
        /// </summary>
        private static String[] GBP_ERROR_CODES_STRINGS = new String[]{ "SUCCESSFUL_COMMAND", "UNKNOWN_DRIVER","IMPOSSIBLE_OP_DRIVER",
        "INCORRECT_ARGUMENTS", "UNKNOWN_READER_COMMAND","RESP_BUFFER_OVERFLOW","WRONG_RES_UPON_RESET",
        "MSG_LENGTH_EXCEEDS","BYTE_READING_ERROR","CARD_POWERED_DOWN","CMD_INCORRECT_PARAM",
        "INCORRECT_TCK_BYTE","CARD_RESET_ERROR","PROTOCOL_ERROR","CARD_MALFUNCTION","PARITY_ERROR",
        "CARD_ABORTED","READER_ABORTED","RESYNCH_SUCCESS","PROTOCOL_PARAM_ERROR",
        "ALREADY_CARD_POWERED_DOWN","PCLINK_CMD_NOT_SUPPORTED","INVALID_PROCEDUREBYTE",
        "MORE_DATA_SENT_OR_RECV","CARD_RESPONSE_ERROR","CARD_REMOVED", "CARD_CONSUMING_MORE_POWER", "ERR_BAD_ARGUMENT"};

        /// <summary>
        ///  Constructor Method.
        /// </summary>
        /// <param name="setup">
        ///  Setup Object, returned by setup() method.
        /// </param>
        public SmartCard(Setup setup)
        {
            // The stream is required at construction. mstream is static, so it is shared by every
            // SmartCard and replaced by whichever instance runs last.
            if (setup.getGlobalStream() == null)
            {
                throw new Exception("Invalid Socket/Socket Not Initialized");
            }
            mstream = setup.getGlobalStream();
            gSetup = setup;
        }

        /// <summary>
        ///  Internal Method to Verify whether mstream object has been changed or not.
        /// </summary>
        private void verifyIO()
        {
            AppLogs objAppLog = new AppLogs();
            objAppLog.WriteLog(" INSIDE_verifyIO");
            // The stream is reloaded only when Setup reports a change, and the flag is then
            // cleared, so each change is applied once.
            if (gSetup.isIOstSmtCrdChanged())
            {
                mstream = gSetup.getGlobalStream();
                gSetup.setIOstSmtCrdChanged(false);
            }
        }

        /// <summary>
        ///  Internal Method to calculate Exclusive Or Value of the Send Buffer.
        /// </summary>
        private static byte[] findExOr(byte[] protocol, int length)
        {
            // XOR of bytes [0, length) is written into protocol[length]. The array must therefore
            // be at least length + 1 long, and it is changed in place as well as returned.
            byte temp = 0;
            for (int i = 0; i < length; i++)
            {
                temp ^= protocol[i];
            }
            // The checksum slot directly follows the covered bytes; an index at the end of the
            // array throws IndexOutOfRangeException.
            protocol[length] = temp;
            return protocol;
        }
        /// <summary>
        ///  Internal Method to Switch PCB value (00,40) 
        /// </summary>
        private void togglePCB()
        {
            // Only the primary PCB is toggled, and only between 0x00 and 0x40. Any other value is
            // reset to 0x00.
            if (PCB_PRI == 0x00)
                PCB_PRI = (byte)0x40;
            else
                PCB_PRI = 0x00;
        }

        /// <summary>
        ///  Internal Method to produce the APDU in a desired format.
        /// </summary>
        /// <param name="command">
        ///  Buffer. APDU in internal format.
        /// </param>
        /// <returns>
        ///  APDU in desired format.
        /// </returns>
        /// <remarks>
        ///  [NAD + PCB (.. + 40 or 00) + LEN + command[] + EDC(XOR of all bytes] of previous records).
        /// </remarks>
        private byte[] makeCommandFormat(byte[] command)
        {
            // Masking with 0xff keeps the loop count within one byte, but a command longer than
            // 256 bytes would still overrun the 260-byte buffer below. So callers must keep
            // commands to at most 256 bytes (3 header bytes + 256 data + 1 EDC = 260).
            int iLen = command.Length & 0xff;//255

            byte[] tempBuffer = new byte[260];

            // A reset reported by Setup restarts the block sequence, so the next frame goes out
            // with PCB 0x00 whatever the previous toggle state was.
            if (gSetup.isScrResetCmdOccoured())
            {
                PCB_PRI = 0x00;
                gSetup.setScrResetCmdOccoured(false);
            }

            // A pending toggle request from Setup flips the PCB once before this frame is built.
            // It is applied after the reset check, so a reset followed by a toggle request yields
            // 0x40.
            if (gSetup.isScrToggleRequired())
            {
                togglePCB();
                gSetup.setScrToggleRequired(false);
            }
            tempBuffer[0] = NAD_PRI;
            tempBuffer[1] = PCB_PRI;
            // The length byte takes the low 8 bits of the command length. For a 2-byte command {
            // 0x12, 0x27 } the header is NAD 0x42, PCB, 0x02.
            tempBuffer[2] = (byte)command.Length;

            for (int i = 0; i < iLen; i++)
                tempBuffer[i + 3] = command[i];

            // EDC is the XOR of NAD, PCB, LEN and every data byte, and it is written at offset
            // iLen + 3. For NAD 0x42, PCB 0x00, LEN 0x01, data 0x11 the EDC is 0x42 ^ 0x00 ^ 0x01
            // ^ 0x11 = 0x52.
            tempBuffer = findExOr(tempBuffer, iLen + 3);
            // The PCB is flipped after the frame is built, so PCB_PRI now holds the value the
            // reply is expected to carry. iSendrecv checks the reply against this flipped value.
            togglePCB();

            //Creating Actual send format
            int iFinalArrayLength = (iLen + 4);
            byte[] sendBuffer = new Byte[iFinalArrayLength];
            Array.Copy(tempBuffer, 0, sendBuffer, 0, iFinalArrayLength);

            return sendBuffer;
        }

        /// <summary>
        ///  Internal Method to send APDU to Card Terminal.
        /// </summary>
        /// <param name="data">
        ///  APDU Command to be send.
        /// </param>
        /// <param name="resp">
        ///  Buffer to receive the Response APDU.
        /// </param>
        /// <returns>
        ///  Length of the Response APDU.
        /// </returns>

        private int iSendrecv(byte[] data, byte[] resp)
        {
            String m_ClassName = "iSendrecv() - ";
            writeCmd(data);

            // The fixed pause gives the terminal time to start replying before polling begins.
            // Getdata stops reading as soon as DataAvailable is false, so without the pause a
            // reply could be cut short.
            System.Threading.Thread.Sleep(300);

            int len = 0;
            byte[] respBuff = Getdata(ref len);
            // On a null buffer the code returned is iReturnCode, which Getdata sets to SC_TIME_OUT
            // on timeout and to SC_FAILURE on an exception. On an empty read it keeps whatever
            // value was left from an earlier call.
            if(respBuff == null){
                return iReturnCode;
            }
            // The raw reply is copied into the caller's buffer before it is validated, so resp is
            // filled even when an error code is returned. resp must hold at least len bytes, or
            // Array.Copy throws.
            Array.Copy(respBuff, 0, resp, 0, len);

            if (respBuff.Length == 0)
            {
                return SC_FAILURE;
            }

            // A reply frame must start with NAD 0x24.
            if (respBuff[0] != 0x24)
            {
                return SC_FAILURE;
            }
            // PCB_PRI was already flipped when the command was built. So a command sent with PCB
            // 0x40 now shows 0x00 here, and expects 0x40 in the reply. The reply must echo the PCB
            // the command was sent with.
            if (PCB_PRI == 0x00)
            {
                if (respBuff[1] != 0x40)
                {
                    return SC_PCB_ERROR;
                }
            }
            else if (PCB_PRI == 0x40)
            {
                if (respBuff[1] != 0x00)
                {
                    return SC_PCB_ERROR;
                }
            }
            // The reply's LEN byte must equal the total received length minus 3 header bytes and 1
            // EDC byte. A 6-byte reply must carry LEN 2. The EDC itself is not checked.
            if ((respBuff[2] & 0xff) != (len - 4))
            {
                return SC_FAILURE;
            }
            if (help)
            {
                Console.WriteLine(TAG + m_ClassName +"Response Data:" + BitConverter.ToString(respBuff));
            }

            // The return value is the full frame length including header and EDC, not the data
            // length.
            return len;

        }

        /// <summary>
        ///  Internal Method to send a command to terminal in Synchronous Mode.
        /// </summary>
        /// <param name="buffer">
        ///  Buffer array containing data.
        /// </param>
        private void writeCmd(byte[] buffer)
        {
            string m_ClassName = "writeCmd() - ";
            try
            {
                // Stale bytes are drained before the write, so the next read sees only the reply
                // to this command.
                vFlushStream();
                mstream.Write(buffer, 0, buffer.Length);
                mstream.Flush();
            }
            catch (Exception exp)
            {
                if (help)
                {
                    Console.WriteLine(TAG + m_ClassName +"Exception:" + exp);
                }
                // A write failure is recorded only in retCode; the caller goes on to wait for a
                // reply, which then times out.
                retCode = SC_FAILURE;
            }
        }

        public int iGetReturnCode()
        {
            return iReturnCode;
        }

        /// <summary>
        /// API to primary or secondary smart card mode.
        /// </summary>
        /// <param name="eReaderType">
        ///  Primary / Secondary Smart Card.
        /// </param>
        /// <returns>
        ///  Return Codes:
        ///  0 – Success
        ///  -2 - Failure. Invalid Reader Type.
        ///  -52 - Failure. Inactive Peripheral.
        /// </returns>
        public int iSelectSCReader(READERTYPE eReaderType)
        {
            string m_ClassName = "iSelectSCReader() - ";
            // The stream is reloaded only when both change flags are set. InitializeSCrdStreams
            // then sets the smart-card flag to true, not false, so verifyIO reloads the stream
            // again on the next call.
            if (gSetup.IOstGlbChanged && gSetup.IOstSmtCrdChanged)
            {
                InitializeSCrdStreams();
            }
            switch (eReaderType)
            {
                case READERTYPE.SMART_CARD_PRIMARY:
                    {
                        Readertype = READERTYPE.SMART_CARD_PRIMARY;
                        // The mode switch must succeed before the reader counts as selected. Any
                        // failure, including a failed write or an unknown reply byte, is reported
                        // as SC_INACTIVE_PERIPHERAL.
                        if (iInitializePrimarySC() == 0)
                        {
                            gSetup.setPriMode(true);
                        }
                        else
                        {
                            return SC_INACTIVE_PERIPHERAL;
                        }

                        {
                            Gpsc = true;
                            Gssc = false;
                            changed = true;
                        }

                        if (help)
                        {
                            Console.WriteLine(TAG + m_ClassName +"Primary Smart card Selected");
                        }
                        return SC_SUCCESS;
                    }
                case READERTYPE.SMART_CARD_SECONDARY:
                    {
                        Readertype = READERTYPE.SMART_CARD_SECONDARY;
                        if (iInitializeSecondarySC() == 0)
                        {
                            gSetup.setSecMode(true);
                        }
                        else
                        {
                            return SC_INACTIVE_PERIPHERAL;
                        }
                        Gpsc = false;
                        Gssc = true;
                        changed = true;
                        if (help)
                        Console.WriteLine(TAG + m_ClassName +"Secondary Smart card Selected");
                        return SC_SUCCESS;
                    }
            }
            // Reached only for a value outside the two enum members, such as a cast integer.
            return SC_PARAM_ERROR;
        }

        private void InitializeSCrdStreams()
        {
            string m_ClassName = "InitializeSCrdStreams() - ";
            mstream = gSetup.getGlobalStream();
            gSetup.setIOstSmtCrdChanged(true);
            if (help)
            {
                Console.WriteLine(TAG + m_ClassName +"IO streams Printer re initialized");
            }
        }

        /// <summary>
        /// Internal Method to Wait and Read data from Read Buffer.
        /// </summary>
        private byte[] Getdata(ref int len)
        {
            string m_ClassName = "Getdata() - ";
            try
            {
                if (mstream == null)
                {
                    mstream = gSetup.getGlobalStream();
                }
                // The timeout flag is cleared before the timer starts, so a flag left by an
                // earlier timer cannot end this wait straight away.
                toWait = false;
                startTimer(timeOut);

                // This is a busy poll: it spins until data arrives or the timer callback sets
                // toWait after timeOut milliseconds (5000 by default). It logs on every pass in
                // debug mode.
                while (true)
                {
                    if (toWait)
                    {
                        iReturnCode = SC_TIME_OUT;
                        if (help)
                        {
                            Console.WriteLine(TAG + m_ClassName +"Timeout");
                        }
                        cancelTimer();
                        return null;
                    }
                    else
                    {
                        if (help)
                        {
                            Console.WriteLine(TAG + m_ClassName +"polling");
                        }
                    }
                    if (mstream.DataAvailable)
                        break;
                }

                cancelTimer();
                int index = 0;

                // A reply longer than 255 bytes throws IndexOutOfRangeException, which the catch
                // below turns into null.
                byte[] temp = new byte[255];

                if (mstream.DataAvailable)
                {
                    // Reading stops at the first moment no byte is buffered, so a reply that
                    // arrives in pieces can be returned incomplete.
                    do
                    {
                        temp[index++] = (byte)mstream.ReadByte();
                    } while (mstream.DataAvailable);

                    len = index;
                    return temp;
                }

                return null;
            }
            catch (Exception exp)
            {
                if (help)
                {
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp.Message);
                }
                iReturnCode = SC_FAILURE;
                return null;
            }
        }

        /// <summary>
        /// Internal Method to return Value after performing specific action in 4C.
        /// </summary>
        private int Getdata1()
        {
            string m_ClassName = "Getdata1() - ";
            try
            {
                // This read is not timed. mstream.Read blocks until at least one byte arrives, and
                // only Buf[0] is examined.
                System.Threading.Thread.Sleep(100);
                byte[] Buf = new byte[10];
                mstream.Read(Buf, 0, Buf.Length);

                // 0x80 is the only byte that counts as success. 0x60 and every other value map to
                // SC_FAILURE, so the switch cannot tell the two apart by its result.
                switch (Buf[0])
                {
                    case 0x60:
                        {
                            retCode = SC_FAILURE;
                            if (help)
                            {
                                Console.WriteLine(TAG + m_ClassName +"ERROR! Command Improper\n");
                            }
                        }
                        break;
                    case 0x80:
                        {
                            if (help)
                            {
                                Console.WriteLine(TAG + m_ClassName +"success");
                            }
                            retCode = SC_SUCCESS;
                        }
                        break;
                    default:
                        {
                            retCode = SC_FAILURE;
                        }
                        break;
                }
                return retCode;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp.Message);
                return SC_FAILURE;
            }
        }

         /// <summary>
        /// Internal Method to Read from Read Buffer.
        /// </summary>
        private void readCmd(uint len)
        {
            string m_ClassName = "readCmd() - ";
            try
            {
                // When the read throws, readbyte stays allocated but holds zeros or a partial
                // read. Stream.Read may also return fewer than len bytes.
                readbyte = new byte[len];
                mstream.Read(readbyte, 0, readbyte.Length);
            }
            catch (Exception exp)
            {
                retCode = SC_FAILURE;
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception " + exp.Message);
            }
        }

        /// <summary>
        /// Internal Method to Get the appropriate Result code.
        /// </summary>
        private int getResultStat(Byte res)
        {
            for (int i = 0; i < GBP_ERROR_CODES.Length; i++)
            {
                if (GBP_ERROR_CODES[i] == res)
                {
                    // A reader status maps to -(2000 + its index in GBP_ERROR_CODES), which lines
                    // up with the public constants: 0x01 gives -2001 UNKNOWN_DRIVER and 0xfB gives
                    // -2027. The table and GBP_ERROR_CODES_STRINGS must keep the same order for
                    // these mappings to hold. 0x00 gives -2000, which has no named constant.
                    return ((-1) * (2000 + i));
                }
            }
            // Status bytes that are not in the table return SC_FAILURE (-1).
            return SC_FAILURE;
        }
        /// <summary>
        /// Internal Method to Initialize the Primary Smart Card.
        /// </summary>
        private int iInitializePrimarySC()
        {
            AppLogs objAppLog = new AppLogs();
            objAppLog.WriteLog(" INSIDE_iInitializePrimarySC");

            // Mode 3 is treated as already being primary smart-card mode, so no switch command is
            // sent.
            if (gSetup.iGetCurrentMode() == Setup.PRIMARYSMARTCARD)
            {
                return SC_SUCCESS;
            }
            writeCmd(Smart1mdcmd);
            System.Threading.Thread.Sleep(100);
            retCode = Getdata1();
            if (retCode == SC_SUCCESS)
            {
                gSetup.iSetCurrentMode(Setup.Modes.PRIMARY_SMARTCARD_MODE);
            }
            return retCode;
        }

        /// <summary>
        /// Internal Method to Initialize the Secondary Smart Card.
        /// </summary>
        private int iInitializeSecondarySC()
        {
            // Mode 4 is treated as already being secondary smart-card mode.
            if (gSetup.iGetCurrentMode() == Setup.SECONDARYSMARTCARD)
            {
                return SC_SUCCESS;
            }
            writeCmd(Smart2mdcmd);
            System.Threading.Thread.Sleep(100);
            retCode = Getdata1();
            if (retCode == SC_SUCCESS)
            {
                gSetup.iSetCurrentMode(Setup.Modes.SECONDARY_SMARTCARD_MODE);
            }
            return retCode;
        }

        /// <summary>
        /// Internal Method to initialize NAD and PCB values for Primary Smart Card.
        /// </summary>
        private void setPriNadPcb()
        {
            curNAD_Pri = 0x42;
            curPCB_Pri = 0x00;
        }
        /// <summary>
        /// Internal Method to initialize NAD and PCB values for Secondary Smart Card.
        /// </summary>
        private void setSecNadPcb1()
        {
            curNAD_Sec = 0x42;
            curPCB_Sec = 0x00;
        }

        /// <summary>
        /// Internal Method to do SAM Verification if Device Id Based Security is Enabled.
        /// </summary>
        private int iDoSamVerification()
        {
            if (!gSetup.isPRI_SC())
            {
                return SC_INACTIVE_PERIPHERAL;
            }
            // The device is reset before the verification check, every time this method runs.
            gSetup.doDeviceReset();

            if (gSetup.isDeviceVerified())
            {
                return SC_SUCCESS;
            }
            else
            {
                // Verification is tried only when the device is not yet verified, and a null
                // argument is passed.
                if (gSetup.iVerifyDevice(null) == 0)
                {
                    return SC_SUCCESS;
                }
            }
            return SC_INVALID_DEVICE_ID;
        }

        /// <summary>
        /// API to power up the selected Smart Card.
        /// </summary>
        public byte[] bSCPowerUp()
        {
            AppLogs objAppLog = new AppLogs();
            objAppLog.WriteLog(" INSIDE_bSCPowerUp");
            try
            {
                byte[] sendbuffer;
                byte[] resp;
                int iSCPInitResp;
                // A power-up attempt switches the terminal into primary mode first when needed,
                // even if the secondary reader was selected.
                if (gSetup.iGetCurrentMode() != Setup.PRIMARYSMARTCARD)
                {
                    objAppLog.WriteLog(" INSIDE_1_IF");
                    int resp1 = iInitializePrimarySC();
                    objAppLog.WriteLog(" INSIDE_bSCPowerUp_iInitializePrimarySC return value SCPInitResp = " + resp1.ToString());
                    // The long pause lets the terminal settle after the mode switch before the
                    // first framed command is sent.
                    System.Threading.Thread.Sleep(1500);
                    if (resp1 == SC_SUCCESS)
                    {
                        gSetup.iSetCurrentMode(Setup.Modes.PRIMARY_SMARTCARD_MODE);
                    }
                    else
                    {
                        iReturnCode = SC_FAILURE;
                        return null;
                    }
                }
                objAppLog.WriteLog(" INSIDE_bSCPowerUp calling verifyIO");
                verifyIO();
                sendbuffer = new byte[] { 0x12, 0x27 };//Power up consumer
                resp = new byte[100];
                byte[] send = makeCommandFormat(sendbuffer);
                iSCPInitResp = iSendrecv(send, resp);
                objAppLog.WriteLog(" INSIDE_bSCPowerUp iSendrecv return len = " + iSCPInitResp.ToString());
                // Every negative result from iSendrecv, including timeouts and PCB mismatches, is
                // collapsed into SC_FAILURE here.
                if (iSCPInitResp < 0)
                {
                    iReturnCode = SC_FAILURE;
                    return null;
                }
                // resp[3] is the reader status byte, which follows NAD, PCB and LEN. A nonzero
                // status is turned into a -2000 series code.
                if (resp[3] != GBP_SUCCESS)
                {
                    iReturnCode = getResultStat(resp[3]);
                    return null;
                }
                else if (resp[3] == GBP_SUCCESS)
                {
                    iReturnCode = SC_SUCCESS;
                    // The whole raw frame is returned, header and EDC included, in a 100-byte
                    // buffer padded with zeros.
                    return resp;
                }
                else
                {

                    iReturnCode = SC_FAILURE;
                    return null;
                }
            }
            catch (Exception)
            {
                iReturnCode = SC_FAILURE;
                return null;
            }
        }
        /// <summary>
        /// Definitions/Comments refer to bSCPowerUp() Method
        /// </summary>
        public int iSCPowerUp()
        {
            string m_ClassName = "iSCPowerUp() - ";
            try
            {
                verifyIO();
                byte[] sendbuffer = new byte[] { 0x12, 0x27 };
                byte[] resp = new byte[300];

                byte[] send = makeCommandFormat(sendbuffer);

                // Any negative result returns iReturnCode rather than the specific code from
                // iSendrecv, so a PCB or length error can show a stale value.
                if (iSendrecv(send, resp) < 0)
                {
                    return iReturnCode;
                }

                if (resp[3] != GBP_SUCCESS)
                {
                    return getResultStat(resp[3]);
                }
                else if (resp[3] == GBP_SUCCESS)
                {
                    getResultStat(resp[3]);
                    return SC_SUCCESS;
                }
                return SC_FAILURE;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp);

                iReturnCode = SC_FAILURE;
                // The exception is rethrown after iReturnCode is set, unlike bSCPowerUp, which
                // returns null.
                throw;
            }
        }
        /// <summary>
        /// API to Power Down the Smart Card that has been already Powered Up.
        /// </summary>
        public int iSCPowerDown()
        {
            string m_ClassName = "iSCPowerDown() - ";
            try
            {
                verifyIO();
                byte[] sendbuffer = new byte[] { 0x11 };//Power down card
                byte[] resp = new byte[100];

                byte[] send = makeCommandFormat(sendbuffer);

                if (iSendrecv(send, resp) < 0)
                {
                    return iReturnCode;
                }

                // resp is always 100 bytes long, so the length test is always true. The branch
                // depends only on the status byte.
                if (resp.Length > 3 && resp[3] == GBP_SUCCESS)
                {
                    return SC_SUCCESS;
                }

                if (resp[3] != GBP_SUCCESS)
                {
                    return getResultStat(resp[3]);

                }
                return SC_FAILURE;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp);

                iReturnCode = SC_FAILURE;
                return iReturnCode;
            }
        }

        /// <summary>
        /// Internal Method to Print the Array [For Debug Mode Only].
        /// </summary>
        private void dispArray(byte[] array1)
        {
            string m_ClassName = "dispArray() - ";
            int i = 0;
            String printStr = null;
            for (i = 0; i < array1.Length; i++)
            {
                printStr = printStr + (array1[i].ToString("X") + " ");
            }
            if (help)
            {
                Console.WriteLine(TAG + m_ClassName +"Result : " + printStr);
            }
        }
        /// <summary>
        /// API to get Smart Card Status.
        /// Please refer GemCore POS Manual.
        /// </summary>
        public int iSCGetCardStatus()
        {
            string m_ClassName = "iSCGetCardStatus() - ";
            AppLogs objAppLog = new AppLogs();
            objAppLog.WriteLog(" INSIDE_iSCGetCardStatus");
            try
            {
                verifyIO();
                objAppLog.WriteLog(" after_verifyIO");
                byte[] sendbuffer = new byte[] { 0x17 };//Get Card Status
                byte[] send;
                byte[] resp = new byte[100];

                send = makeCommandFormat(sendbuffer);
                int length = iSendrecv(send, resp);
                objAppLog.WriteLog(" iSendrecv len = " + length.ToString());
                if (length < 0)
                {
                    return iReturnCode;
                }

                // resp[4] is the first data byte after the status byte. Since resp is 100 bytes
                // long, this test always passes.
                if (resp.Length > 4)
                {
                    if (resp[4] == 0x00)
                    {
                        return SC_NOT_INSERTED;
                    }
                    else if (resp[4] == 0x04)
                    {
                        return SC_INSERTED_BUT_NOT_POWERED;
                    }
                    else if (resp[4] == 0x06 || resp[4] == 0x05 || resp[4] == 0x07)
                    {
                        return SC_INSERTED_AND_POWERED;
                    }
                    else if (resp[4] == 0xa2)
                    {
                        return CARD_MALFUNCTION;
                    }
                    else if (resp[4] == 0xf8)
                    {
                        // SC_HIGH_POWER_USAGE is positive (14), so callers cannot treat every
                        // nonzero result here as a negative error.
                        return SC_HIGH_POWER_USAGE;
                    }
                    else
                    {
                        return CARD_MALFUNCTION;
                    }
                }

                return SC_FAILURE;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp);

                iReturnCode = SC_FAILURE;
                throw;
            }
        }
        /// <summary>
        /// API to send an APDU to Currently Chosen smart card.
        /// </summary>
        /// <param name="bApduCommand">
        /// Command that should be sent to the Card Terminal to handle.
        /// </param>
        /// <returns>
        /// Response in Bytes.
        /// </returns>
        public byte[] bSendReceiveApduCommand(byte[] bApduCommand)
        {
            string m_ClassName = "bSendReceiveApduCommand() - ";
            try
            {
                 AppLogs objAppLog = new AppLogs();
            objAppLog.WriteLog("Inside_bSendReceiveApduCommand");
     
                verifyIO();
                byte[] sendbuffer = new byte[bApduCommand.Length + 1];
                // Each APDU is prefixed with byte 21 (SC_ISO_MODE), the first command byte the
                // reader receives. The framed APDU must stay within the 256-byte limit of
                // makeCommandFormat, so the APDU itself may be at most 255 bytes.
                sendbuffer[0] = SC_ISO_MODE;
                Array.Copy(bApduCommand, 0, sendbuffer, 1, bApduCommand.Length);
                
                byte[] send = new byte[0];
                byte[] resp = new byte[300];

                int rlen = 0;
                send = makeCommandFormat(sendbuffer);
                objAppLog.WriteLog("Inside_bSendReceiveApduCommand after makeCommandFormat");
                rlen = iSendrecv(send, resp);
                objAppLog.WriteLog("Inside_bSendReceiveApduCommand after iSendrecv len = " + rlen.ToString());
                if (rlen < 0)
                {
                    return null;
                }
                else
                {
                    // The result is rlen - 5 bytes long: the 3 header bytes, the status byte and
                    // the EDC are dropped. For rlen 8, data bytes 4..6 are copied.
                    byte[] No_SC_Prot_Resp = new byte[rlen - 5];
                    if (resp[3] == GBP_SUCCESS)
                    {
                        Array.Copy(resp, 4, No_SC_Prot_Resp, 0, rlen - 5 );
                        return No_SC_Prot_Resp;
                    }
                    else if (resp[3] == 0xe7)
                    {
                        Array.Copy(resp, 4, No_SC_Prot_Resp, 0, rlen - 5 );
                        return No_SC_Prot_Resp;
                    }
                    else if (resp[3] != GBP_SUCCESS)
                    {
                        Array.Copy(resp, 4, No_SC_Prot_Resp, 0, rlen - 5 );
                        iReturnCode = getResultStat(resp[3]);
                        return null;
                    }
                }
                iReturnCode = SC_FAILURE;
                return null;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp);

                // Every exception is reported as a timeout, including a null argument or a copy
                // error.
                iReturnCode = SC_TIME_OUT;
                return null;
            }
        }

        #region Timer Methods
        /// <summary>
        /// Internal Timer Function.
        /// It initialize Timer and start timer countdown.
        /// </summary>
        private void startTimer(double Timeout)
        {
            String m_ClassName = "startTimer() - ";
            try
            {
                toWait = false;
                // A fresh timer is created for each wait. The previous one was closed and set to
                // null by cancelTimer, which means cancelTimer must not run twice without a
                // startTimer in between.
                at = new System.Timers.Timer();
                at.Interval = Timeout;//Propogated
                at.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                at.Start();
                if (help)
                    Console.WriteLine(TAG + m_ClassName + "startTimer Started\n");

            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName + "Exception : " + exp);

                if (iReturnCode != SC_TIME_OUT)
                {
                    iReturnCode = SC_FAILURE;
                }
            }
        }
        /// <summary>
        /// Internal Timer Event Method.
        /// </summary>
        /// <param name="source">Object Passed to it</param>
        /// <param name="e">Elapsed Event</param>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            String m_ClassName = "OnTimedEvent() - ";
            if (help)
                Console.WriteLine(TAG + m_ClassName + "startTimer Started\n");

            // toWait is static and volatile, so the polling thread sees the change. Being static,
            // the flag is also shared by every SmartCard instance.
            toWait = true;
        }
        /// <summary>
        /// Internal Timer Stopping Function.
        /// </summary>
        private void cancelTimer()
        {
            String m_ClassName = "cancelTimer() - ";
            try
            {
                // Close stops the timer. The Elapsed callback can still run afterwards, so toWait
                // may be set after the wait has already ended. Getdata clears it again before its
                // next wait.
                at.Close();
                at = null;
                return;
            }
            catch (Exception exp)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + exp.Message);

                if (iReturnCode != SC_TIME_OUT)
                {
                    iReturnCode = SC_FAILURE;
                }
            }
        }
        #endregion

        /// <summary>
        /// To Flush Socket Stream of any Previous Data.
        /// </summary>
        private void vFlushStream()
        {
            String m_ClassName = "vFlushStream() - ";
            try
            {
                if (mstream != null)
                {
                    // The drained bytes are thrown away. More than 102400 pending bytes would
                    // overflow tmp and end the drain through the catch.
                    byte[] tmp = new byte[1024 * 100];
                    int index = 0;

                    while (mstream.DataAvailable)
                    {
                        tmp[index++] = (byte)mstream.ReadByte();
                    }
                    return;
                }
            }
            catch (Exception errException)
            {
                if (help)
                    Console.WriteLine(TAG + m_ClassName +"Exception : " + errException.Message);
            }
        }

        /// <summary>
        /// Internal Setup Object Reference.
        /// </summary>
        private Setup gSetup;

    }
}
