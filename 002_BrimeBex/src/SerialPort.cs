using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
namespace BrimeBex
{
    /// <summary>
    /// Serial-port access through the terminal's shared network stream. Operations report their
    /// status in returnCode, which the caller reads with iGetReturnCode(). Each call overwrites it,
    /// so read it right after the call it belongs to.
    /// </summary>
    public class SerialPort
    {
        static String TAG = Setup.SDK + "SerialPort ";
        #region Public Data Definitions
        public const int SP_SUCCESS = 0;
        public const int SP_FAILED = -1;
        public const int SP_NO_DATA = -2;
        public const int SP_TIME_OUT = -6;
        public const int SP_PARAM_ERROR = -7;
        public const int SP_PARTIAL_DATA_RECEIVED = -8;
        public const int SP_ILLEGAL_LIBRARY = -50;
        public const int SP_DEMO_VERSION = -51;
        public const int SP_INACTIVE_PERIPHERAL = -52;
        public const int SP_INVALID_DEVICE_ID = -53;
        #endregion
        static volatile bool help = Setup.help;
        /// <summary>
        /// Starts as SP_FAILED, so iGetReturnCode() called before any operation reports a failure,
        /// not success.
        /// </summary>
        private int returnCode = SP_FAILED;
        volatile bool toWaitSerPortStopRecv = false;
        long timeOut = 3600000L;
        volatile Boolean toWaitForAvailability = false;
        volatile bool toWaitCompleteStopRecv = false;
        NetworkStream mstream = null;
        Setup gSetup;
        SERIALPORTTYPE SerialPorttype;
        /// <summary>
        /// Switch command sent by iInitializeSerialPort1(). The terminal answers it with a status
        /// byte that Getdata1() checks.
        /// </summary>
        byte[] cmdSerPrt1Leo = new byte[] { 0x8A, 0xC9, 0x96, 0x04, 0x5B }; /* "8A C9 96 04 5B" */
        /// <summary>
        /// Switch command sent by iInitializeSerialPort2(), checked the same way as the port 1
        /// command.
        /// </summary>
        byte[] cmdSerPrt2Imp = new byte[] { 0x8A, 0xC9, 0x99, 0x04, 0x54, };/* "8A C9 99 04 54" */
        private static System.Timers.Timer timerComplete;

        System.Timers.Timer at = new System.Timers.Timer();
        //To select between Primary and Secondary 
        public enum SERIALPORTTYPE
        {
            SERIAL_PORT_1,
            SERIAL_PORT_2
        };
        //Initialize with Socket
        public SerialPort(Setup setup)
        {
            String T = "SerialPort() - ";
            if (setup == null)
            {
                if (help) Console.WriteLine(TAG + T + "Null Parameter");
                throw new Exception("Null Parameters");
            }
            if (setup.getGlobalStream() == null)
            {
                if (help) Console.WriteLine(TAG + T + "Invalid Socket/Socket Not Initialized");
                throw new Exception("Invalid Socket/Socket Not Initialized");
            }
            this.mstream = setup.getGlobalStream();
            gSetup = setup;
        }

        public int iSelectSerialPort(SERIALPORTTYPE eSerialportType)
        {
            String T = "iSelectSerialPort() - ";
            // The stream is fetched again only when both change flags are set. One flag alone
            // keeps the current stream.
            if (((gSetup.IOstGlbChanged)) && ((gSetup.IOstSmtCrdChanged)))
            {
                InitializeSerStreams();
            }

            // The default branch catches integer values cast to the enum that name neither port.
            switch (eSerialportType)
            {
                case SERIALPORTTYPE.SERIAL_PORT_1:
                    SerialPorttype = SERIALPORTTYPE.SERIAL_PORT_1;
                    if (iInitializeSerialPort1() == SP_SUCCESS)
                    {
                        // Primary mode is recorded only after the terminal accepted the switch. A
                        // failed switch leaves it untouched and reports SP_INACTIVE_PERIPHERAL.
                        gSetup.setPriMode(true);
                    }
                    else
                    {
                        return SP_INACTIVE_PERIPHERAL;
                    }
                    if (help) Console.WriteLine(TAG + T + "Primary Smart card Selected");
                    return SP_SUCCESS;
                case SERIALPORTTYPE.SERIAL_PORT_2:
                    SerialPorttype = SERIALPORTTYPE.SERIAL_PORT_2;
                    if (iInitializeSerialPort2() == SP_SUCCESS)
                    {
                        gSetup.setSecMode(true);
                    }
                    else
                    {
                        return SP_INACTIVE_PERIPHERAL;
                    }
                    if (help) Console.WriteLine(TAG + T + "Secondary Smart card Selected");
                    return SP_SUCCESS;
                default:
                    return SP_PARAM_ERROR;
            }
        }

        // Set current mode
        int iInitializeSerialPort1()
        {
            // If the terminal is already in this mode, no switch command is sent, so repeated
            // selection costs no round trip.
            if (gSetup.iGetCurrentMode() == (int)Setup.Modes.SERIAL_PORT_1_MODE)
            {
                return SP_SUCCESS;
            }
            // writeCmd() drains unread bytes before writing. This way Getdata1() reads the reply
            // to this command and not left-over data. The sleep gives the terminal time to answer.
            writeCmd(cmdSerPrt1Leo);
            Thread.Sleep(100);
            returnCode = Getdata1();
            if (returnCode == SP_SUCCESS)
            {
                gSetup.iSetCurrentMode(Setup.Modes.SERIAL_PORT_1_MODE);
            }
            return returnCode;
        }

        int iInitializeSerialPort2()
        {
            if (gSetup.iGetCurrentMode() == (int)Setup.Modes.SERIAL_PORT_2_MODE)
            {
                return SP_SUCCESS;
            }
            writeCmd(cmdSerPrt2Imp);
            Thread.Sleep(100);
            returnCode = Getdata1();
            if (returnCode == SP_SUCCESS)
            {
                gSetup.iSetCurrentMode(Setup.Modes.SERIAL_PORT_2_MODE);
            }
            return returnCode;
        }

        void InitializeSerStreams()
        {
            String T = "InitializeSerStreams() - ";
            // Takes the setup's current stream and marks the serial-port stream as refreshed.
            mstream = gSetup.getGlobalStream();
            gSetup.setIOstSerPrtChanged(true);
            if (help) Console.WriteLine(TAG + T + "IO streams InitializeSerStreams are initialized");
        }

        /// <summary>
        /// The order is fixed: peripheral enabled check, then device reset, then the cached
        /// verification result. A full verification runs only when the device is not already
        /// verified. Any verification failure maps to SP_INVALID_DEVICE_ID.
        /// </summary>
        int iDoSerPortVerification()
        {
            if (!gSetup.isSER_PORT1())
            {
                return SP_INACTIVE_PERIPHERAL;
            }
            gSetup.doDeviceReset();
            if ((gSetup.isDeviceVerified()))
            {
                return SP_SUCCESS;
            }
            if ((gSetup.iVerifyDevice(null)) == SP_SUCCESS)
            {
                return SP_SUCCESS;
            }
            else
            {
                return SP_INVALID_DEVICE_ID;
            }
        }

        /** Function to get return code if bSendReceiveBinary(),bReadBinary() or stScanBarCode() functions
         * Called after bSendReceiveBinary(),bReadBinary() or stScanBarCode() has been called
         * 0 - Success,<BR> -1 - General failure, <BR>
         * -6 - Timed out on data transfers, <BR>
         * -7 - Invalid parameters, <BR>
         * -8 - Partial data received, <BR>
         * -50 - Illegal library, <BR>
         * -51 - Demo version, <BR>
         * -52 - Peripheral is inactive
         */
        public int iGetReturnCode()
        {
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            return returnCode;
        }

        /**
         * Function for reading binary data from the smart card connected to the serial port.
         * @param lTimeOut, max time to wait for a response within the specified time.
         * @param iRespLen, Expected Response Length
         * @return {@link #SP_SUCCESS}/{@link #SP_FAILED}/ 
         * {@link #SP_ILLEGAL_LIBRARY}/{@link #SP_DEMO_VERSION} 
         * {@link #SP_INACTIVE_PERIPHERAL}/{@link #SP_INVALID_DEVICE_ID} <BR>
         * {@link #SP_PARAM_ERROR}
         * {@link #SP_TIME_OUT}/{@link #SP_PARTIAL_DATA_RECEIVED}<BR>
         * Byte Array containing the response from the smart card<BR>
         * Call iGetReturnCode() to get the return code
         */
        public byte[] bReadBinaryData(long lTimeOut, int iRespLen)
        {
            String T = "bReadBinaryData() - ";
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            // Verification runs before the arguments are checked. A disabled peripheral therefore
            // reports SP_INACTIVE_PERIPHERAL even when the timeout or length is bad.
            int iReturnCode = iDoSerPortVerification();
            if (iReturnCode != SP_SUCCESS)
            {
                returnCode = iReturnCode;
                return null;
            }
            // The timeout must be at least 1. Zero and negative values give SP_PARAM_ERROR and
            // return null.
            if (lTimeOut < 1)
            {
                returnCode = SP_PARAM_ERROR;
                return null;
            }
            // Switches to serial port 1 mode only when not already in it. Any nonzero result from
            // iModeChange() is reported as an inactive peripheral.
            if (((gSetup.iGetCurrentMode() != (int)Setup.Modes.SERIAL_PORT_1_MODE)) && (gSetup.iModeChange((int)Setup.Modes.SERIAL_PORT_1_MODE) != 0))
            {

                returnCode = SP_INACTIVE_PERIPHERAL;
                return null;

            }
            try
            {
                timeOut = lTimeOut;
                // Both wait flags are cleared before each wait, so state left over from an earlier
                // operation cannot end this one.
                toWaitSerPortStopRecv = false;
                toWaitForAvailability = false;
                //clear the input stream of junk
                mstream.Flush();
                Thread.Sleep(50);
                // Starts a timer of lTimeOut ms. Every exit from the wait below calls cancelTimer()
                // to close it.
                startTimer(timeOut);
                do
                {
                    if (help) Console.WriteLine(TAG + T + "I am wating for input - Rcv : " + toWaitSerPortStopRecv + ", Avi : " + toWaitForAvailability);
                    if ((toWaitSerPortStopRecv == true))
                    {
                        cancelTimer();
                        returnCode = SP_TIME_OUT;
                        // Every exit tries to put the terminal back into mode 1. If that fails,
                        // SP_INACTIVE_PERIPHERAL replaces whatever code was set just before.
                        if ((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                        {
                            returnCode = SP_INACTIVE_PERIPHERAL;
                            return null;
                        }
                        return null;
                    }
                    Thread.Sleep(50);
                    toWaitForAvailability = mstream.DataAvailable;
                } while ((toWaitForAvailability) != true);

                cancelTimer();
                if ((toWaitSerPortStopRecv == true))
                {
                    returnCode = SP_TIME_OUT;
                    if ((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                    {
                        returnCode = SP_INACTIVE_PERIPHERAL;
                        return null;
                    }
                    return null;
                }
                int iExpLen = iRespLen;
                // The reply array always has iRespLen bytes. Bytes not filled from the stream stay
                // zero.
                byte[] bDataReceived = new byte[iExpLen];

                MemoryStream msbMain = new MemoryStream();
                byte[] bData = null;
                int count = 0;
                int iToRead = iExpLen;
                int iFrmLen = 0;//datalength in a particular iteration
                // The frames get lTimeOut ms more; when it is up the data read so far is returned
                startTimer(timeOut);
                while (iToRead > 0)
                {
                    int i = mstream.DataAvailable ? 1 : 0;//1 when the wire holds data
                    if (help) Console.WriteLine(TAG + T + "> Reading...... " + i);
                    if ((toWaitCompleteStopRecv == true))
                    {//timeout happened without any data
                        returnCode = SP_PARTIAL_DATA_RECEIVED;
                        if (help) { Console.WriteLine(TAG + T + "> Incomplete data received " + count); }
                        break;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            Thread.Sleep(30);
                            if (help) Console.WriteLine(TAG + T + "> Continuing as NO DATA Available " + i);
                        }
                        else
                        {
                            bData = new byte[iToRead];
                            iFrmLen = mstream.Read(bData, 0, bData.Length);//read what the wire holds, up to the bytes still expected
                            count = count + iFrmLen;
                            msbMain.Write(bData, 0, iFrmLen);
                            if (iFrmLen > 0)
                            {
                                iToRead = iToRead - iFrmLen;
                            }
                            Thread.Sleep(30);
                            if (help) Console.WriteLine(TAG + T + ">>> Expected  : " + iExpLen + ", Read Now : " + iFrmLen);
                            if (help) Console.WriteLine(TAG + T + ">>> ReadSoFar : " + count + ", Read Again.......? " + iToRead);
                        }
                    }

                }//while
                cancelTimer();
                byte[] bTmpDatRcvd = msbMain.GetBuffer();
                int realcounter = bTmpDatRcvd.Length;
                // GetBuffer() returns the whole internal buffer, which can be longer than the
                // written data. The copy is capped at the requested length. For example, with
                // iRespLen 8 and a 256-byte buffer, 8 bytes are copied.
                if (realcounter > bDataReceived.Length)
                    realcounter = bDataReceived.Length;
                Array.Copy(bTmpDatRcvd, 0, bDataReceived, 0, realcounter);
                if (help) Console.WriteLine(TAG + T + "> Total Response : " + BitConverter.ToString(bDataReceived, 0, realcounter));
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
                else if (returnCode != SP_PARTIAL_DATA_RECEIVED)
                {
                    returnCode = SP_SUCCESS;
                }
                return bDataReceived;
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + " bReadBinary SP Exception generated : " + e);
                cancelTimer();
                // A timeout already recorded wins over the generic failure code.
                if (returnCode != SP_TIME_OUT) returnCode = SP_FAILED;
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
            }
            return null;
        }

        /**
         * Function to send data to smart card and to read binary data from the Smart Card which is connected to Serial port.
         * @param lTimeOut The maximum time to wait for a response within the 
         * specified time, data is sent over to the serial port.
         * @param bDataToSend data to be sent to smart card
         * @param iRespLen, Expected Response Length
         * @return {@link #SP_SUCCESS}/{@link #SP_FAILED}/ 
         * {@link #SP_ILLEGAL_LIBRARY}/{@link #SP_DEMO_VERSION} 
         * {@link #SP_INACTIVE_PERIPHERAL}/{@link #SP_INVALID_DEVICE_ID} <BR>
         * {@link #SP_PARAM_ERROR}
         * {@link #SP_TIME_OUT}/{@link #SP_PARTIAL_DATA_RECEIVED}<BR>
         * Byte Array containing the response.<BR>
         * Call iGetReturnCode() to get the return code
         */
        public byte[] bSendReceiveBinaryData(long lTimeOut, byte[] bDataToSend, int iRespLen)
        {
            String T = "bSendReceiveBinaryData() - ";
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            int iReturnCode = iDoSerPortVerification();
            if (iReturnCode != SP_SUCCESS)
            {
                returnCode = iReturnCode;
                return null;
            }
            // The stream can be null after a refresh from the setup. This is checked before any
            // write is attempted.
            if (mstream == null)
            {
                returnCode = SP_FAILED;
                return null;
            }
            if (lTimeOut < 1)
            {
                returnCode = SP_PARAM_ERROR;
                return null;
            }
            // A null or empty payload is rejected before any mode change, so nothing is sent to
            // the terminal.
            if (bDataToSend == null || bDataToSend.Length == 0)
            {
                returnCode = SP_PARAM_ERROR;
                return null;
            }
            if (((gSetup.iGetCurrentMode() != (int)Setup.Modes.SERIAL_PORT_1_MODE)) && (gSetup.iModeChange((int)Setup.Modes.SERIAL_PORT_1_MODE) != 0))
            {
                returnCode = SP_INACTIVE_PERIPHERAL;
                return null;
            }
            timeOut = lTimeOut;
            toWaitSerPortStopRecv = false;
            toWaitForAvailability = false;
            try
            {
                //clear the input stream of junk
                mstream.Flush();
                // The payload is written before the timer starts, so the lTimeOut window covers
                // only the wait for the reply.
                mstream.Write(bDataToSend, 0, bDataToSend.Length);
                //Starting the timer before waiting for the availability of data
                Thread.Sleep(50);
                startTimer(timeOut);
                do
                {
                    if (help) Console.WriteLine(TAG + T + "wating for input - Rcv : " + toWaitSerPortStopRecv + ", Avi : " + toWaitForAvailability);
                    if ((toWaitSerPortStopRecv == true))
                    {
                        cancelTimer();
                        returnCode = SP_TIME_OUT;
                        return null;
                    }

                    Thread.Sleep(100);
                    toWaitForAvailability = mstream.DataAvailable;
                } while ((toWaitForAvailability) != true);
                // The timer is closed as soon as the wait ends, before the timeout flag is checked
                // again.
                cancelTimer();
                if ((toWaitSerPortStopRecv == true))
                {
                    cancelTimer();
                    returnCode = SP_TIME_OUT;
                    return null;//TimeOut cancel for this function after timeOut 
                }
                int iExpLen = iRespLen;
                byte[] bDataReceived = new byte[iExpLen];

                MemoryStream msbMain = new MemoryStream();
                byte[] bData = null;


                int count = 0;
                int iToRead = iExpLen;
                int iFrmLen = 0;//datalength in a particular iteration
                startTimer(timeOut);
                while (iToRead > 0)
                {
                    int i = mstream.DataAvailable ? 1 : 0;//1 when the wire holds data
                    if (help) Console.WriteLine(TAG + T + "> Reading...... " + i);
                    if ((toWaitCompleteStopRecv == true))
                    {//timeout happened without any data, in this case another timeout will happen without any data
                        returnCode = SP_PARTIAL_DATA_RECEIVED;
                        if (help) { Console.WriteLine(TAG + T + "> Incomplete data received " + count); }
                        break;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            Thread.Sleep(30);
                            if (help) Console.WriteLine(TAG + T + "> Continuing as NO DATA Available " + i);
                        }
                        else
                        {
                            bData = new byte[iToRead];
                            iFrmLen = mstream.Read(bData, 0, bData.Length);//read what the wire holds, up to the bytes still expected
                            count = count + iFrmLen;
                            msbMain.Write(bData, 0, iFrmLen);
                            if (iFrmLen > 0)
                            {
                                iToRead = iToRead - iFrmLen;
                            }
                            Thread.Sleep(30);
                            if (help) Console.WriteLine(TAG + T + ">>> Expected  : " + iExpLen + ", Read Now : " + iFrmLen);
                            if (help) Console.WriteLine(TAG + T + ">>> ReadSoFar : " + count + ", Read Again.......? " + iToRead);
                        }
                    }

                }//while
                cancelTimer();
                byte[] bTmpDatRcvd = msbMain.GetBuffer();
                int realcounter = bTmpDatRcvd.Length;
                if (realcounter > bDataReceived.Length)
                    realcounter = bDataReceived.Length;
                Array.Copy(bTmpDatRcvd, 0, bDataReceived, 0, realcounter);
                if (help) Console.WriteLine(TAG + T + "> Total Response : " + BitConverter.ToString(bDataReceived, 0, realcounter));
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
                else if (returnCode != SP_PARTIAL_DATA_RECEIVED)
                {
                    returnCode = SP_SUCCESS;
                }
                return bDataReceived;
            }

            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + " bReadBinary SP1 Exception generated : " + e);
                cancelTimer();
                if (returnCode != SP_TIME_OUT) returnCode = SP_FAILED;
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
            }
            return null;
        }

        /**
         * Function to scan barcode <BR>
         * This function reads the data from the Serial interface.
         * In place of the ASCII '\r' delimiter, the caller
         * will have to find it since it is present in the barcode data
         * @param lTimeOut max time to wait for a response from the device
         * @return {@link #SP_SUCCESS}/{@link #SP_FAILED}/ 
         * {@link #SP_ILLEGAL_LIBRARY}/{@link #SP_DEMO_VERSION} 
         * {@link #SP_INACTIVE_PERIPHERAL} / {@link #SP_INVALID_DEVICE_ID} <BR>
         * {@link #SP_PARAM_ERROR}
         * {@link #SP_TIME_OUT}<BR>
         * Byte Array containing the response.<BR>
         * Call iGetReturnCode() to get the return code
         */
        public String stScanBarCode(long lTimeOut)
        {
            String T = "stScanBarCode() - ";
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            int iReturnCode = iDoSerPortVerification();
            if (iReturnCode != SP_SUCCESS)
            {
                returnCode = iReturnCode;
                return null;
            }
            if (lTimeOut < 1)
            {
                returnCode = SP_PARAM_ERROR;
                return null;
            }
            if (((gSetup.iGetCurrentMode() != (int)Setup.Modes.SERIAL_PORT_1_MODE)) && (gSetup.iModeChange((int)Setup.Modes.SERIAL_PORT_1_MODE) != 0))
            {
                returnCode = SP_INACTIVE_PERIPHERAL;
                return null;
            }
            timeOut = lTimeOut;
            toWaitSerPortStopRecv = false;
            toWaitForAvailability = false;
            String stringData;
            // Fixed 100-byte buffer for the scan.
            byte[] bData = new byte[100];
            try
            {
                mstream.Flush();
                Thread.Sleep(50);
                startTimer(timeOut);
                do
                {
                    if (help) Console.WriteLine(TAG + T + "I am wating for input - Rcv : " + toWaitSerPortStopRecv + ", Avi : " + toWaitForAvailability);
                    if ((toWaitSerPortStopRecv == true))
                    {
                        cancelTimer();
                        returnCode = SP_TIME_OUT;
                        if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                        {
                            returnCode = SP_INACTIVE_PERIPHERAL;
                            return null;
                        }
                        return null;
                    }
                    Thread.Sleep(100);
                    toWaitForAvailability = mstream.DataAvailable;
                } while ((toWaitForAvailability) != true);//wait for data to be available

                cancelTimer();
                if ((toWaitSerPortStopRecv == true))
                {
                    cancelTimer();
                    returnCode = SP_TIME_OUT;
                    if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                    {
                        returnCode = SP_INACTIVE_PERIPHERAL;
                        return null;
                    }
                    return null;
                }
                MemoryStream msb = new MemoryStream();//to hold the data from the wire
                // Waits 500 ms after data is seen so that more of the scan has arrived before the
                // single read.
                Thread.Sleep(500);
                int count = mstream.Read(bData, 0, bData.Length);
                if(help)Console.WriteLine(TAG + T + "New Data", " Current read data length: " + count);
                // The bytes read are the barcode's text, for example 0x41 0x0D gives "A\r", which
                // Trim() makes "A".
                stringData = System.Text.Encoding.ASCII.GetString(bData, 0, count);
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
                returnCode = SP_SUCCESS;
                return stringData.Trim();
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "SP1 stScanBarcode Exception generated :" + e);
                // Here the mode restore runs before the failure code is set. A failed restore
                // returns SP_INACTIVE_PERIPHERAL, and otherwise a recorded timeout is kept.
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return null;
                }
                if (returnCode != SP_TIME_OUT) returnCode = SP_FAILED;

            }
            return null;
        }


        /** Function to send free format data to smart card connected to the serial port.
         * @param stData Data to be sent
         * Call iGetReturnCode() to get the return code
         */
        public void vSendData(String stData)
        {
            String T = "vSendData() - ";
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            int ret = iDoSerPortVerification();
            if (ret != SP_SUCCESS)
            {
                returnCode = ret;
                return;
            }
            if (stData == null || stData.Length == 0)
            {
                returnCode = SP_PARAM_ERROR;
                return;
            }
            if (((gSetup.iGetCurrentMode() != (int)Setup.Modes.SERIAL_PORT_1_MODE)) && (gSetup.iModeChange((int)Setup.Modes.SERIAL_PORT_1_MODE) != 0))
            {
                returnCode = SP_INACTIVE_PERIPHERAL;
                return;
            }
            // Starts empty so that abData is never null after the try block.
            byte[] abData = new byte[0];
            try
            {
                // A string the setup cannot convert gives SP_PARAM_ERROR, after a mode 1 restore
                // is attempted.
                abData = gSetup.StringToByteArray(stData);
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e);
                returnCode = SP_PARAM_ERROR;
                if ((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                }
                return;
            }

            try
            {
                //clear the input stream of junk
                mstream.Flush();
                //send raw data in abData[]
                mstream.Write(abData, 0, abData.Length);

                // SP_SUCCESS is set only after the write and the mode 1 restore have both
                // succeeded.
                if ((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return;
                }
                returnCode = SP_SUCCESS;
                if (help) Console.WriteLine(TAG + T + "Send Data  cmd" + BitConverter.ToString(abData));
            }
            catch (IOException e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e);
                if ((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return;
                }
                returnCode = SP_FAILED;
            }
        }

        /**
         * Function to send free format data to Smart Card connected to the 
         * Serial port (COM1 for connect/connectme)
         * @param bData byte array type free format data to be sent.
         * Call iGetReturnCode() to get the return code
         */
        public void vSendData(byte[] bData)
        {
            String T = "vSendData() - ";
            if ((gSetup.isIOstGlbChanged() && gSetup.isIOstSerPrtChanged()))
            {
                InitializeSerStreams();
            }
            int ret = iDoSerPortVerification();
            if (ret != SP_SUCCESS)
            {
                returnCode = ret;
                return;
            }
            if (bData == null || bData.Length == 0)
            {
                returnCode = SP_PARAM_ERROR;
                return;
            }
            if (((gSetup.iGetCurrentMode() != (int)Setup.Modes.SERIAL_PORT_1_MODE)) && (gSetup.iModeChange((int)Setup.Modes.SERIAL_PORT_1_MODE) != 0))
            {
                returnCode = SP_INACTIVE_PERIPHERAL;
                return;
            }
            try
            {
                //clear the input stream of junk
                mstream.Flush();
                //write data in bData
                mstream.Write(bData, 0, bData.Length);
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return;
                }
                returnCode = SP_SUCCESS;
                if (help) Console.WriteLine(TAG + T + "Send Data  cmd" + BitConverter.ToString(bData));
            }
            catch (IOException e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e);
                if (((gSetup.iGetCurrentMode() != Setup.PRINTER_MAGCARD)) && (gSetup.iModeChange(Setup.PRINTER_MAGCARD) != 0))
                {
                    returnCode = SP_INACTIVE_PERIPHERAL;
                    return;
                }
                returnCode = SP_FAILED;
            }
        }
        #region Helping methods

        /// <summary>
        /// Write errors are logged and set returnCode to SP_FAILED, but nothing is thrown. The
        /// following Getdata1() still reads and decides the final code.
        /// </summary>
        private void writeCmd(byte[] buffer)
        {
            String T = "writeCmd() - ";
            try
            {
                vFlushStream();
                mstream.Write(buffer, 0, buffer.Length);

                mstream.Flush();
            }
            catch (Exception ioe)
            {
                if (help) Console.WriteLine(TAG + T + "Exception:" + ioe);
                returnCode = SP_FAILED;
            }
        }

        /// <summary>
        /// Reads up to 10 bytes, and only the first one counts. 0x80 means success. 0x60 and any
        /// other value mean SP_FAILED.
        /// </summary>
        private int Getdata1()
        {
            String T = "Getdata1() - ";
            try
            {
                Thread.Sleep(100);
                int RecvDataLen = 10;
                byte[] bDataReceived = new byte[RecvDataLen];

                mstream.Read(bDataReceived, 0, bDataReceived.Length);

                byte ch = bDataReceived[0];
                //check if the response is OK
                switch (ch)
                {
                    case 0x60:   //denotes status of operation   
                        returnCode = SP_FAILED;
                        if (help) Console.WriteLine(TAG + T + "ERROR! Command Improper\n");
                        break;
                    case 0x80:
                        if (help) Console.WriteLine(TAG + T + "success");
                        returnCode = SP_SUCCESS;
                        break;
                    default:
                        returnCode = SP_FAILED;
                        break;
                }
                return returnCode;
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e.Message);
                return SP_FAILED;
            }
        }


        #region Timer




        /**
       * Launches a timer to terminate ReadWriteBinaryResponse()
       * @param Timeout The number of milliseconds to cap the read to
       */
        private void startTimer(double Timeout)
        {
            String T = "startTimer() - ";
            try
            {
                // Each call creates a new timer and attaches OnTimedEvent. Every startTimer() must
                // be followed by cancelTimer() so that timers are closed.
                toWaitCompleteStopRecv = false;
                at = new System.Timers.Timer();
                // The interval must be positive. The callers pass lTimeOut, which is at least 1.
                at.Interval = Timeout;
                at.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                at.Start();
                if (help) Console.WriteLine(TAG + T + "startTimer Started\n");
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e);
                if (returnCode != SP_TIME_OUT) returnCode = SP_FAILED;
            }
        }

        //Event Handler: the time is up, which ends the wait for data and the read of the frames
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            String T = "OnTimedEvent() - ";
            if (help) Console.WriteLine(TAG + T + "startTimer Started\n");
            toWaitSerPortStopRecv = toWaitCompleteStopRecv = true;
        }

        /// <summary>
        /// Closes the timer and drops the reference. Errors are logged and turn into SP_FAILED
        /// unless a timeout is already recorded.
        /// </summary>
        private void cancelTimer()
        {
            String T = "cancelTimer() - ";
            try
            {
                at.Close();
                at = null;
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e.Message);
                if (returnCode != SP_TIME_OUT) returnCode = SP_FAILED;
            }
        }
        #endregion Timer


        //To clear all the bytes currently held in the stream
        private void vFlushStream()
        {
            String T = "vFlushStream() - ";
            try
            {
                //empty character array
                if (mstream != null)
                {
                    // Scratch space that receives the drained bytes. Its contents are never used.
                    byte[] dummyBuffer = new byte[102400];
                    int i = 0;
                    while (mstream.DataAvailable == true)
                    {
                        dummyBuffer[i++] = (byte)mstream.ReadByte();
                    }
                }
            }
            catch (Exception e)
            {
                if (help) Console.WriteLine(TAG + T + "Exception : " + e.Message);
            }
        }
        #endregion Helping methods
    }
}
