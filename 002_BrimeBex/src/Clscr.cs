/*
 * Drives a contactless card reader over the NetworkStream that Setup holds. Most public calls
 * first take a fresh stream when Setup flags a change, then switch the device into the CLSCR mode
 * through Setup, then hand off to a private worker that writes a command and parses the reply. The
 * APDU workers build a frame of 00 00 FF, a length byte and its check byte, the payload, a
 * checksum from bCalcDCS and a trailing 00. They read the reply through sendrecv or one of the two
 * sendrecv2 variants and pick fields at fixed offsets, using byte 9 as the length. Each of the
 * three exchange methods starts a System.Timers.Timer before it waits, and the timer's Elapsed
 * handler sets the static toWait flag while the caller polls DataAvailable. Results come back as a
 * status int or a byte array; a null array means failure, and the cause is left in returnCode for
 * iGetReturnCode.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace BrimeBex
{
    public class Clscr
    {
        /// <summary>
        /// Zero is success and every failure code is negative. This lets sendrecv and the
        /// three-argument sendrecv2 return either a byte count or one of these codes, so callers
        /// treat any negative result as an error.
        /// </summary>
        public const int CLSCR_SUCCESS = 0x00; // 0 
        public const int CLSCR_FAILURE = -1; // (-1)
        public const int CLSCR_PARAM_ERROR = -2; // (-2)
        public const int CLSCR_READ_TIME_OUT = -3; // (-3)
        public const int NOT_IN_CLSCR_MODE = -5; // (-5)
        /// <summary>
        /// Returned only by the three-argument sendrecv2, when the second wait after a six-byte
        /// first read runs out. In that case returnCode is set to CLSCR_READ_TIME_OUT, not to this
        /// value.
        /// </summary>
        public const int READ_TIME_OUT_2 = -31; // (-31)
        public const int CLSCR_INACTIVE_PERIPHERAL = -52; // (-52)
        public const int CLSCR_INVALID_DEVICE_ID = -53; // (-53)

        /// <summary>
        /// getRetCode maps a reader status byte to these codes, and the hex suffix of each name is
        /// that byte. The values count down from -2000 in switch order with no gaps, even where
        /// status bytes such as 0x08, 0x0C and 0x0F have no entry. For example, 0x14 maps to -2015.
        /// </summary>
        public const int TARGET_NOT_ANSWERED_01 = -2000;
        public const int CRC_ERROR_INTERNAL_02 = -2001;
        public const int PARITY_ERROR_INTERNAL_03 = -2002;
        public const int ERRONEOUS_BITCOUNT_04 = -2003;
        public const int MIFARE_FRAMING_ERROR_05 = -2004;
        public const int ABNORMAL_BIT_COLLISION_06 = -2005;
        public const int INSUFFICIENT_COMM_BUFFER_07 = -2006;
        public const int RF_BUFFER_OVERFLOW_CIU_09 = -2007;
        public const int FIELD_ACTIVATION_DELAY_0A = -2008;
        public const int RF_PROTOCOL_ERROR_0B = -2009;
        public const int INTERNAL_TEMP_ERROR_0D = -2010;
        public const int INTERNAL_BUFFER_OVERFLOW_0E = -2011;
        public const int INVALID_INTERNAL_PARAM_10 = -2012;
        public const int DEP_PROTOCOL_TARGET_RECV_ISSUE_12 = -2013;
        public const int INVALID_INTERNAL_FRAME_13 = -2014;
        public const int MIFARE_AUTH_ERROR_14 = -2015;
        public const int UID_CHECKBYTE_ERROR_23 = -2016;
        public const int DEP_PROTOCOL_INVALID_DEVSTATE_25 = -2017;
        public const int OPERATION_NOT_ALLOWED_26 = -2018;
        public const int COMMAND_NOT_ACCEPTED_27 = -2019;
        public const int INITIATOR_RELEASED_TARGET_29 = -2020;
        public const int IEC14443_3B_ID_NOT_MATCHED_2A = -2021;
        public const int IEC14443_3B_ACTIVATED_CARD_ERROR_2B = -2022;
        public const int DEP_212_424_PASSIVE_MISMATCH_2C = -2023;
        public const int OVER_CURRENT_DETECTED_2D = -2024;
        public const int MISSING_NAD_DEP_FRAME_2E = -2025;

        /// <summary>
        /// Prefix for every console line this class writes. The methods add their own TAG2 after
        /// it.
        /// </summary>
        public static string TAG = Setup.SDK + "Clscr ";
        /// <summary>
        /// Read from Setup.help once, when the class is initialized, and used to gate all console
        /// output here.
        /// </summary>
        private static bool help = Setup.help;
        /// <summary>
        /// This is static, and OnTimedEvent is static as well, so one flag is shared by every Clscr
        /// instance. A timer elapsing for one instance also ends the wait in another instance that
        /// is inside sendrecv or sendrecv2. It is volatile because the timer thread sets it while
        /// the calling thread spins on it.
        /// </summary>
        private static volatile bool toWait = false;

        /// <summary>
        /// startTimer replaces this with a new Timer and cancelTimer closes it and sets it to null.
        /// Between an exchange's cancel and the next start it is therefore null.
        /// </summary>
        private System.Timers.Timer Clscrtimer = new System.Timers.Timer();

        private Setup gSetup;
        private bool toWaitSamStopRecv;

        /// <summary>
        /// Every read and write in this class goes through this one stream. InitializeClscrStreams
        /// takes it again from Setup when Setup reports that the stream has changed.
        /// </summary>
        private NetworkStream mstream = null; // get this from the setup class

        private System.Timers.Timer junktimer;

        /// <summary>
        /// Holds 26 entries, the same count as the -2000 to -2025 codes and in the same order. The
        /// text for code c is at index -2000 - c; for example, -2015 is index 15,
        /// "Authentication_error".
        /// </summary>
        private static string[] GBP_ERROR_CODES_STRINGS = { "Time_Out", "CRC_error",
			"Parity_error", "erroneous_Bit_Count_has_been_detected",
			"Framing_error", "abnormal_bit-collision",
			"Communication_buffer_size_insufficient", "RF_Buffer_overflow",
			"RF_field_has_not_beeN_switched_on_in_time", "RF_Protocol_error",
			"Temperature_error", "Internal_buffer_overflow",
			"Invalid_parameter", "Reference_source_not_found",
			"Bad_length_of_RF_received_frame", "Authentication_error",
			"UID_Check_byte_is_wrong", "Invalid_device_state",
			"Operation_not_allowed", "not_acceptable", "released",
			"ID_of_the_card_doesnot_match",
			"card_previously_activated_has_disappeared", "Mismatch",
			"over-current", "NAD_missing" };

        /// <summary>
        /// Used as the first wait in sendrecv and in the one-argument sendrecv2. Raw2 and Scosta2
        /// also pass it as the second wait of the three-argument sendrecv2, whose first wait is a
        /// literal 15000.
        /// </summary>
        private const long Timeout_10000 = 10000; // 10 secs for some apdus
        private const long Timeout_15000 = 15000;


        /// <summary>
        /// Status of the most recent operation. Methods that return byte arrays signal failure only
        /// with null, so this is where a caller finds the cause.
        /// </summary>
        private int returnCode;

        /// <summary>
        /// Fails at construction if Setup has no stream yet, so every instance starts with a
        /// non-null mstream.
        /// </summary>
        public Clscr(Setup setup)
        {
            if (setup.getGlobalStream() == null)
            {
                throw new System.Exception("Invalid Socket/Socket Not Initialized");
            }

            mstream = setup.getGlobalStream();

            this.gSetup = setup;
        }

        /// <summary>
        /// Re-reads the stream from Setup and clears Setup's CLSCR change flag. Callers run this
        /// only when both the global and the CLSCR change flags are set, so a given change triggers
        /// one refresh.
        /// </summary>
        private void InitializeClscrStreams()
        {
            string TAG2 = "InitializeClscrStreams() - ";
            mstream = gSetup.getGlobalStream();
            gSetup.setIOstClscrChanged(false);
            if (help)
            {
                Console.WriteLine(TAG + TAG2 + "IO streams InitializeClscrStreams are initialized");
            }

        }

        /// <summary>
        /// If Setup already reports mode 7, the mode-switch command is not sent. The mode is
        /// recorded in Setup only when the reader acknowledges the command.
        /// </summary>
        private int iInitializeCLSCR()
        {
            // Sent as plain bytes through writeCmd rather than as a 0000FF frame. Getdata1 then
            // judges success from the first byte of the reply alone.
            byte[] command = new byte[] { 0x8A, 0xC9, 0x98, 0x04, 0x55 };
            if (gSetup.iGetCurrentMode() == Setup.CLSCR)
            {
                return CLSCR_SUCCESS;
            }

            // writeCmd drains any pending input first, so a leftover byte from an earlier exchange
            // is not read as this command's acknowledgement.
            writeCmd(command);
            Thread.Sleep(100);
            returnCode = Getdata1();
            if (returnCode == CLSCR_SUCCESS)
            {
                gSetup.iSetCurrentMode(Setup.Modes.CLSCR_MODE);
            }
            return returnCode;
        }

        /// <summary>
        /// Waits 100 ms, then makes a single Read of up to 10 bytes and looks only at the first
        /// byte: 0x80 means success, and 0x60 or any other value means CLSCR_FAILURE.
        /// </summary>
        private int Getdata1()
        {
            string TAG2 = "Getdata1() - ";
            try
            {
                Thread.Sleep(100);
                byte[] resp = new byte[10];
                mstream.Read(resp, 0, resp.Length);
                // If Read returns 0 bytes, resp[0] stays 0 from the new array and falls to the
                // default case as a failure.
                byte ackData = resp[0];
                switch (ackData)
                {
                    case 0x60:
                        returnCode = CLSCR_FAILURE;
                        if (help)
                        {
                            Console.WriteLine(TAG + TAG2 + "ERROR! Command Improper\n");
                        }
                        break;
                    case 0x80:
                        if (help)
                        {
                            Console.WriteLine(TAG + TAG2 + "success");
                        }
                        returnCode = 0;
                        break;

                    default:
                        returnCode = CLSCR_FAILURE;
                        break;
                }

                return returnCode;
            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception : " + e);
                }
                return CLSCR_FAILURE;
            }
        }

        /// <summary>
        /// Needs the CL_SC peripheral to be present, then resets the device on every call before
        /// checking verification. A device already verified succeeds without calling iVerifyDevice.
        /// </summary>
        private int iDoClscrVerification()
        {
            if (!gSetup.isCL_SC())
            {
                return CLSCR_INACTIVE_PERIPHERAL;
            }

            gSetup.doDeviceReset();

            if (gSetup.isDeviceVerified())
            {
                return CLSCR_SUCCESS;
            }

            if (gSetup.iVerifyDevice(null) == CLSCR_SUCCESS)
            {
                return CLSCR_SUCCESS;
            }

            return CLSCR_INVALID_DEVICE_ID;
        }

        /// <summary>
        /// Uses iInitializeCLSCR rather than Setup.iModeChange to enter the mode, and reports any
        /// failure there as CLSCR_INACTIVE_PERIPHERAL whatever the real cause. It then always runs
        /// iInititalizeX, even when the mode was already set.
        /// </summary>
        public int iInitialize()
        {
            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                int initResult = iInitializeCLSCR();
                // A 200 ms pause after the mode command, before the first framed exchange goes
                // out.
                Thread.Sleep(200);
                if (initResult == CLSCR_SUCCESS)
                {
                    gSetup.iSetCurrentMode(Setup.Modes.CLSCR_MODE);
                }
                else
                {
                    returnCode = CLSCR_INACTIVE_PERIPHERAL;
                    return returnCode;
                }
            }

            return iInititalizeX();
        }

        private int iInititalizeX()
        {
            string TAG2 = "iInititalizeX() - ";
            try
            {
                // The 0000FF part of this string follows the same header, length and check layout
                // that bSendRecvAPDU1 builds. It is preceded by extra 55 and 00 bytes.
                string sendMessage = "55550000000000FF03FDD414011700";
                byte[] sndBuf = gSetup.StringToByteArray(sendMessage);

                byte[] rcvBuf = new byte[300];
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Initiaer Command:\n" + BitConverter.ToString(sndBuf));
                }
                // Uses the plain sendrecv, so the reply comes from one Read into a 300-byte
                // buffer. A negative result is already a status code and is passed straight back.
                int len = sendrecv(sndBuf, rcvBuf);
                if (len < 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Error Occoured ");
                    }
                    return len;
                }
                // The len check comes first so that bytes 12 and 13 are tested only when this call
                // actually received them. Success needs those two bytes to equal 0x15 and 0x16.
                if (len < 14 || rcvBuf[12] != 0x15 || rcvBuf[13] != 0x16)
                {
                    returnCode = CLSCR_FAILURE;
                    return returnCode;
                }

                if (len > 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Initiator Respose is: " + len + "\n" + BitConverter.ToString(rcvBuf, 0, len));
                    }
                    return CLSCR_SUCCESS;
                }
                else
                {
                    return len;
                }

            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + TAG2 + "Exception : " + e);
            }
            return 0;
        }

        /// <summary>
        /// Same prefix as the other public entry points: refresh the stream if flagged, then make
        /// sure the device is in CLSCR mode before the frame goes out.
        /// </summary>
        public byte[] bGetATQ()
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstClscrChanged())
            {
                InitializeClscrStreams();
            }

            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                if (gSetup.iModeChange(requested) != CLSCR_SUCCESS)
                {
                    returnCode = CLSCR_INACTIVE_PERIPHERAL;
                    return null;
                }
            }
            return bGetATQ1(Timeout_10000);
        }

        /// <summary>
        /// Sends a fixed frame and reads the reply with the length-driven sendrecv2. The payload is
        /// taken from offset 13, with byte 9 giving its size.
        /// </summary>
        private byte[] bGetATQ1(long lTimeout)
        {
            string TAG2 = "bGetATQ1() - ";
            int outLen = -1;

            byte[] outData = null;

            try
            {
                string sendMessage = "0000FF05FBD460010100CA00";

                // The value -420 switches to the second command string and then resets the timeout
                // to Timeout_10000.
                if (lTimeout == -420)
                {
                    sendMessage = "0000FF09F7D460010500032023404000";
                    lTimeout = Timeout_10000;
                }
                byte[] sndBuf = gSetup.StringToByteArray(sendMessage);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "GetATQ&UID Command:\n" + BitConverter.ToString(sndBuf));
                }

                byte[] rcvBuf = sendrecv2(sndBuf);
                if (rcvBuf == null)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "NULL Resp recd.....");
                    }
                    // A null reply keeps CLSCR_READ_TIME_OUT if sendrecv2 recorded a timeout; any
                    // other null reply becomes CLSCR_FAILURE.
                    if (returnCode == CLSCR_READ_TIME_OUT)
                    {
                        returnCode = CLSCR_READ_TIME_OUT;
                        return null;
                    }
                    returnCode = CLSCR_FAILURE;

                    return null;
                }
                // This is the length of the array that sendrecv2 returned, so the outLen < 10 test
                // checks that array, not the count of bytes received.
                outLen = rcvBuf.Length;

                if (outLen < 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Error Occoured : " + outLen);
                    }
                    return null;
                }
                if (outLen < 10)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Less Data received : " + outLen);
                    }
                    returnCode = CLSCR_FAILURE;
                    return null;
                }

                int iAtqFirstByte = (0xFF & (rcvBuf[9]));

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Out Data Len: " + iAtqFirstByte);
                }

                // Byte 9 counts two bytes that are not returned. A value of 0, 1 or 2 is raised to
                // 2 and yields an empty array rather than a negative size.
                if (iAtqFirstByte <= 2)
                {
                    iAtqFirstByte = 2;
                }

                // For example, a byte 9 of 0x0C gives 12 - 2 = 10 bytes, copied from indexes 13 to
                // 22 of the reply.
                byte[] outdata = new byte[iAtqFirstByte - 2];
                Array.Copy(rcvBuf, 13, outdata, 0, outdata.Length);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Final Out Data : " + BitConverter.ToString(outdata));
                }
                returnCode = CLSCR_SUCCESS;
                return outdata;

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + e);
                }
                returnCode = CLSCR_FAILURE;
            }
            return outData;
        }

        public int iGetReturnCode()
        {
            return returnCode;
        }

        /// <summary>
        /// Refreshes the stream if flagged and makes sure of CLSCR mode; on a mode-change failure
        /// it returns null with returnCode set to CLSCR_INACTIVE_PERIPHERAL.
        /// </summary>
        public byte[] bSendRecvAPDU(byte[] bApdu)
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstClscrChanged())
            {
                InitializeClscrStreams();
            }

            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                if (gSetup.iModeChange(requested) != CLSCR_SUCCESS)
                {
                    returnCode = CLSCR_INACTIVE_PERIPHERAL;
                    return null;
                }
            }

            return bSendRecvAPDU1(bApdu);
        }

        /// <summary>
        /// Wraps the APDU after D4 40 01 in a 0000FF frame and exchanges it through the plain
        /// sendrecv. The reply payload is taken from offset 12.
        /// </summary>
        private byte[] bSendRecvAPDU1(byte[] bApdu)
        {
            string TAG2 = "bSendRecvAPDU1() - ";
            byte[] result = null;
            try
            {
                // A null or empty APDU returns null with CLSCR_PARAM_ERROR, and nothing is written
                // to the stream.
                if (bApdu == null || bApdu.Length == 0)
                {
                    returnCode = CLSCR_PARAM_ERROR;
                    return null;
                }

                MemoryStream tempOS = new MemoryStream();
                string sendMessage = "0000FF";
                byte[] temp = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp, 0, temp.Length);


                // The length counts the three prefix bytes D4, 40 and 01 plus the APDU. For a
                // 4-byte APDU it is 7.
                int paramLen = bApdu.Length + 3; // (D4 + 40 + 01)

                // Only the low byte of paramLen is kept, so the length byte describes the frame
                // correctly only for APDUs of up to 252 bytes.
                byte len = (byte)paramLen;

                int and = (0xFF & paramLen);
                // The check byte is 256 minus the length, so length plus check is 0 modulo 256.
                // For a length of 7 the check is 0xF9, and 0x07 + 0xF9 = 0x100.
                int sub = 0xFF - and + 1;
                string fHex = sub.ToString("X2");
                byte[] fHexAA = gSetup.StringToByteArray(fHex);

                if (help)
                {
                    Console.WriteLine(TAG, "> 3 " + BitConverter.ToString(fHexAA));
                }

                byte fc = fHexAA[0];

                tempOS.WriteByte(len);
                tempOS.WriteByte(fc);

                sendMessage = "D44001";
                byte[] temp2 = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp2, 0, temp2.Length);
                tempOS.Write(bApdu, 0, bApdu.Length);

                // The checksum covers only D4 40 01 and the APDU, not the header or the length
                // bytes.
                MemoryStream dosDcs = new MemoryStream();
                dosDcs.Write(temp2, 0, temp2.Length);
                dosDcs.Write(bApdu, 0, bApdu.Length);

                // GetBuffer returns the whole internal buffer, which can be longer than what was
                // written. The extra bytes are zero and leave the sum in bCalcDCS unchanged.
                byte[] bDcsArr = dosDcs.GetBuffer();
                // For D4 40 01 followed by 00 A4 04 00, the bytes sum to 0x1BD. The checksum is
                // 0x100 - 0xBD = 0x43, and 0x1BD + 0x43 = 0x200, which is 0 modulo 256.
                byte bDcs = bCalcDCS(bDcsArr);

                tempOS.WriteByte(bDcs);
                // Closing 00 byte of the frame, written after the checksum.
                tempOS.WriteByte(0x00);
                byte[] sndBuf = tempOS.GetBuffer();

                byte[] rcvBuf = new byte[1000];
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "APDU Command : " + BitConverter.ToString(sndBuf));
                }

                int len2 = sendrecv(sndBuf, rcvBuf);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Data received len....." + len2);
                }
                if (len2 < 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Error Occoured  " + len2);
                    }
                    return null;
                }
                if (len2 < 10)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Less Data Received Len : " + len2);
                    }
                    returnCode = CLSCR_FAILURE;
                    return null;
                }

                // Byte 9 of the reply is read as the length, and the payload starts at index 12.
                // This layout assumes the reply carries a six-byte prefix before its own 0000FF
                // header.
                int iOutDataLen = (0xFF & (rcvBuf[9]));

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Out Data Len: " + iOutDataLen);
                }

                if (iOutDataLen <= 2)
                {
                    iOutDataLen = 2;
                }
                // Copies length - 1 bytes; for example, a byte 9 of 5 copies 4 bytes from indexes
                // 12 to 15. Values of 2 or less are raised to 2, so at least one byte is returned.
                byte[] outdata = new byte[iOutDataLen - 1];
                System.Array.Copy(rcvBuf, 12, outdata, 0, iOutDataLen - 1);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Final Out Data : " + BitConverter.ToString(outdata));
                }
                returnCode = CLSCR_SUCCESS;
                return outdata;

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception in SendRecvAPDU " + e);
                }
                returnCode = CLSCR_FAILURE;
            }

            return result;

        }


        /// <summary>
        /// Same entry checks as bSendRecvAPDU. The bytes passed in follow D4 directly, so the
        /// caller supplies the command code and its parameters itself.
        /// </summary>
        public byte[] bSendRecvAPDU_Raw(byte[] bApdu)
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstClscrChanged())
            {
                InitializeClscrStreams();
            }

            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                if (gSetup.iModeChange(requested) != CLSCR_SUCCESS)
                {
                    returnCode = CLSCR_INACTIVE_PERIPHERAL;
                    return null;
                }
            }

            return bSendRecvAPDU_Raw2(bApdu);
        }

        private byte[] bSendRecvAPDU_Raw2(byte[] bApdu)
        {
            string TAG2 = "bSendRecvAPDU_Raw2() - ";
            try
            {
                // A null or empty input returns null with returnCode set to CLSCR_READ_TIME_OUT
                // rather than CLSCR_PARAM_ERROR.
                if (bApdu == null || bApdu.Length == 0)
                {
                    returnCode = CLSCR_READ_TIME_OUT;
                    return null;
                }
                MemoryStream tempOS = new MemoryStream();
                string sendMessage = "0000FF";
                byte[] temp = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp, 0, temp.Length);

                // Only D4 is added in front here, so a 5-byte input gives a length of 6 and a
                // check byte of 0xFA.
                int paramLen = bApdu.Length + 1; // (D4)

                byte len = (byte)paramLen;

                int and = (0xFF & paramLen);
                int sub = 0xFF - and + 1;
                string fHex = sub.ToString("X2");
                byte[] fHexAA = gSetup.StringToByteArray(fHex);

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "> 3 " + BitConverter.ToString(fHexAA));
                }

                byte fc = fHexAA[0];

                tempOS.WriteByte(len);
                tempOS.WriteByte(fc);

                sendMessage = "D4";
                byte[] temp2 = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp2, 0, temp2.Length);
                tempOS.Write(bApdu, 0, bApdu.Length);

                MemoryStream dosDcs = new MemoryStream();
                dosDcs.Write(temp2, 0, temp2.Length);
                dosDcs.Write(bApdu, 0, bApdu.Length);

                byte[] bDcsArr = dosDcs.GetBuffer();
                byte bDcs = bCalcDCS(bDcsArr);

                tempOS.WriteByte(bDcs);
                tempOS.WriteByte(0x00);

                byte[] sndBuf = tempOS.GetBuffer();

                byte[] rcvBuf = new byte[1000];
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "APDU Command 2 : " + BitConverter.ToString(sndBuf));
                }

                // Uses the two-stage sendrecv2: first a 15 s wait, then, if only six bytes came
                // back, a second wait of Timeout_10000 for the rest.
                int len2 = sendrecv2(sndBuf, rcvBuf, Timeout_10000);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Data received len....." + len2);
                }

                if (len2 < 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Error Occoured  " + len2);

                    }
                    return null;
                }

                if (len2 < 10)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Less Data Received Len : " + len2);

                    }
                    returnCode = CLSCR_FAILURE;
                    return null;
                }

                int iOutDataLen = (0xFF & (rcvBuf[9]));

                if (help)
                {
                    Console.WriteLine(TAG, "Out Data Len: " + iOutDataLen);
                }

                if (iOutDataLen <= 2)
                {
                    iOutDataLen = 2;
                }
                byte[] outdata = new byte[iOutDataLen - 1];
                // Parses like bSendRecvAPDU1: length - 1 bytes copied from index 12, with a
                // minimum of one byte.
                System.Array.Copy(rcvBuf, 12, outdata, 0, iOutDataLen - 1);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Final Out Data : " + BitConverter.ToString(outdata));
                }
                returnCode = CLSCR_SUCCESS;
                return outdata;

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception in SendRecvAPDU " + e);
                }
                returnCode = CLSCR_FAILURE;
            }
            return null;

        }

        /// <summary>
        /// Same entry checks as bSendRecvAPDU. The worker differs in the exchange method it uses
        /// and in reading a status byte from the reply.
        /// </summary>
        public byte[] bSendRecvAPDU_Scosta(byte[] bApdu)
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstClscrChanged())
            {
                InitializeClscrStreams();
            }
            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                if (gSetup.iModeChange(requested) != CLSCR_SUCCESS)
                {
                    returnCode = CLSCR_INACTIVE_PERIPHERAL;
                    return null;
                }
            }
            return bSendRecvAPDU_Scosta2(bApdu);
        }

        /// <summary>
        /// Builds the same D4 40 01 frame as bSendRecvAPDU1 but sends it through the two-stage
        /// sendrecv2. It then checks the status byte at index 13 before returning the data that
        /// follows it.
        /// </summary>
        private byte[] bSendRecvAPDU_Scosta2(byte[] bApdu)
        {
            string TAG2 = "bSendRecvAPDU_Scosta2() - ";
            try
            {
                if (bApdu == null || bApdu.Length == 0)
                {
                    returnCode = CLSCR_READ_TIME_OUT;
                    return null;
                }
                MemoryStream tempOS = new MemoryStream();
                string sendMessage = "0000FF";
                byte[] temp = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp, 0, temp.Length);


                int paramLen = bApdu.Length + 3; // (D4 + 40 + 01)

                byte len = (byte)paramLen;

                int and = (0xFF & paramLen);
                int sub = 0xFF - and + 1;
                string fHex = sub.ToString("X2");
                byte[] fHexAA = gSetup.StringToByteArray(fHex);

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "> 3 " + BitConverter.ToString(fHexAA));
                }

                byte fc = fHexAA[0];

                tempOS.WriteByte(len);
                tempOS.WriteByte(fc);

                sendMessage = "D44001";
                byte[] temp2 = gSetup.StringToByteArray(sendMessage);
                tempOS.Write(temp2, 0, temp2.Length);
                tempOS.Write(bApdu, 0, bApdu.Length);

                MemoryStream dosDcs = new MemoryStream();
                dosDcs.Write(temp2, 0, temp2.Length);
                dosDcs.Write(bApdu, 0, bApdu.Length);

                byte[] bDcsArr = dosDcs.GetBuffer();
                byte bDcs = bCalcDCS(bDcsArr);

                tempOS.WriteByte(bDcs);
                tempOS.WriteByte(0x00);

                byte[] sndBuf = tempOS.GetBuffer();

                byte[] rcvBuf = new byte[1000];

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "APDU Command 2 : " + BitConverter.ToString(sndBuf));
                }

                int len2 = sendrecv2(sndBuf, rcvBuf, Timeout_10000);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Data received len....." + len2);
                }

                if (len2 < 0)
                {
                    if (help)
                    {
                        Console.Write(TAG + TAG2 + "Error Occoured  " + len2);
                    }
                    return null;
                }
                if (len2 < 10)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Less Data Received Len : " + len2);
                    }
                    returnCode = CLSCR_FAILURE;
                    return null;
                }

                int iOutDataLen = (0xFF & (rcvBuf[9]));

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Out Data Len: " + iOutDataLen);
                }

                // A length of 3 means the reply carries no data beyond byte 12 and the status at
                // byte 13.
                if (iOutDataLen == 3)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Only Status Byte Received Len : " + len2 + "\n>>>> " + BitConverter.ToString(rcvBuf, 0, len2));
                    }

                    // Byte 12 of 0x41 with status 0x00 is a success with no data, so an empty
                    // array comes back instead of null. Any other pair is mapped through
                    // getRetCode and returns null.
                    if (rcvBuf[12] == 0x41 && rcvBuf[13] == 0x00)
                    {
                        returnCode = CLSCR_SUCCESS;
                        return new byte[0];
                    }

                    returnCode = getRetCode(rcvBuf[13]);
                    return null;
                }

                // Returns length - 3 bytes from index 14; a length of 0x0B gives 8 bytes, at
                // indexes 14 to 21. A length below 3 makes the array size negative, which throws
                // and ends in the catch with CLSCR_FAILURE.
                byte[] outdata = new byte[iOutDataLen - 3];
                Array.Copy(rcvBuf, 14, outdata, 0, iOutDataLen - 3);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Final Out Data : " + BitConverter.ToString(outdata));
                }
                returnCode = CLSCR_SUCCESS;
                return outdata;

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception in SendRecvAPDU " + e);
                }
                returnCode = CLSCR_FAILURE;
            }

            return null;

        }

        /// <summary>
        /// Turns one status byte into a code: 0x00 gives success and each listed byte gives its
        /// constant.
        /// </summary>
        private int getRetCode(byte b)
        {
            switch (b)
            {
                case 0x00:
                    return CLSCR_SUCCESS;
                case 0x01:
                    return TARGET_NOT_ANSWERED_01;
                case 0x02:
                    return CRC_ERROR_INTERNAL_02;
                case 0x03:
                    return PARITY_ERROR_INTERNAL_03;
                case 0x04:
                    return ERRONEOUS_BITCOUNT_04;
                case 0x05:
                    return MIFARE_FRAMING_ERROR_05;
                case 0x06:
                    return ABNORMAL_BIT_COLLISION_06;
                case 0x07:
                    return INSUFFICIENT_COMM_BUFFER_07;
                case 0x09:
                    return RF_BUFFER_OVERFLOW_CIU_09;
                case 0x0A:
                    return FIELD_ACTIVATION_DELAY_0A;
                case 0x0B:
                    return RF_PROTOCOL_ERROR_0B;
                case 0x0D:
                    return INTERNAL_TEMP_ERROR_0D;
                case 0x0E:
                    return INTERNAL_BUFFER_OVERFLOW_0E;
                case 0x10:
                    return INVALID_INTERNAL_PARAM_10;
                case 0x12:
                    return DEP_PROTOCOL_TARGET_RECV_ISSUE_12;
                case 0x13:
                    return INVALID_INTERNAL_FRAME_13;
                case 0x14:
                    return MIFARE_AUTH_ERROR_14;
                case 0x23:
                    return UID_CHECKBYTE_ERROR_23;
                case 0x25:
                    return DEP_PROTOCOL_INVALID_DEVSTATE_25;
                case 0x26:
                    return OPERATION_NOT_ALLOWED_26;
                case 0x27:
                    return COMMAND_NOT_ACCEPTED_27;
                case 0x29:
                    return INITIATOR_RELEASED_TARGET_29;
                case 0x2A:
                    return IEC14443_3B_ID_NOT_MATCHED_2A;
                case 0x2B:
                    return IEC14443_3B_ACTIVATED_CARD_ERROR_2B;
                case 0x2C:
                    return DEP_212_424_PASSIVE_MISMATCH_2C;
                case 0x2D:
                    return OVER_CURRENT_DETECTED_2D;
                case 0x2E:
                    return MISSING_NAD_DEP_FRAME_2E;
            }
            // Any byte without a case, for example 0x08 or 0x24, becomes CLSCR_FAILURE.
            return CLSCR_FAILURE;
        }

        /// <summary>
        /// Same refresh and mode steps as the other public entry points before the power-down frame
        /// is sent.
        /// </summary>
        public int iPowerdown()
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstClscrChanged())
            {
                InitializeClscrStreams();
            }

            int requested = Setup.CLSCR;
            if (gSetup.iGetCurrentMode() != requested)
            {
                if (gSetup.iModeChange(requested) != CLSCR_SUCCESS)
                    return CLSCR_INACTIVE_PERIPHERAL;
            }

            return iPowerdown1();
        }

        /// <summary>
        /// Sends a fixed frame through the length-driven sendrecv2. Any non-null reply counts as
        /// success.
        /// </summary>
        private int iPowerdown1()
        {
            string TAG2 = "iPowerdown1() - ";
            try
            {
                string sendMessage = "0000FF04FCD41610000600";

                byte[] sndBuf = gSetup.StringToByteArray(sendMessage);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Powerdown Command:\n" + BitConverter.ToString(sndBuf));
                }
                int outLen = -1;
                byte[] outdata = sendrecv2(sndBuf);

                if (outdata == null)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "NULL Resp recd.....");
                    }
                    // Keeps the timeout status that sendrecv2 set, so callers can tell a reader
                    // that did not answer from any other failure.
                    if (returnCode == CLSCR_READ_TIME_OUT)
                    {
                        returnCode = CLSCR_READ_TIME_OUT;
                        return CLSCR_READ_TIME_OUT;
                    }
                    returnCode = CLSCR_FAILURE;
                    return CLSCR_FAILURE;
                }
                outLen = outdata.Length;

                if (outLen > 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Powerdown Respose is: " + outdata.Length + "\n" + BitConverter.ToString(outdata, 0, outLen));
                    }
                    return CLSCR_SUCCESS;
                }
                else
                {
                    return CLSCR_FAILURE;
                }

            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + TAG2 + "Exception : " + e);
            }
            return CLSCR_FAILURE;
        }

        /// <summary>
        /// Adds every byte as an unsigned value from 0 to 255, with no wrap. onStr2 is false, so
        /// only the first and last log lines can print.
        /// </summary>
        private int addArray(byte[] bArray)
        {
            string TAG2 = "addArray() - ";
            int k = 0;
            bool onStr2 = false;
            if (help)
            {
                Console.WriteLine(TAG + TAG2 + "addArray");
            }

            for (int j = 0; j < bArray.Length; j++)
            {
                if (onStr2 && help)
                {
                    Console.WriteLine(TAG + TAG2 + " " + j + ">> bArray i Dec: " + bArray[j] + ", Hex: " + BitConverter.ToString(new byte[] { bArray[j] }));

                }
                int tempVal = (0xFF & bArray[j]);
                string tStr = tempVal.ToString("X");
                if (onStr2 && help)
                {
                    Console.WriteLine(TAG + TAG2 + "  >> tmp val  Dec: " + tempVal + ", Hex: " + tStr);

                }

                k += tempVal;
                string tStr2 = k.ToString("X");
                if (onStr2 && help)
                {
                    Console.WriteLine(TAG + TAG2 + "  >> k value  Dec: " + k + ", Hex: " + tStr2);

                }
                if (onStr2 && help)
                {
                    Console.WriteLine(TAG + TAG2 + "-----" + j + "-----");
                }
            }
            if (help)
            {
                Console.WriteLine(TAG + TAG2 + "value of k : " + k);
            }
            return k;
        }

        /// <summary>
        /// Returns the byte that makes the sum of bArray come to 0 modulo 256. The eight-digit hex
        /// of the sum is decoded and index 3, its lowest byte, is kept; that byte is subtracted
        /// from 256 and the low byte is taken again. A sum whose low byte is 0 gives 256, whose low
        /// byte is 0, so the checksum is 0x00.
        /// </summary>
        private byte bCalcDCS(byte[] bArray)
        {
            byte result = 0x00;
            int k = 0;
            k = addArray(bArray);
            string tStr = k.ToString("X8");
            result = gSetup.StringToByteArray(tStr)[3];
            int temp = 0xFF & result;
            int sub = 0xFF - temp + 1;
            string dTr = sub.ToString("X8");
            result = gSetup.StringToByteArray(dTr)[3];
            return result;
        }

        /// <summary>
        /// This is the plain exchange. The loop ends when data arrives or when no reply has come
        /// within Timeout_10000 ms. After that comes one Read of up to resp.Length bytes.
        /// </summary>
        private int sendrecv(byte[] data, byte[] resp)
        {
            int out_len = 0;
            // Clears the per-instance flag and sets success up front, so a timeout or exception
            // below is the only thing that changes returnCode.
            toWaitSamStopRecv = false;
            returnCode = CLSCR_SUCCESS;

            string TAG2 = "sendrecv() - ";
            try
            {
                mstream.Flush();
                mstream.Write(data, 0, data.Length);
                // Gives the reader 100 ms to start answering before the timer is armed.
                Thread.Sleep(100);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Sent Data:" + BitConverter.ToString(data));
                }


                // startTimer clears the static toWait flag. Without it, a flag left true by an
                // earlier timeout would end this loop at once.
                startTimer(Timeout_10000);
                do
                {
                    // The loop polls DataAvailable without sleeping. It stops as soon as any byte
                    // is available, not when the whole reply has arrived.
                    if (toWaitSamStopRecv || toWait)
                    {
                        if (help)
                        {
                            Console.WriteLine(TAG + TAG2 + "Timeout Occourred");
                        }
                        cancelTimer();
                        returnCode = CLSCR_READ_TIME_OUT;
                        return CLSCR_READ_TIME_OUT;
                    }

                } while (!mstream.DataAvailable);
                cancelTimer();
                // Read returns only the bytes already received. This pause lets the rest of the
                // reply arrive so that the single Read below gets all of it.
                Thread.Sleep(100);
                out_len = mstream.Read(resp, 0, resp.Length);
                if (help && out_len > 0)
                {
                    Console.WriteLine(TAG + TAG2 + ">>>>>Resp: " + BitConverter.ToString(resp, 0, out_len));
                }

            }
            catch (Exception)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Send Exception generated");
                }
                returnCode = CLSCR_FAILURE;
                return CLSCR_FAILURE;
            }
            return out_len;
        }

        /// <summary>
        /// Reads a reply whose size is given by its own length byte. The first 10 bytes are read,
        /// byte 9 is taken as n, and n + 3 more bytes are read; both parts are returned in one
        /// array. Null means a timeout, a short read or an exception.
        /// </summary>
        private byte[] sendrecv2(byte[] data)
        {
            string TAG2 = "sendrecv2() - ";
            byte[] inData = new byte[0];
            toWaitSamStopRecv = false;
            returnCode = CLSCR_SUCCESS;
            try
            {
                mstream.Flush();

                mstream.Write(data, 0, data.Length);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Sent 3 Data:" + BitConverter.ToString(data));
                }

                startTimer(Timeout_10000);
                do
                {
                    if (toWaitSamStopRecv || toWait)
                    {
                        if (help)
                        {
                            Console.WriteLine(TAG + TAG2 + "Timeout 3 Occourred");
                        }
                        cancelTimer();
                        returnCode = CLSCR_READ_TIME_OUT;
                        return null;
                    }
                } while (!mstream.DataAvailable);
                cancelTimer();

                MemoryStream outStream = new MemoryStream();

                // iReadNoofBytes returns null unless all 10 bytes arrive, so buf[9] below is
                // always present.
                byte[] buf = iReadNoofBytes(10);
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Readbytes : " + BitConverter.ToString(buf));
                }
                if (buf == null || buf.Length < 10)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Data 3 Reception Error");
                    }
                    inData = new byte[0];
                    return null;
                }

                int iOutDataLen = (0xFF & (buf[9]));

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Reading 3 Rest data Len : " + iOutDataLen + ", +3:" + (iOutDataLen + 3));
                }

                // For example, a byte 9 of 0x0C makes this read 15 more bytes, so the reply is 25
                // bytes in all.
                iOutDataLen += 3;

                byte[] buf2 = iReadNoofBytes(iOutDataLen);

                if (buf2 == null || buf2.Length == 0)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Data 3 Reception Error");
                    }
                    inData = new byte[0];
                    return null;
                }

                outStream.Write(buf, 0, buf.Length);
                outStream.Write(buf2, 0, buf2.Length);

                // GetBuffer returns the stream's whole internal buffer. The array can therefore be
                // longer than the bytes received, with zero bytes after them.
                inData = outStream.GetBuffer();

                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Total Data 3 : " + BitConverter.ToString(inData));
                }

                return inData;

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception : " + e);
                }
                returnCode = CLSCR_FAILURE;
                return null;
            }
        }


        /// <summary>
        /// Two-stage exchange. If the first Read returns exactly six bytes, the reply is treated as
        /// an acknowledgement only, and the call waits again for the data and appends it into resp.
        /// </summary>
        private int sendrecv2(byte[] data, byte[] resp, long lTimeOUT)
        {
            string TAG2 = "sendrecv2() - ";
            int out_len = 0;
            toWaitSamStopRecv = false;
            returnCode = CLSCR_SUCCESS;
            try
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Sent Data 2 : " + BitConverter.ToString(data));
                }
                mstream.Flush();
                mstream.Write(data, 0, data.Length);
                // The first wait is a fixed 15000 ms. lTimeOUT applies only to the second wait.
                startTimer(15000);
                do
                {
                    if (toWaitSamStopRecv || toWait)
                    {
                        if (help)
                        {
                            Console.WriteLine(TAG + TAG2 + "Timeout Occourred");
                        }
                        cancelTimer();
                        returnCode = CLSCR_READ_TIME_OUT;
                        return CLSCR_READ_TIME_OUT;
                    }
                } while (!mstream.DataAvailable);
                cancelTimer();
                // A 30 ms pause so that the single Read below can collect more of the reply.
                Thread.Sleep(30);
                out_len = mstream.Read(resp, 0, resp.Length);
                if (help && out_len > 0)
                {
                    Console.WriteLine(TAG + TAG2 + ">>>>> 2 Resp " + out_len + ": " + BitConverter.ToString(resp, 0, out_len));
                }

                // Only a first Read of exactly six bytes triggers the second stage; any other
                // count is returned as it is.
                if (out_len == 6)
                {
                    if (help)
                    {
                        Console.WriteLine(TAG + TAG2 + "Only Ack Received... Waiting more to read... ");
                    }
                    toWaitSamStopRecv = false;
                    startTimer(lTimeOUT);
                    do
                    {
                        if (toWaitSamStopRecv || toWait)
                        {
                            if (help)
                            {
                                Console.WriteLine(TAG + TAG2 + "Timeout Occourred");
                            }
                            cancelTimer();
                            returnCode = CLSCR_READ_TIME_OUT;
                            // Returns READ_TIME_OUT_2 while returnCode is set to
                            // CLSCR_READ_TIME_OUT, so the two can differ after this path.
                            return READ_TIME_OUT_2;
                        }
                    } while (!mstream.DataAvailable);
                    cancelTimer();
                    Thread.Sleep(35);
                    byte[] resp2 = new byte[512];
                    // Caps the second read so the append fits in resp. With the 1000-byte buffers
                    // used here and 6 bytes already read, the cap is min(512, 994) = 512.
                    int add_out_len = mstream.Read(resp2, 0, Math.Min(resp2.Length, resp.Length - out_len));
                    if (help && add_out_len > 0)
                    {
                        Console.WriteLine(TAG, ">>>>>>> Resp2 " + add_out_len + ": " + BitConverter.ToString(resp2, 0, add_out_len));
                    }

                    Array.Copy(resp2, 0, resp, out_len, add_out_len);
                    // out_len becomes the total of both reads; for example, 6 bytes then 25 bytes
                    // give 31.
                    out_len += add_out_len;
                    if (help && add_out_len > 0)
                    {
                        Console.WriteLine(TAG + TAG2 + ">>>>>>> 2 All Resp " + out_len + ": " + BitConverter.ToString(resp, 0, out_len));
                    }
                }
            }
            catch (Exception)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Send Exception generated");
                }
                returnCode = CLSCR_FAILURE;
                return CLSCR_FAILURE;
            }
            return out_len;
        }

        /// <summary>
        /// Reads one byte at a time until exactly iNoofBytes have arrived. ReadByte waits for each
        /// byte, and -1 means the stream ended. Returns null if the stream ended or threw before
        /// the count was reached.
        /// </summary>
        private byte[] iReadNoofBytes(int iNoofBytes)
        {
            string TAG2 = "iReadNoofBytes() - ";
            if (help)
            {
                Console.WriteLine(TAG + TAG2 + "<<<<<<<<<<  iReadNoofBytes : " + iNoofBytes);
            }
            // With an initial capacity of iNoofBytes and exactly that many bytes written,
            // GetBuffer below returns an array of exactly iNoofBytes.
            MemoryStream resp_msg = new MemoryStream(iNoofBytes);
            int k = 0;
            byte[] robj;
            while (k < iNoofBytes)
            {
                try
                {
                    int b = mstream.ReadByte();
                    if (b < 0)
                    {
                        break;
                    }
                    resp_msg.WriteByte((byte)b);
                    k++;
                }
                catch (Exception e)
                {
                    if (help) Console.WriteLine(TAG + TAG2 + "Exception is " + e);
                    break;
                }
            }
            if (k < iNoofBytes)
            {
                return null;
            }
            robj = resp_msg.GetBuffer();
            // A request for 0 bytes ends here with null, because the buffer is empty.
            if (robj.Length == 0)
            {
                return null;
            }
            if (help) Console.WriteLine(TAG + TAG2 + ">>>>>>>>>>  Response  <" + iNoofBytes + "> " + BitConverter.ToString(robj));

            if (help) Console.WriteLine(TAG + TAG2 + "Response: " + BitConverter.ToString(robj));
            return robj;
        }

        /// <summary>
        /// Drains pending input, writes the command and flushes. Errors are logged and stored in
        /// returnCode rather than thrown.
        /// </summary>
        private void writeCmd(byte[] buffer)
        {
            string TAG2 = "writeCmd() - ";
            try
            {
                vFlushStream();
                mstream.Write(buffer, 0, buffer.Length);
                mstream.Flush();
            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception:" + e);
                }
                returnCode = CLSCR_FAILURE;
            }
        }

        /// <summary>
        /// Reads and discards whatever is already buffered on the stream. It stops when
        /// DataAvailable turns false, so bytes that arrive afterward are not drained.
        /// </summary>
        private void vFlushStream()
        {
            string TAG2 = "vFlushStream() - ";
            try
            {
                if (mstream != null)
                {
                    byte[] buf = new byte[1024 * 100];
                    int j = 0;
                    while (mstream.DataAvailable)
                    {
                        int b = mstream.ReadByte();
                        if (b < 0)
                        {
                            break;
                        }
                        if (j < buf.Length)
                        {
                            buf[j++] = (byte)b;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + TAG2 + "Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Must be called before each wait loop: it clears toWait and arms a fresh timer whose
        /// Elapsed event sets toWait. AutoReset is left at its default of true, so the event
        /// repeats until cancelTimer closes the timer.
        /// </summary>
        private void startTimer(double Timeout)
        {
            string TAG2 = "startTimer() - ";
            try
            {
                toWait = false;
                Clscrtimer = new System.Timers.Timer();
                Clscrtimer.Interval = Timeout;
                Clscrtimer.Elapsed += OnTimedEvent;
                Clscrtimer.Start();
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "startTimer");
                }

            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception: " + e);
                }
                returnCode = CLSCR_FAILURE;
            }
        }

        /// <summary>
        /// Runs on a timer thread. It only sets the static flag that the polling loops read.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            string TAG2 = "OnTimedEvent() - ";
            if (help)
            {
                Console.WriteLine(TAG + TAG2 + "startTimer Started");
            }
            toWait = true;
        }

        /// <summary>
        /// Closes and releases the current timer. toWait is left as it is, so the next startTimer
        /// has to clear it.
        /// </summary>
        private void cancelTimer()
        {
            string TAG2 = "cancelTimer() - ";
            try
            {
                Clscrtimer.Close();
                Clscrtimer = null;
            }
            catch (Exception e)
            {
                if (help)
                {
                    Console.WriteLine(TAG + TAG2 + "Exception: " + e);
                }
                // A failure while closing does not overwrite a timeout status that has already
                // been recorded.
                if (returnCode != CLSCR_READ_TIME_OUT)
                {
                    returnCode = CLSCR_FAILURE;
                }
            }
        }
    }
}
