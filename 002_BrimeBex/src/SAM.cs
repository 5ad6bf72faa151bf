using System;
using System.Net.Sockets;
using System.Timers;

namespace BrimeBex
{
    /// <summary>
    /// Driver for the secure-module slot. Public calls check streams, verify the device, switch to
    /// mode 8 if needed and then send one framed command. Methods that return an array report their
    /// result through returnCode, read with iGetReturnCode.
    /// </summary>
    public class SAM
    {
        /// <summary>
        /// NAD byte placed first in every frame. resetPCBs puts it back to 0x42.
        /// </summary>
        private byte curNAD_Pri = (byte) 0x42;
        /// <summary>
        /// PCB byte placed second in every frame. Each built frame flips it between 0x00 and 0x40,
        /// so it must follow the device's sequence after every reset.
        /// </summary>
        private byte curPCB_Pri = (byte) 0;
        private long timeOut = 5000;
        private String name;
        private int returnCode;
        private bool toWaitPriSCStopRecv = false;

        /* Code set by sendrecv when waiting for the response timed out */
        private const int RECV_TIMEOUT_CODE = 6;
        
        /// <summary>
        /// The position in this table is the result code. Index i maps to -(2000 + i), so 0x01
        /// gives -2001 (UNKNOWN_DRIVER), 0x1B at index 10 gives -2010 and 0xFB at index 27 gives
        /// -2027 (NOT_INSERTED). Reordering or inserting entries changes every code after that
        /// point.
        /// </summary>
        private byte[] GBP_ERROR_CODES = { (byte) 0x00,  (byte) 0x01,  (byte) 0x02,  (byte) 0x03,  (byte) 0x04,  
            (byte) 0x05,  (byte) 0x10, (byte) 0x12,  (byte) 0x13,  (byte) 0x15,  (byte) 0x1B, (byte) 0x1D, (byte) 0xA0, 
            (byte) 0xA1, (byte) 0xA2, (byte) 0xA3, (byte) 0xA4, (byte) 0xA5, (byte) 0xA6, (byte) 0xA7, (byte) 0xA8, (byte) 0xB0, 
            (byte) 0xE4, (byte) 0xE5, (byte) 0xE7, (byte) 0xF7, (byte) 0xF8, (byte) 0xFB};

        private Setup gSetup;

        private static String TAG = Setup.SDK + "SAM ";

        private static volatile bool help = Setup.help;

        /// <summary>
        /// Static, so every SAM instance shares this stream. The last constructor call or stream
        /// re-initialisation decides which stream all of them use.
        /// </summary>
        private static System.Net.Sockets.NetworkStream mstream = null;

        private System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Static flag set by the timer callback and polled by sendrecv. It is shared by all
        /// instances, so a timer started by one instance can end another's wait.
        /// </summary>
        private static volatile bool toWait = false;

        /*
        * Set if the return code recieved from GBP is defined in API return codes
        */
        public const int SAM_SUCCESS = 0;
        public const int SAM_FAILURE = -1;
        public const int SAM_PARAM_ERROR = -2;
        public const int SAM_READ_TIME_OUT = -3;
        public const int SAM_TIMEOUT = -4; 
        public const int INSERTED_BUT_NOT_POWERED = -11;
        public const int INSERTED_AND_POWERED = -12;
        public const int SAM_ILLEGAL_LIBRARY = -50;
        public const int SAM_DEMO_VERSION = -51;
        public const int SAM_INACTIVE_PERIPHERAL = -52;
        public const int SAM_INVALID_DEVICE_ID = -53;

        /*
        * Set when wrong or illogical value the assigned and received from reader//
        */
        public const int UNKNOWN_DRIVER = -2001;
        public const int IMPOSSIBLE_OP_DRIVER = -2002;
        public const int INCORRECT_ARGUMENTS = -2003;
        /*
        * Set if reader doesnot understand the command
        */
        public const int UNKNOWN_READER_CMD = -2004;

        /*
        * Set when the data recieved is bigger than the buffer itself
        */
        public const int RESP_BUFFER_OVERFLOW = -2005;

        /*
        * Set when ATR is wrong from card
        */
        public const int WRONG_RES_UPON_RESET = -2006;

        /*
        * The length of the message recieved is smaller than message length.
        */
        public const int MSG_LEN_EXCEEDS = -2007;

        /*
        * Set if byte is not read properly by reader.
        */
        public const int BYTE_READING_ERR = -2008;

        /*
        * Sometimes due to card being dupplicate, this code is being set. This is an automatic procedure.
        */
        public const int CARD_POWERED_DOWN = -2009;

        /*
        * CS8080CU reader and SAM is communicated in ISO protocol. So cmd contain parameters and there is value checking for them
        * Anytime wrong value is assigned this value is set.
        */
        public const int CMD_INCORRECT_PARAM = -2010;

        /*
        * After sending command card gives one byte in response. Called TCK. Only active in T=1. Xor-ing after sending the command and TCK.
        * Xor must be zero. Else this code is set.
        */
        public const int INCORRECT_TCK_BYTE = -2011;

        /*
        * Card could not be resetted. Check depends on values are being recieved by card after command sent to it. Two 
        * values are supposed to come 0x3B followed by ATR hex value. Hex value is whatever. Only 0x3B thing is checked.
        * If no. comes wrong value, this is being set.
        */
        public const int CARD_RESET_ERROR = -2012;

        /*
        * Only important while sending applications. This occoures only when doing operation on T=1. When xor-ed after reading
        * bytes values come out to be non zero.
        */
        public const int PROTOCOL_ERROR = -2013;

        /*
        * Different from card error. Whenever bytes recieved from SAM has problem ie. cmd has '01' but bytes read are '02', this code is set.
        * Card error can intentionally occourwhile checking reader's validation.
        */
        public const int CARD_MALFUNCTION = -2014;

        /*
        * Sometimes there is breakage during byte reading. Only possible for T = 1 protocol.
        */
        public const int PARITY_ERROR = -2015;

        /*
        * Specifically only for SAM. Possible in T = 1 only, when the NAD byte checking goes wrong. NAD is node address.
        */
        public const int CARD_ABORTED = -2016;

        /*
        * Specifically only for SAM. Possible in T = 1 only, when the NAD byte checking goes wrong. NAD is node address.
        */
        public const int READER_ABORTED = -2017;

        /*
        * Sometimes resync is recieved and repeated message if for that bit are not appearing the results may be.  
        */
        public const int RESYNCH_SUCCESS = -2018;

        /*
        * Occours only when you set values wrongly during protocol parameter setting.
        */
        public const int PROTOCOL_PARAM_ERR = -2019;

        /*
        * By desing. We have made an automated function which powers up and powers down the card as per the requirement.
        */
        public const int ALREADY_CARD_POWERED_DOWN = -2020;

        /*
        * Value other than 0x00 is not being implmented.
        */
        public const int PCLINK_CMD_NOT_SUPPORTED = -2021;

        /*
        * While sending APDU command never send the first value 0x00. This never happens. Therefore we have added atime caller wrong
        * parameter code. In case detected this is being set.
        */
        public const int INVALID_PROCEDUREBYTE = -2022;

        /*
        * Setting when trying to read data recieved on SAM before actually card has tried replying.
        */
        public const int MORE_DATA_SENT_OR_RECV = -2023;

        /*
        * Card response error, setting required if any bytes recieved other than 03 or 6C. If to do this, 
        * We must call this function before trying to read the card. Because only the bytes between start and end of stop is to be read.
        */
        public const int CARD_RESP_ERROR = -2024;

        /*
        * Setting occours if during quick operations card is removed forcefully.
        */
        public const int CARD_REMOVED = -2025;

        /*
        * Voltage error at SAM.
        */
        public const int CARD_CONSUMING_MORE_POWER = -2026;

        /*
        * Card not inserted
        */
        public const int NOT_INSERTED = -2027;

        /**
         * SAM Constructor
         * 
         * @param setup which holds the communication link to RDS
         */
        public SAM(Setup setup)
    {
            // A stream must exist before the object is built. Later calls only re-read it from
            // Setup.
            if (setup.getGlobalStream() == null)
            {
                throw new Exception("Invalid Socket/Socket Not Initialized");
            }
            mstream = setup.getGlobalStream();
            this.gSetup = setup;
        }


        /** Sets SAM IO streams */
        private void initializeSamStreams()
        {
            String TAG1 = "initializeSamStreams() - ";
            mstream = gSetup.getGlobalStream();      
            // Marks the smart-card streams as taken up. Public calls re-initialise only while both
            // Setup flags are set.
            gSetup.setIOstSmtCrdChanged(true);
            if (help)
                Console.WriteLine(TAG + TAG1 + "IO streams initializeSamStreams are initialized");
        }

        /* Reset PCB */
        private void resetPCBs()
        {
            curPCB_Pri = (byte) 0x00;
            curNAD_Pri = (byte) 0x42;
        }

        /* Toggle PCB */
        private void togglePCB()
        {
            // PCB alternates between 0x00 and 0x40. Any other value is set to 0x00.
            if (curPCB_Pri == (byte) 0x00)
                curPCB_Pri = (byte) 0x40;
            else
                curPCB_Pri = (byte) 0x00;
        }

        /* Verify PCB */
        private void verifyPcbResetReqd()
        {
            String TAG1 = "verifyPcbResetReqd() - ";
            // Runs only once per reset reported by Setup, because the flag is cleared at the end.
            // Framing then restarts from NAD 0x42 and PCB 0x00.
            if (gSetup.isSamResetCmdOccoured()) //Verifies toggling is reqd
            {
                resetPCBs(); //Resets PCB for every reset
                if (help)
                    Console.WriteLine(TAG + TAG1 + "The PCBs are Reset....!");

                // When Setup asks for it, one extra toggle makes the first frame after the reset
                // go out with PCB 0x40.
                if (gSetup.isSamToggleRequired())
                {
                    togglePCB(); //Toggles PBC's required
                    gSetup.setSamToggleRequired(false);
                    if (help)
                        Console.WriteLine(TAG + TAG1 + "The PCBs are Toggled....!");
                }
                gSetup.setSamResetCmdOccoured(false);
            }
        }


        /* Reset to Mode 8 Peripheral Mode */
        private int iResetMode()
        {
            int iRetVal = -1;
            // Mode 8 is the peripheral mode that the SAM commands need. Any non-zero result from
            // the mode change is reported as -1.
            if (gSetup.iModeChange(Setup.SAM) == 0) //'0x08' - Periperi Mode
                return 0;//successful
            else
                return iRetVal;
        }



        /* Initiate Device Verification */
        private int iDoSamVerification()
        {
            // If the device has no SAM, the call stops before any reset or verification.
            if (!gSetup.isSAM())
            {
                return (SAM_INACTIVE_PERIPHERAL);
            }
            // Called on every verification, before the verified check.
            gSetup.doDeviceReset();
            if (gSetup.isDeviceVerified())
                return (SAM_SUCCESS);
            else
                if (gSetup.iVerifyDevice(null) == 0) //null for DeviceID as it is to RDS
                return (SAM_SUCCESS);
            else
                return (SAM_INVALID_DEVICE_ID);
        }

        /**
         * Power Up Command sent to initiate SAM
         * 
         * The returned data generally includes (Card and Peripheral (SAM) dependent)
         *   ICC Class Indicator
         *   ICC Type
         *   ATR (Historical Bytes) of card
         *   Error Codes (if any)

         * @param bLevel SAM cards require 1.8v, 3v or 5v 
         * @return byte[] of data from card and/or peripheral
         */
        public byte[] bPowerUpCommand(byte bLevel)
        {
            if (gSetup.isIOstGlbChanged() && gSetup.isIOstSmtCrdChanged())
            {
                initializeSamStreams();
            }

            int myReturn = iDoSamVerification();
            if (myReturn != SAM_SUCCESS)
            {
                returnCode = myReturn;
                return null;
            }

            // The mode is switched only when it is not already 8, which saves a round trip on
            // repeated calls.
            if ((gSetup.iGetCurrentMode() != Setup.SAM)) //'8' PeriPeri Mode (SAM and SIM)
                if (iResetMode() != 0) //returns zero implies success
                {
                    returnCode = (SAM_INACTIVE_PERIPHERAL);
                    return null;
                }

            if (mstream != null)
                return iPowerUpCommand(bLevel);
            else
            {
                returnCode = SAM_FAILURE;
                return null;
            }
        }

        /* powerUpCommand implementation */
        private byte[] iPowerUpCommand(byte level)
        {
            String TAG1 = "iPowerUpCommand() - ";
            byte[] powerUpCmd;
            // Level 0 sends the bare power-up opcode 0x12. Any other level is appended as one hex
            // byte, so level 5 gives the payload 12 05.
            if (level == (byte)0x00)
                powerUpCmd = gSetup.StringToByteArray("12");
            else
                powerUpCmd = gSetup.StringToByteArray("12" + level.ToString("X2"));

            byte[] command;
            // The response must fit in 300 bytes, because sendrecv reads at most the buffer length
            // in a single Read.
            byte[] response = new byte[300];

            verifyPcbResetReqd(); //Verifies if reset was done, if yes then reset PCB to inital condition

            command = makeCommandFormatPri(powerUpCmd); //Make command format as needed for Rev 1.0.6

             if (help)
                Console.WriteLine(TAG + TAG1 + "PowerUp Command:\n" + BitConverter.ToString(command));

            // Power-up gets 10 s for the card to answer. The timer has to be cancelled after each
            // exchange, or its flag stays armed.
            startTimer(10000.0);
            int res = sendrecv(command, (byte)2, response);
            cancelTimer();

            if (res <= 0)
            {
                // RECV_TIMEOUT_CODE is set only by sendrecv when the timer fires, so it tells a
                // timeout apart from other failures.
                if (returnCode == RECV_TIMEOUT_CODE)
                {
                    returnCode = SAM_READ_TIME_OUT;
                    return null;
                }
                else
                {
                    returnCode = SAM_FAILURE;
                    return null;
                }
            }
            else
         if (help)
                Console.WriteLine(TAG + TAG1 + "PowerUp Respose is: " + response.Length + "\n" + BitConverter.ToString(response, 0, res));

            // The reply is laid out as NAD, PCB and length in bytes 0 to 2, the status in byte 3,
            // data after it, and a check byte last.
            int resultStat = getResultStat(response[3]);
            if (response[3] == 0x00)
            {
                if (help)
                    Console.WriteLine(TAG + TAG1 + "> Power UP 00 Received");
                // With status 0 the data is bytes 4 to res-2. For res 12, 7 bytes are returned and
                // returnCode is 7. A reply of fewer than 5 bytes would give a negative length
                // here.
                byte[] outRes = new byte[res - 5];
                Array.Copy(response, 4, outRes, 0, (res - 5));
                returnCode = (res - 5); //Returns total bytes read
                return outRes;
            }
            else
                if (response[3] != 0x00 && res == 5)
                {
                    if (help)
                        Console.WriteLine(TAG + TAG1 + "> Power UP 00 NOT Received Only one byte Recd");
                    returnCode = resultStat;
                    return null;
                }
                else
                    if (response[3] != 0x00)
                    {
                        if (help)
                            Console.WriteLine(TAG + TAG1 + "> Power UP 00 NOT Received More than one byte Recd");
                        // For a longer reply with a non-zero status, the status byte is kept as
                        // the first returned byte and only the check byte is dropped.
                        byte[] outRes = new byte[res - 4];
                        Array.Copy(response, 3, outRes, 0, (res - 4));
                        returnCode = (res - 4); //Returns total bytes read
                        return outRes;
                    }
            returnCode = SAM_FAILURE;
            return null;
        }

        /**
         * SAM Card power down command
         * 
         * This is the command to power off the SAM card. This is followed by a Reset
         * command. SAM cards are dependent power commands unlike SIM cards,
         * therefore if the reader is power down all SAM cards will be powered down.
         * 
         * @return 0 -  SAM card powered down
         *           < 0 - error 
         */
        public int iPowerDown()
        {

            if (gSetup.isIOstGlbChanged() && gSetup.isIOstSmtCrdChanged())
            {
                initializeSamStreams();
            }
            if (mstream == null)
            {
                return SAM_FAILURE;
            }

            int myReturn = iDoSamVerification();
            if (myReturn != SAM_SUCCESS)
            {
                return myReturn;
            }

            // This check repeats the one inside iDoSamVerification, so it can only be reached
            // through that call's own result.
            if (!(gSetup.isSAM())) //SAM is not supported by RDS
            {
                return (SAM_INACTIVE_PERIPHERAL);
            }

            if ((gSetup.iGetCurrentMode() != Setup.SAM)) //'8' PeriPeri Mode (SAM and SIM)
                if (iResetMode() != 0) //returns zero implies success
                    return (SAM_INACTIVE_PERIPHERAL);

            return prviPowerDown();
        }

        /* Implementation of iPowerDown */
        private int prviPowerDown()
        {

            String TAG1 = "iPowerDown() - ";

            byte[] command;
            byte[] response = new byte[100];
            // The stream is checked before building the frame, because building toggles the PCB
            // even if nothing is sent.
            if (mstream == null)//verifies mstream is valid
            {
                return SAM_FAILURE;
            }

            verifyPcbResetReqd(); //Verifies if reset was done, if yes then reset PCB to inital condition

            // Opcode 0x11 is power down. Its frame is 42 00 01 11 52, where 0x52 is
            // 0x42^0x00^0x01^0x11.
            command = gSetup.StringToByteArray("11");
            command = makeCommandFormatPri(command); //Make command format as needed for Rev 1.0.6

            if (mstream == null)//verifies mstream is valid
            {
                return SAM_FAILURE;
            }

            startTimer(10000.0);
            int res = sendrecv(command, (byte)2, response);
            cancelTimer();

            if (res <= 0)
            {
                if (returnCode == RECV_TIMEOUT_CODE)
                    return SAM_READ_TIME_OUT;
                else
                    return SAM_FAILURE;
            }
            else
         if (help)
                Console.WriteLine(TAG + TAG1 + "Respose is: " + response.Length + "\n" + BitConverter.ToString(response));

            // The buffer is always 100 bytes long, so the length test always passes. It does not
            // show how much was actually read.
            if (response.Length > 3 && response[3] == 0x00)
                return SAM_SUCCESS;
            else if (response[3] != 0x00) 
                return (getResultStat(response[3]));
            else
                return SAM_FAILURE;
        }


        /**
         * Check Card status.
         * 
         * This method sends command to check if card is present and powered on.
         * 
         * @return  NOT_INSERTED if card not Inserted
         *          INSERTED_BUT_NOT_POWERED Card is Present but not powered
         *          INSERTED_AND_POWERED Card is Present and Powered
         *          <0 in-case of error 

         * 
         * Card status codes
         * 00 - Card is not inserted at all. We should wait untill some card is inserted.
         * 04 - Card is inserted but not powered yet. No operation other than power - up is acceptable.
         * 06 - Card is inserted and powered but not ready.
         * 07 - Card is inserted and ready but is waiting for procedure byte of an apdu command.
         * a2 - Card is inserted but it is taking more power than limit
         * f8 - Voltage to card is not appropriate.
         */
        public int iGetCardStatus()
        {

            if (gSetup.isIOstGlbChanged() && gSetup.isIOstSmtCrdChanged())
            {
                initializeSamStreams();
            }

            int myReturn = iDoSamVerification();
            if (myReturn != SAM_SUCCESS)
            {
                return myReturn;
            }

            if (!(gSetup.isSAM())) //SAM is not supported by RDS
            {
                return (SAM_INACTIVE_PERIPHERAL);
            }

            if ((gSetup.iGetCurrentMode() != Setup.SAM)) //'8' PeriPeri Mode (SAM and SIM)
                if (iResetMode() != 0) //returns zero implies success
                    return (SAM_INACTIVE_PERIPHERAL);

            if (mstream != null)
            {
                return prviGetCardStatus();
            }
            else
            {
                return SAM_FAILURE;
            }
        }

        /* Implementation of iGetCardStatus */
        private int prviGetCardStatus()
        {
            String TAG1 = "iGetCardStatus() - ";
            byte[] command;
            byte[] response = new byte[100];

            command = gSetup.StringToByteArray("17");

            verifyPcbResetReqd(); //Verifies if reset was done, if yes then reset PCB to inital condition

            command = makeCommandFormatPri(command); //Make command format as needed for Rev 1.0.6

            // Status queries get only 1 s, against 10 s for power-up.
            startTimer(1000.0);
            int res = sendrecv(command, (byte)5, response);
            cancelTimer();

            if (res <= 0)
            {
                if (returnCode == RECV_TIMEOUT_CODE)
                    return SAM_READ_TIME_OUT;
                else
                    return SAM_FAILURE;
            }
            else
         if (help)
                Console.WriteLine(TAG + TAG1 + "Respose is: " + response.Length + "\n" + BitConverter.ToString(response));

            // Byte 4 is the slot state. 00 means no card, 04 means inserted but unpowered, 06 or
            // 07 mean powered, F8 means a voltage fault, and A2 and any unlisted value give
            // CARD_MALFUNCTION.
            if (response.Length > 4)
            {
                if (response[4] == 0x00)
                    return (NOT_INSERTED);
                else if (response[4] == 0x04)
                    return (INSERTED_BUT_NOT_POWERED);
                else if (response[4] == 0x06 || response[4] == 0x07)
                    return (INSERTED_AND_POWERED);
                else if (response[4] == 0xA2)
                    return (CARD_MALFUNCTION);
                else if (response[4] == 0xF8)
                    return (CARD_CONSUMING_MORE_POWER);
                else
                    return (CARD_MALFUNCTION);
            }
            else
                return SAM_FAILURE;
        }

        /**
         * Send command for both T=0 & T=1 protocol

         * @param stApduCommand  SAM command encoded in apdu format
         * @return Response From SAM card (as defined in ISO/IEC 7816-4)
         */
        public byte[] bSendReceiveApduCmd(string stApduCommand)
        {

            String TAG1 = "bSendReceiveApduCmd() - ";

            if (gSetup.isIOstGlbChanged() && gSetup.isIOstSmtCrdChanged())
            {
                initializeSamStreams();
            }

            int myReturn = iDoSamVerification();
            if (myReturn != SAM_SUCCESS)
            {
                returnCode = myReturn;
                return null;
            }

            if ((gSetup.iGetCurrentMode() != Setup.SAM)) //'8' PeriPeri Mode (SAM and SIM)
            {
                if (iResetMode() != 0) //returns zero implies success
                {
                    returnCode = (SAM_INACTIVE_PERIPHERAL);
                    return null;
                }

            }


            if (mstream != null)
            {
                // If the hex string cannot be parsed, the call reports SAM_READ_TIME_OUT and does
                // not go on to a separate parse error.
                byte[] APDU_Command = new byte[0];
                try
                {
                    APDU_Command= gSetup.StringToByteArray(stApduCommand);
                }
                catch (Exception ex)
                {
                    if (help)
                        Console.WriteLine(TAG + TAG1 + "Exception : " + ex);
                    returnCode = SAM_READ_TIME_OUT;
                return null;
                }
                return bSendReceiveApduCmd(APDU_Command);
            }
            else
            {
                returnCode = SAM_FAILURE;
                return null;
            }
        }

        /* Implement bSendReceiveApduCmd */
        private byte[] bSendReceiveApduCmd(byte[] bApduCommand)
        {
            String TAG1 = "bSendReceiveApduCmd() - ";
            byte[] command = new byte[bApduCommand.Length + 1];
            byte[] framedCommand = new byte[0];
            byte[] response1 = new byte[300];
            int res = 0;

            // The APDU goes after the ISO exchange opcode 0x15, as for the contact card.
            command[0] = (byte)SmartCard.SC_ISO_MODE;
            Array.Copy(bApduCommand, 0, command, 1, bApduCommand.Length);

            verifyPcbResetReqd(); //Verifies if reset was done, if yes then reset PCB to inital condition

            framedCommand = makeCommandFormatPri(command); //Make command format as needed for Rev 1.0.6

            // A fixed pause before the exchange gives the reader time to settle after the previous
            // command.
            System.Threading.Thread.Sleep(100);

            try
            {
                startTimer(1000.0);
                res = sendrecv(framedCommand, (byte)5, response1);
                cancelTimer();
            }
            catch (Exception)
            {
                if (returnCode == RECV_TIMEOUT_CODE)
                {
                    returnCode = SAM_READ_TIME_OUT;
                    return null;
                }
            }

            // Every non-positive result is reported as a read timeout here, unlike power-up, which
            // tells failure and timeout apart.
            if (res <= 0)
            {
                returnCode = SAM_READ_TIME_OUT;
                return null;
            }
            else
         if (help)
                Console.WriteLine(TAG + TAG1 + "Respose is: " + response1.Length + ", " +
                    BitConverter.ToString(response1, 0, res));

            // The status byte and the data slicing follow the same reply layout as power-up.
            int resultStat = getResultStat(response1[3]);
            if (response1[3] == 0x00)
            {
                if (help)
                    Console.WriteLine(TAG + TAG1 + "> APDU 00 Received");
                byte[] outRes = new byte[res - 5];
                Array.Copy(response1, 4, outRes, 0, (res - 5));
                returnCode = (res - 5); //Returns total bytes read
                return outRes;
            }
            else
                if (response1[3] != 0x00 && res == 5)
                {
                    if (help)
                        Console.WriteLine(TAG + TAG1 + "> APDU 00 NOT Received Only one byte Recd");
                    returnCode = resultStat;
                    return null;
                }
                else
                    if (response1[3] != 0x00)
                    {
                        if (help)
                            Console.WriteLine(TAG + TAG1 + "> APDU 00 NOT Received More than one byte Recd");
                        byte[] outRes = new byte[res - 4];
                        Array.Copy(response1, 3, outRes, 0, (res - 4));
                        returnCode = (res - 4); //Returns total bytes read
                        return outRes;
                    }
            returnCode = SAM_FAILURE;
            return null;
        }

        /* Returns return codes */
        public int iGetReturnCode()
        {
            return returnCode;
        }

        /* Returns result status */
        private int getResultStat(byte res)
        {
            // A byte that is not in the table gives SAM_FAILURE (-1), which overlaps no table
            // code.
            for (int i = 0; i < GBP_ERROR_CODES.Length; i++)
            {
                if (GBP_ERROR_CODES[i] == res)
                    return ((-1) * (2000 + i));
            }
            return SAM_FAILURE;
        }

        /* Sends a message com port */
        private int sendrecv(byte[] data, byte resLen, byte[] resp)
        {

            String TAG1 = "sendrecv() - ";
            int res = 0;
            // The wait flags and returnCode are cleared first, so stale values from an earlier
            // exchange cannot end this one or be read as its result.
            toWaitPriSCStopRecv = false;
            returnCode = 0;

            try
            {
                // Sleeps around the write give the device time between commands and before it
                // replies.
                mstream.Flush();
                System.Threading.Thread.Sleep(50);
                mstream.Write(data, 0, data.Length);
                System.Threading.Thread.Sleep(100);

                 if (help)
                    Console.WriteLine(TAG + TAG1 + "Sent Data  : " + BitConverter.ToString(data));

                // Busy-waits without sleeping until data arrives. Only the timer flag ends the
                // wait, so a timer must always be started before this call.
                do
                {
                    if (toWaitPriSCStopRecv || toWait)
                    {
                        if (help)
                            Console.WriteLine(TAG + TAG1 + ">>>Timeout Occourred");
                        returnCode = RECV_TIMEOUT_CODE;
                        return -1;
                    }
                } while (!mstream.DataAvailable);

                // With resLen 0, nothing is read and 0 is returned even when data is waiting.
                // resLen is used only as a flag.
                if (resLen > 0)
                {
                    // One Read takes whatever has arrived. The 400 ms pause lets the whole frame
                    // come in first, otherwise the reply could be cut short.
                    System.Threading.Thread.Sleep(400);
                    res = mstream.Read(resp, 0, resp.Length);
                }

                if (res > 0 && help)
                    Console.WriteLine(TAG + TAG1 + "Response is: " + resp.Length + ", " +
                        BitConverter.ToString(resp, 0, res));

            }
            catch (Exception ex)
            {
                if (help)
                    Console.WriteLine(TAG + TAG1 + "Send Exception generated :" + ex);
                // -2 marks an exception after a timeout, and 0 marks any other exception. Callers
                // treat both as failure.
                if (returnCode == RECV_TIMEOUT_CODE)
                    return -2;
                else
                    return 0;
            }
            return res;
        }

        /* Make command format for priority port */
        private byte[] makeCommandFormatPri(byte[] command)
        {
            String TAG1 = "makeCommandFormatPri() - ";

            int SIZE_OF_COMMAND = command.Length;

            // The length byte holds at most 255, so a 256-byte command is cut to 255 and its last
            // byte is dropped.
            if (SIZE_OF_COMMAND == 256)
                SIZE_OF_COMMAND--;

            // Only the low 8 bits are used as the length, so 300 bytes gives 44.
            byte sizeOfCommand = (byte) (SIZE_OF_COMMAND & 0xFF);

            if (help)
                Console.WriteLine(TAG + TAG1 + "makeCmdFmtPri Gbp i/p Size of Command : " + sizeOfCommand
                        + ", ipLen: " + command.Length + ", crLen: "
                        + SIZE_OF_COMMAND);
            // The frame is NAD, PCB, LEN, the data, then one XOR check byte, so it is 4 bytes
            // longer than the data.
            byte[] semiFinal = new byte[sizeOfCommand + 4];

            semiFinal[0] = curNAD_Pri;
            semiFinal[1] = curPCB_Pri;
            semiFinal[2] = (byte) (SIZE_OF_COMMAND); //Length byte

            for (int i = 0; i < sizeOfCommand; i++)
            {
                semiFinal[i + 3] = command[i];
            }

            // The check byte is the XOR of every byte before it, header included.
            semiFinal = findExOr(semiFinal, (sizeOfCommand + 3)); //semiFinal after find Exor

            //Toggling PCB

            if (curPCB_Pri == (byte) 0x00)
                curPCB_Pri = (byte) 0x40;
            else
                curPCB_Pri = (byte) 0x00;
            // The frame is copied into a new array, so the returned array is not the one findExOr
            // wrote into.
            int reqLength = sizeOfCommand + 4;
            byte[] finalArr = new byte[reqLength];
            Array.Copy(semiFinal, 0, finalArr, 0, reqLength);
            return finalArr;
        }

        /* Does find Exor */
        private static byte[] findExOr(byte[] protocol, int length)
        {
            // The XOR covers protocol[0] to protocol[length-1], and the result is stored at index
            // length. The array needs at least length+1 slots.
            byte xor = 0x00;
            for (int i = 0; i < length; i++)
            {
                xor ^= protocol[i];
            }
            protocol[length] = xor;
            return protocol;
        }

        /** Start Timer */
        private void startTimer(double Timeout)
        {
            String TAG1 = "startTimer() - ";
            try
            {
                toWait = false;
                // A fresh timer is made on every start, and toWait is cleared first so an earlier
                // expiry does not count against this wait.
                timer = new System.Timers.Timer();
                timer.Interval = Timeout;
                timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                timer.Start();
                if (help)
                    Console.WriteLine(TAG + TAG1 + "startTimer");
            }
            catch (Exception ex)
            {
                if (help)
                    Console.WriteLine(TAG + TAG1 + "Exception: " + ex);
                returnCode = SAM_FAILURE;
            }
        }

        /* On Timer */
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            String TAG1 = "OnTimedEvent() - ";
            if (help)
                Console.WriteLine(TAG + TAG1 + "startTimer Started");
            // Only raises the flag. sendrecv notices it on its next poll, and the timer keeps
            // firing until it is cancelled.
            toWait = true;
        }

        /* Method to Cancel timer */
        private void cancelTimer()
        {
            String TAG1 = "cancelTimer() - ";
            try
            {
                // Closing stops further Elapsed events, but toWait keeps whatever value it has
                // until the next startTimer.
                timer.Close();
                timer = null;
            }
            catch (Exception ex)
            {
                if (help)
                    Console.WriteLine(TAG + TAG1 + "Exception: " + ex);
                if (returnCode != SAM_TIMEOUT)
                    returnCode = SAM_FAILURE;
            }
        }
    } 
}
