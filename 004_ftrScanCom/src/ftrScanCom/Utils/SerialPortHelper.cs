/*
 * Builds framed request packets for serial card, fingerprint, printer and key devices, sends them
 * over a COM port and parses the framed replies. Each request builder wraps a command body between
 * a leading 0x02 byte and a 16-bit CRC, taken from Crc16Ccitt, CRC16_0x1021 or
 * KaifaWrapper.Crc16CCITT, and most builders also append a 0x03 byte. The GetResponse methods
 * write such a packet to a newly opened 115200-baud, 8-data-bit, no-parity, one-stop-bit port, and
 * all but the printer variant read back a header, a big-endian length and that many data bytes.
 * Every exchange creates and closes its own SerialPort, so calls share no port state. The ETMK1
 * key builder chains these pieces: native KaifaWrapper routines, a device round trip through
 * Get_Des_EncDec_Data, and then framing of the resulting block.
 */
using System;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

namespace ftrScanCom.Utils
{
    /// <summary>
    /// Every member is static and receives the port name or bytes it needs as arguments, so callers
    /// hold no instance.
    /// </summary>
    public class SerialPortHelper
    {
        /// <summary>
        /// Sends one request and reads a reply framed as 0x02, status byte, four-byte big-endian
        /// length, data, two CRC bytes and a closing byte. It returns a status digit followed by
        /// the data as Base64 (isBinary) or UTF-8 text. Reads go through ReadSerialImfast, so a
        /// timeout or read error stops parsing instead of throwing.
        /// </summary>
        public static string GetResponseFromSerialPortiMFAST(string portName, byte[] bytes, bool isBinary)
        {
            string outPut = null;
            string strreturn = null;
            SerialPort _serialPort = null;
            bool bFlag = false;


            string strResultStatus = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 30000;
                _serialPort.WriteTimeout = 30000;

                _serialPort.Open();

                // Clearing both buffers before writing keeps stale bytes from an earlier exchange
                // from being parsed as this reply's header.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0,bytes.Length);

                byte[] STX = new byte[1];
                byte[] Status = new byte[1];
                byte[] LEN = new byte[4];
                // strreturn stays "1" unless the whole frame is read, so a failure returns the
                // bare string "1", while a device error status returns "1" followed by data.
                strreturn = string.Copy("1");
                // Bytes are consumed one at a time until a 0x02 arrives, so any noise before the
                // frame start is discarded. If a read fails, bFlag turns false and every later
                // step is skipped.
                bFlag = ReadSerialImfast(_serialPort, 1, ref STX);
                if (bFlag)
                {
                    while (bFlag)
                    {
                        if (STX[0] == 0x02)
                        {
                            break;
                        }
                        bFlag = ReadSerialImfast(_serialPort, 1, ref STX);
                    }
                }
                
                if(bFlag)
                {
                    bFlag = ReadSerialImfast(_serialPort, 1, ref Status);
                }
                if (bFlag)
                {
                    // This format carries a four-byte length, unlike the two-byte length of the
                    // other readers; ConvertToInt chooses Int32 because the array has four
                    // elements.
                    bFlag = ReadSerialImfast(_serialPort, 4, ref LEN);
                }
                if (bFlag)
                {
                    // Example: LEN {0x00,0x00,0x01,0x00} is read big-endian as 256, so 256 data
                    // bytes follow before the CRC.
                    int Length = ConvertToInt(LEN);
                    byte[] DATA = new byte[Length];
                    bFlag = ReadSerialImfast(_serialPort, Length, ref DATA);
                    if (bFlag)
                    {
                        byte[] CRC = new byte[2];
                        bFlag = ReadSerialImfast(_serialPort, 2, ref CRC);
                        if (bFlag)
                        {
                            byte[] ETX = new byte[1];
                            bFlag = ReadSerialImfast(_serialPort, 1, ref ETX);
                            // The CRC and closing byte are read only to consume the frame; their
                            // values are not compared with anything.
                            if (bFlag)
                            {
                                // Only a status byte of 0x00 produces the "0" prefix; any other
                                // value produces "1".
                                if (Status[0] == 0x00)
                                {
                                    strResultStatus = string.Copy("0");
                                }
                                else
                                {
                                    strResultStatus = string.Copy("1");
                                }


                                if (isBinary)
                                {
                                    strreturn = strResultStatus + System.Convert.ToBase64String(DATA);
                                }
                                else
                                {
                                    strreturn = strResultStatus + System.Text.Encoding.UTF8.GetString(DATA);
                                }

                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // The exception text goes into outPut, but the method returns strreturn, so
                // callers see only the "1" default after a failure.
                outPut = ex.StackTrace + ":" + ex.Message;
            }
            finally
            {
                _serialPort.Close();
            }
            return strreturn;
        }

        /// <summary>
        /// Same exchange as GetResponseFromSerialPortWithoutSleep, but with a two-byte length and a
        /// fixed 5-second pause after writing. The data is returned as Base64 or ASCII, and null is
        /// returned if any step throws, including a read timeout.
        /// </summary>
        public static string GetResponseFromSerialPort(string portName, byte[] bytes, bool isBinary)
        {
            string outPut = null;
            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteTimeout = 10000;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0,bytes.Length);

                byte[] STX = new byte[1];
                byte[] Status = new byte[1];
                byte[] LEN = new byte[2];

                // The pause gives the device time to finish the reply before the reads start. The
                // reads still wait up to ReadTimeout (10 s) for any missing bytes.
                Thread.Sleep(5000);
                STX = ReadSerial(_serialPort, 1);
                Status = ReadSerial(_serialPort, 1);
                LEN = ReadSerial(_serialPort, 2);
                // Two length bytes are read big-endian. Example: {0x00,0x10} gives 16 data bytes.
                int Length = ConvertToInt(LEN);
                byte[] DATA = new byte[Length];
                DATA = ReadSerial(_serialPort, Length);
                byte[] CRC = new byte[2];
                CRC = ReadSerial(_serialPort, 2);
                byte[] ETX = new byte[1];
                ETX = ReadSerial(_serialPort, 1);
                if (isBinary)
                {
                    outPut = System.Convert.ToBase64String(DATA);
                }
                else
                {
                    // ASCII decoding turns any byte above 0x7F into '?', so use isBinary for data
                    // that is not 7-bit text.
                    outPut = System.Text.Encoding.ASCII.GetString(DATA);
                }

            }
            catch (Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }

        /// <summary>
        /// Reads a reply framed as one command byte, two result bytes, a two-byte big-endian
        /// length, data and two CRC bytes, with no closing byte. It returns the data as lowercase
        /// hex, or null if anything throws.
        /// </summary>
        public static string GetResponseKaifa(string portName, byte[] bytes)
        {
            string outPut = null;
            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteTimeout = 10000;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0, bytes.Length);

                byte[] CMD = new byte[1];
                byte[] OUT_RESULT = new byte[2];
                byte[] LNE = new byte[2];

                Thread.Sleep(5000);
                // Each SerialPort.Read call here is issued once, so it returns whatever part of
                // the requested count is available at that moment.
                _serialPort.Read(CMD, 0, 1);
                _serialPort.Read(OUT_RESULT, 0, 2);
                _serialPort.Read(LNE, 0, 2);
                int Length = ConvertToInt(LNE);

                byte[] DATA = new byte[Length];
                _serialPort.Read(DATA, 0, Length);

                byte[] CRC = new byte[2];
                _serialPort.Read(CRC, 0, 2);

                // byteTohex produces two lowercase characters per byte; for example, data
                // {0x0A,0xFF} becomes "0aff".
                outPut = byteTohex(DATA.ToArray());
            }
            catch(Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }

        /// <summary>
        /// Reads the same two-byte-length frame as GetResponseFromSerialPortWithoutSleep, with
        /// 30-second timeouts and no pause. In non-binary mode it returns only the last data byte
        /// as a decimal string.
        /// </summary>
        public static string GetResponseFromSerialPortForFPMatch(string portName, byte[] bytes, bool isBinary)
        {
            string outPut = null;
            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 30000;
                _serialPort.WriteTimeout = 30000;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0,bytes.Length);

                byte[] STX = new byte[1];
                byte[] Status = new byte[1];
                byte[] LEN = new byte[2];

                STX = ReadSerial(_serialPort, 1);
                Status = ReadSerial(_serialPort, 1);
                LEN = ReadSerial(_serialPort, 2);

                int Length = ConvertToInt(LEN);

                byte[] DATA = new byte[Length];
                DATA = ReadSerial(_serialPort, Length);

                byte[] CRC = new byte[2];
                CRC = ReadSerial(_serialPort, 2);
                byte[] ETX = new byte[1];
                ETX = ReadSerial(_serialPort, 1);
                if (isBinary)
                {
                    outPut = System.Convert.ToBase64String(DATA);
                }
                else
                {
                    // Example: if the final data byte is 0x01, the result is "1". A zero length
                    // makes DATA[-1] throw, and the catch turns that into a null return.
                    outPut = System.Convert.ToString(DATA[Length-1]);
                }

            }
            catch (Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }

        /// <summary>
        /// Fills a new array of the requested length by calling Read repeatedly, because a single
        /// Read may return fewer bytes than asked. Exceptions such as TimeoutException are rethrown
        /// to the caller.
        /// </summary>
        private static byte[] ReadSerial(SerialPort serialPort, int length)
        {
            int err = 0;
            string errStr = null;

            byte[] outArr = new byte[length];
            int restLength = length;
            int outIdx = 0;
            int readLen = 0;

            try
            {
                do
                {
                    // Example with length 5: the first Read returns 3, so restLength becomes 2 and
                    // outIdx 3; the next Read returns 2, which equals restLength, and the loop
                    // ends.
                    readLen = serialPort.Read(outArr, outIdx, restLength);
                    if (readLen == restLength) break;
                    restLength -= readLen;
                    outIdx += readLen;
                } while (true);
                return outArr;
            }
            catch (Exception exp)
            {
                errStr = err.ToString();
                throw;
            }
            return outArr;
        }

        /// <summary>
        /// Same accumulation loop as ReadSerial, but it writes into the caller's array from index 0
        /// and reports failure as false instead of throwing. outArr must hold at least length
        /// bytes.
        /// </summary>
        private static bool ReadSerialImfast(SerialPort serialPort, int length, ref byte[] outArr)
        {
            int err = 0;
            bool retval = true;
            
            
            int restLength = length;
            int outIdx = 0;
            int readLen = 0;
            try
            {
                do
                {
                    readLen = serialPort.Read(outArr, outIdx, restLength);
                    if (readLen == restLength) break;
                    restLength -= readLen;
                    outIdx += readLen;
                } while (true);
                return retval;
            }
            catch (Exception exp)
            {
                // Any exception, including a ReadTimeout expiry, makes the method return false, so
                // the caller stops parsing the frame.
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Writes the request and reads the two-byte-length frame immediately, with 10-second
        /// timeouts. It returns the data as Base64 or ASCII, or null if any step throws.
        /// </summary>
        public static string GetResponseFromSerialPortWithoutSleep(string portName, byte[] bytes, bool isBinary)
        {
            string outPut = null;
            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteTimeout = 10000;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0,bytes.Length);

                byte[] STX = new byte[1];
                byte[] Status = new byte[1];
                byte[] LEN = new byte[2];

                STX = ReadSerial(_serialPort, 1);
                Status = ReadSerial(_serialPort, 1);
                LEN = ReadSerial(_serialPort, 2);
                int Length = ConvertToInt(LEN);
                byte[] DATA = new byte[Length];
                DATA = ReadSerial(_serialPort, Length);
                byte[] CRC = new byte[2];
                CRC = ReadSerial(_serialPort, 2);
                byte[] ETX = new byte[1];
                ETX = ReadSerial(_serialPort, 1);
                if (isBinary)
                {
                    outPut = System.Convert.ToBase64String(DATA);
                }
                else
                {
                    outPut = System.Text.Encoding.ASCII.GetString(DATA);
                }

            }
            catch (Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }

        /// <summary>
        /// Only writes the packet and reads no reply, so it returns null in every case. Write
        /// errors are caught and ignored.
        /// </summary>
        public static string GetResponseFromSerialPortWithoutSleepPrinter(string portName, byte[] bytes)
        {
            string outPut = null;
            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteTimeout = 10000;
                // RTS is raised before the port opens, so the line is already asserted when the
                // printer receives the data.
                _serialPort.RtsEnable = true;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                // The input and output buffers and the base stream are all cleared before the
                // packet is written.
                _serialPort.BaseStream.Flush();
                _serialPort.Write(bytes, 0, bytes.Length);

            }
            catch (Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }

        /// <summary>
        /// Interprets a big-endian length field. On a little-endian machine it reverses the
        /// caller's array in place before converting, so the array's byte order changes after the
        /// call. Four bytes are read as Int32; any other size is read as UInt16 from the first two
        /// bytes.
        /// </summary>
        private static int ConvertToInt(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Hands the bytes to Crc16Ccitt with a zero initial value and returns its checksum bytes.
        /// </summary>
        private static byte[] CalCheck(byte[] dataBytes)
        {
            Crc16Ccitt crc16 = new Crc16Ccitt(InitialCrcValue.Zeros);
            byte[] hash = crc16.ComputeChecksumBytes(dataBytes);
            return hash;
        }

        /// <summary>
        /// Returns a new array holding a1 followed by a2; neither input is changed.
        /// </summary>
        private static byte[] Combine(byte[] a1, byte[] a2)
        {
            byte[] ret = new byte[a1.Length + a2.Length];
            Array.Copy(a1, 0, ret, 0, a1.Length);
            Array.Copy(a2, 0, ret, a1.Length, a2.Length);
            return ret;
        }

        /// <summary>
        /// Produces an 8-byte packet: 0x02, body {0x02, 0x00, 0x01, byte3}, two CRC bytes, 0x03.
        /// The CRC covers only the four body bytes.
        /// </summary>
        public static byte[] CreateRequest(byte byte3)
        {
            byte[] request = new byte[8];
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[4] { 0x02, 0x00, 0x01, byte3 };
            byte[] temp2 = CalCheck(temp1);
            // Reversing the checksum bytes swaps their order before they go into the packet.
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);
            return request;
        }

        /// <summary>
        /// Produces 43 bytes: 0x02, a 40-byte body and two big-endian CRC bytes, with no closing
        /// byte. The card bytes start at index 9, so cardLen must be at most 30 to leave room for
        /// the zero byte written after them at index 9 + cardLen; a larger value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static byte[] CreatePinBlockRequestKaifa(byte cmd1, byte cmd2, byte[] cardbyte,int cardLen)
        {
            byte[] request = new byte[43];
            byte[] STX = new byte[] { 0x02 };
            // Byte 3 is 0x24 (36), which equals the number of body bytes after the first four (40
            // - 4).
            byte[] TEMP1 = new byte[40] { cmd1, cmd2, 0x00, 0x24, 0x00, 0x04, 0x04, 0x00, 0x78,0X00,0X00,0X00,0x00,
                                                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,
                                                0X00,0X00,0X00,0X00,0X00,0X00,0X00,0x00,0x00,0x00,0x00,0x00,0x00,};
            // Example: cardLen 16 fills indexes 9 to 24 with card bytes, sets index 25 to zero,
            // and the next loop zeroes 26 to 39.
            for (int i = 9; i < 9+cardLen; i++)
            {
                TEMP1[i] = cardbyte[i - 9];
            }
            TEMP1[9 + cardLen] = 0x00;
            for (int i = 9 + cardLen+1; i < TEMP1.Length; i++)
            {
                TEMP1[i] = 0x00;
            }
            // CRC16_0x1021 returns four hex digits, and hexTobyte turns them into two bytes, high
            // byte first. Example: "1A2B" becomes {0x1A, 0x2B}.
            string crc =CRC16_0x1021(TEMP1);  
            byte[] temp = hexTobyte(crc);
           
            request = Combine(Combine(STX, TEMP1), temp);
            return request;
        }

        /// <summary>
        /// Same 43-byte layout as CreatePinBlockRequestKaifa, except that body index 6 holds otpLen
        /// instead of a fixed value. The (byte) cast keeps only the low eight bits of otpLen, and
        /// cardLen is limited to 30 in the same way.
        /// </summary>
        public static byte[] CreateOTPBlockRequestKaifa(byte cmd1, byte cmd2, byte[] cardbyte, int cardLen,int otpLen)
        {
            byte[] request = new byte[43];
            byte[] STX = new byte[] { 0x02 };
            byte[] TEMP1 = new byte[40] { cmd1, cmd2, 0x00, 0x24, 0x00, 0x04, (byte)otpLen, 0x00, 0x78,0X00,0X00,0X00,0x00,
                                                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,
                                                0X00,0X00,0X00,0X00,0X00,0X00,0X00,0x00,0x00,0x00,0x00,0x00,0x00,};
            for (int i = 9; i < 9 + cardLen; i++)
            {
                TEMP1[i] = cardbyte[i - 9];
            }
            TEMP1[9 + cardLen] = 0x00;
            for (int i = 9 + cardLen + 1; i < TEMP1.Length; i++)
            {
                TEMP1[i] = 0x00;
            }
           
            string crc = CRC16_0x1021(TEMP1);
            byte[] temp = hexTobyte(crc);
            request = Combine(Combine(STX, TEMP1), temp);
            return request;
        }

        /// <summary>
        /// Builds 0x02, a 60-byte body and two big-endian CRC bytes. The body holds the key at
        /// index 8, the mode byte right after it, and zeroes up to index 43 + keyLen. Because the
        /// body never grows, keyLen must be at most 16, or the zero-fill loop runs past index 59
        /// and throws.
        /// </summary>
        public static byte[] CreateKeyInjectionRequestiMFAST(byte cmd1, byte cmd2, byte[] key,  int keyLen, byte mode)
        {
            byte[] request = new byte[63];
            byte[] STX = new byte[] { 0x02 };
            // Byte 3 is 0x38 (56), equal to 60 - 4, the number of body bytes after the first four.
            byte[] TEMP1 = new byte[60] { cmd1, cmd2, 0x00, 0x38, 0x01, 0x00, 0x00,
                Convert.ToByte(keyLen), 0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,
                0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            for (int i = 8; i <= keyLen + 7; i++)
            {
                TEMP1[i] = key[i-8];
            }
            // Example: keyLen 16 places the key at indexes 8 to 23, the mode at 24, and zeroes at
            // 25 to 59, exactly filling the body.
            TEMP1[8 + keyLen] = mode;
            for (int i = (9 + keyLen); i <= (9 + keyLen + 34); i++)
            {
                TEMP1[i] = 0x00;
            }

            string crc = CRC16_0x1021(TEMP1);
            byte[] temp = hexTobyte(crc);
           
            request = Combine(Combine(STX, TEMP1), temp);
            return request;
        }



        /// <summary>
        /// Same body layout as CreateKeyInjectionRequestiMFAST, but with bytes 4 and 6 set to 0x14
        /// and 0x01. The body is resized to 44 + keyLen, so any keyLen that fits a byte produces a
        /// complete packet of 47 + keyLen bytes.
        /// </summary>
        public static byte[] CreateKeyInjectionRequestDTMK(byte cmd1, byte cmd2, byte[] key, int keyLen, byte mode)
        {

            // Byte 3 matches the resized body minus its four header bytes: keyLen 8 gives 52 - 4 =
            // 48 (0x30), 16 gives 56 (0x38) and 24 gives 64 (0x40). Any other keyLen leaves it at
            // 0x00.
            byte byte_3 = 0x00;
            if (keyLen == 8)
            {
                byte_3 = 0x30;
            }
            if (keyLen == 16)
            {
                byte_3 = 0x38;
            }
            if (keyLen == 24)
            {
                byte_3 = 0x40;
            }

            byte[] request = new byte[63];
            byte[] STX = new byte[] { 0x02 };
            byte[] TEMP1 = new byte[60] { cmd1, cmd2, 0x00, byte_3, 0x14, 0x00, 0x01,
                Convert.ToByte(keyLen), 0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,
                0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            // Resizing shrinks the 60-byte template when keyLen is below 16 and grows it with zero
            // bytes when keyLen is above 16. Its last index, 43 + keyLen, is exactly where the
            // zero-fill loop stops.
            Array.Resize(ref TEMP1, 44 + keyLen);
            for (int i = 8; i <= keyLen + 7; i++)
            {
                TEMP1[i] = key[i - 8];
            }
            TEMP1[8 + keyLen] = mode;
            for (int i = (9 + keyLen); i <= (8 + keyLen + 35); i++)
            {
                TEMP1[i] = 0x00;
            }

            string crc = CRC16_0x1021(TEMP1);
            byte[] temp = hexTobyte(crc);
            
            request = Combine(Combine(STX, TEMP1), temp);
            return request;
        }

        /// <summary>
        /// Turns a clear key into a device key-block packet in several steps. It pads the key to 24
        /// bytes, processes it with KaifaWrapper.sdk_3des_ecb, and has the device process the
        /// result through Get_Des_EncDec_Data on the given port. It then runs KaifaWrapper.TR31
        /// over that output and frames TR31's three output buffers with a header and
        /// KaifaWrapper.Crc16CCITT.
        /// </summary>
        public static byte[] CreateKeyInjectionRequestETMK1(byte cmd1, byte cmd2, byte[] key,int keyLen, byte mode, string port)
        {
            byte[] keyBlockExchangeKey = new byte[6] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] kyb = new byte[16];
            byte[] returnKeyBlockExchangeKey = new byte[6] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] header = new byte[16] { 0x41, 0x30, 0x30, 0x38, 0x38, 0x50, 0x32, 0x54, 0x56, 0x30, 0x30, 0x45, 0x00, 0x00, 0x00, 0x10 }; //A0088P2TV00E
            byte[] Kbm = new byte[24] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            byte[] part_key_block = new byte[79]; // Final return key block packet
            byte mk_length = 0x00;
            Key_Block krb;
            krb = new Key_Block();
            krb.header = Marshal.AllocHGlobal(16);
            krb.enc_key_ascii = Marshal.AllocHGlobal(48);
            krb.mac_ascii = Marshal.AllocHGlobal(8);

            byte[] mkd = new byte[24]; //Triple desed MK data
            byte[] key_sample = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            byte[] temp_tm = new byte[24];
            // Bytes 16 to 23 come from key_sample, and the key then overwrites from index 0. An 8-
            // or 16-byte key therefore leaves the remaining bytes as they were, and a key longer
            // than 24 bytes throws.
            System.Array.Copy(key_sample, 0, temp_tm, 16, 8);
            System.Array.Copy(key, 0, temp_tm, 0, key.Length);
            IntPtr unmanaged_test = Marshal.AllocHGlobal(24);
            KaifaWrapper.sdk_3des_ecb(temp_tm, 24, Kbm, unmanaged_test, 1);//MK encription.
            // Copies the 24 bytes the native call wrote into unmanaged_test back into managed
            // memory.
            Marshal.Copy(unmanaged_test, mkd, 0, 24);

            // This is a full serial round trip using key index 1 and mode 0. enckey is null if
            // that exchange fails.
            byte[] enckey =  Get_Des_EncDec_Data(mkd,mkd.Length,1,key,0,port);

            //HEADER
            if (key.Length == 8)
            {
                // mk_length counts the body bytes after the four-byte command header: 16 +
                // (mk_length - 24) + 8. An 8-byte key gives 0x38 = 56, a 60-byte body and a
                // 63-byte packet.
                mk_length = 0x38;
                header[3] = 0x35;
                header[4] = 0x36;
            }
            else if (key.Length == 16)
            {
                // A 16-byte key gives 0x48 = 72, so TEMP1 is 76 bytes and the packet is 1 + 76 + 2
                // = 79, the size part_key_block starts with.
                mk_length = 0x48;
                header[3] = 0x37;
                header[4] = 0x32;
            }
            else
            {
                // Every other key length, including 24, takes 0x58 = 88, giving a 92-byte body and
                // a 95-byte packet.
                mk_length = 0x58;
                header[3] = 0x38;
                header[4] = 0x38;
            }

            IntPtr enc_KEY_ASCII_TR31 = Marshal.AllocHGlobal(16);
            // The middle buffer is mk_length - 24 bytes, for example 48 for a 16-byte key, and the
            // same size is copied back out after the call.
            IntPtr kb_TR31 = Marshal.AllocHGlobal(mk_length - 24);
            IntPtr mac_TR31 = Marshal.AllocHGlobal(8);

            int lib_ret = KaifaWrapper.TR31(header, enckey, key.Length, kyb, enc_KEY_ASCII_TR31, kb_TR31, mac_TR31, keyBlockExchangeKey, 0); //0 : DEC, 1 : ENC

            IntPtr kcBuf = Marshal.AllocHGlobal(3);
            byte[] output = new byte[3];

            // KCV_calc writes three bytes into kcBuf, which are then copied out and converted to
            // hex.
            KaifaWrapper.KCV_calc(kcBuf, enckey, key.Length);
            Marshal.Copy(kcBuf, output, 0, 3);
            string test = byteTohex(output);

            byte[] enc_KEY_ASCII_TR311 = new byte[16];
            byte[] kb_TR311 = new byte[mk_length - 24];
            byte[] mac_TR311 = new byte[8];
          
            Marshal.Copy(enc_KEY_ASCII_TR31, enc_KEY_ASCII_TR311, 0, 16);
            Marshal.Copy(kb_TR31, kb_TR311, 0, kb_TR311.Length);
            Marshal.Copy(mac_TR31, mac_TR311, 0, 8);

            byte[] STX = new byte[] { 0x02 };
            // Layout after the four header bytes: 16 bytes from enc_KEY_ASCII_TR31, then the
            // kb_TR31 bytes, then 8 bytes from mac_TR31.
            byte[] TEMP1 = new byte[4 + mk_length];
            TEMP1[0] = cmd1;
            TEMP1[1] = cmd2;
            TEMP1[2] = 0x00;
            TEMP1[3] = mk_length;

            try
            {
                // The three loops copy each buffer into consecutive positions starting at index 4.
                // Any exception inside them is swallowed, and whatever was copied so far is still
                // framed.
                for (int i = 4; i <= enc_KEY_ASCII_TR311.Length + 3; i++)
                {
                    TEMP1[i] = enc_KEY_ASCII_TR311[i - 4];
                }
                for (int i = 4 + enc_KEY_ASCII_TR311.Length; i <= kb_TR311.Length + enc_KEY_ASCII_TR311.Length + 3; i++)
                {
                    TEMP1[i] = kb_TR311[i - (4 + enc_KEY_ASCII_TR311.Length)];
                }
                for (int i = 4 + kb_TR311.Length + enc_KEY_ASCII_TR311.Length; i <= mac_TR311.Length + kb_TR311.Length + enc_KEY_ASCII_TR311.Length + 3; i++)
                {
                    TEMP1[i] = mac_TR311[i - (4 + kb_TR311.Length + enc_KEY_ASCII_TR311.Length)];
                }
            }
            catch (Exception ex) { }

            byte[] temp = new byte[2];
            // The native CRC covers the whole body including the header, and no closing byte
            // follows it.
            KaifaWrapper.Crc16CCITT(TEMP1, TEMP1.Length, temp);
            part_key_block = Combine(Combine(STX, TEMP1), temp);
            string str = byteTohex(part_key_block);
            return part_key_block;
        }

        /// <summary>
        /// Same body layout as CreateKeyInjectionRequestDTMK, but with byte 4 set to 0x01 and byte
        /// 6 to 0x00. Byte 3 is chosen from key.Length while the body is sized from keyLen, so the
        /// two must match for byte 3 to equal the body length minus four.
        /// </summary>
        public static byte[] CreateKeyInjectionRequestEPPK(byte cmd1, byte cmd2, byte[] key,int keyLen, byte mode)
        {
            byte[] request = new byte[63];

            byte byte_3 = 0x00;
            if (key.Length == 8)
            {
                byte_3 = 0x30;
            }
            if (key.Length == 16)
            {
                byte_3 = 0x38;
            }
            if (key.Length == 24)
            {
                byte_3 = 0x40;
            }

            byte[] STX = new byte[] { 0x02 };
            byte[] TEMP1 = new byte[60] { cmd1,cmd2,0x00,byte_3,0x01,0x00,0x00,
                Convert.ToByte(keyLen), 0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,
                0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0X00,0x00,0x00,0x00,0x00,0x00,
                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
            Array.Resize(ref TEMP1, 44 + keyLen);
            for (int i = 8; i <= keyLen + 7; i++)
            {
                TEMP1[i] = key[i - 8];
            }
            TEMP1[8 + keyLen] = mode;
            for (int i = (9 + keyLen); i <= (8 + keyLen + 35); i++)
            {
                TEMP1[i] = 0x00;
            }

            string crc = CRC16_0x1021(TEMP1);
            byte[] temp = hexTobyte(crc);
            request = Combine(Combine(STX, TEMP1), temp);
            return request;
        }



        /// <summary>
        /// Produces a 12-byte packet. The body is {0x02, four-byte length 2, byte5, byte6}, where
        /// the length counts the two bytes that follow it; the reversed CRC and 0x03 come after the
        /// body.
        /// </summary>
        public static byte[] CreateRequestFPCaptureiMFAST(byte byte5,byte byte6)
        {
            byte[] request = new byte[8];
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[7] { 0x02, 0x00, 0x00, 0x00, 0x02, byte5, byte6 };
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);

            return request;
        }

        /// <summary>
        /// Same framing as CreateRequestFPCaptureiMFAST, with a length of 3 covering byte5, byte6
        /// and byte7, for a 13-byte packet.
        /// </summary>
        public static byte[] CreateRequestForGetRawImageiMFAST(byte byte5, byte byte6,byte byte7)
        {
            byte[] request = new byte[8];
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[8] { 0x02, 0x00, 0x00, 0x00, 0x03, byte5, byte6,byte7 };
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);
          
            return request;
        }

        /// <summary>
        /// Same framing with a length of 1 covering byte5 alone, for an 11-byte packet.
        /// </summary>
        public static byte[] CreateRequestiMFAST(byte byte5)
        {
            byte[] request = new byte[8];
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[6] { 0x02, 0x00, 0x00, 0x00, 0x01, byte5 };
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);

            return request;
        }

        /// <summary>
        /// Appends a text payload of tag-length-value fields after the command byte. Each field is
        /// a three-digit tag, a three-digit length and the value; for example, env "P" becomes
        /// "002001P" and an empty wadh becomes "004000".
        /// </summary>
        public static byte[] CreateRequestiMFAST_20(byte input, Char pidType, String env, int timeOut, String wadh, int fpCount)
        {
            byte[] request = null;
            int requestLength = 0;
            int dataStmLength = 0;
            // "0010" + "01" yields tag 001 with length 001, followed by the single pidType
            // character.
            String strPIDOPTS = "0010" + "01" + pidType.ToString();
            String strEnv = "002" + env.Length.ToString("d3") + env;
            // The length digits are fixed at "002", so the field is consistent only when timeOut
            // prints as exactly two digits, for example 10 to 99.
            String strTimeOut = "003" + "002" + (timeOut.ToString());
            String strWadh = "004" + wadh.Length.ToString("d3") + wadh;
            // fpCount is appended directly after the "001" length, so a value such as 1 gives
            // "0050011".
            String strFPCount = "005" + "001" + fpCount;

            String strPIDOP = strPIDOPTS + strEnv + strTimeOut + strWadh + strFPCount;
            byte[] DATAPIDPTS = System.Text.Encoding.ASCII.GetBytes(strPIDOP);

            // The packet is the body plus the leading 0x02, two CRC bytes and 0x03; the body is
            // six header bytes plus the payload.
            requestLength = 8 + DATAPIDPTS.Length;
            dataStmLength = 6 + DATAPIDPTS.Length;
            request = new byte[requestLength];

            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[dataStmLength];
            temp1[0] = 0x02;
            temp1[1] = 0x00;
            temp1[2] = 0x00;
            temp1[3] = 0x00;
            // Only the low length byte is set, to payload length + 1 (input byte plus text).
            // Convert.ToByte throws OverflowException if the payload exceeds 254 bytes.
            temp1[4] = Convert.ToByte(dataStmLength + 1 - 6);
            temp1[5] = input;
            for (int i = 0; i < DATAPIDPTS.Length; i++)
            {
                temp1[i + 6] = DATAPIDPTS[i];
            }
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);
           
            return request;
        }

        /// <summary>
        /// Body is {0x02, two-byte big-endian length, command, data}, where the length counts the
        /// command plus the data. The CRC covers this body, and the packet is wrapped as 0x02 ...
        /// CRC 0x03.
        /// </summary>
        public static byte[] CreatePrintRequest(byte[] data, byte command)
        {

            byte[] request=null;
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[4];
            temp1[0] = 0x02;
            // BitConverter returns the low byte first on little-endian machines, so tmp[1] then
            // tmp[0] gives big-endian order. Example: data of 9 bytes gives 10, so the length
            // bytes are 0x00, 0x0A. Lengths above 65535 lose their upper bytes.
            byte[] tmp = BitConverter.GetBytes(data.Length + 1);
            temp1[1] = tmp[1];
            temp1[2] = tmp[0];
            temp1[3] = command;
            temp1 = Combine(temp1, data);
            byte[] temp2 =CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);
           
            return request;
        }

        /// <summary>
        /// Same as CreatePrintRequest, but with a four-byte big-endian length taken from tmp[3]
        /// down to tmp[0].
        /// </summary>
        public static byte[] CreatePrintRequestiMFAST(byte[] data, byte command)
        {

            byte[] request = null;
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[6];
            temp1[0] = 0x02;
            byte[] tmp = BitConverter.GetBytes(data.Length + 1);
            temp1[1] = tmp[3];
            temp1[2] = tmp[2];
            temp1[3] = tmp[1];
            temp1[4] = tmp[0];
            temp1[5] = command;
            temp1 = Combine(temp1, data);
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);

            return request;
        }

       

        /// <summary>
        /// Body is {0x02, two-byte big-endian length, command, 0xFF, data, 0x00}. The length is
        /// data + 3, counting the command, the 0xFF and the trailing zero. Example: 100 data bytes
        /// give 103, written as 0x00, 0x67.
        /// </summary>
        public static byte[] CreateFPVerifyRequest(byte[] data, byte command)
        {

            byte[] request = null;
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[5];
            temp1[0] = 0x02;
            byte[] tmp = BitConverter.GetBytes(data.Length + 2 + 1);
            temp1[1] = tmp[1];
            temp1[2] = tmp[0];
            temp1[3] = command;
            temp1[4] = 0xFF;
            temp1 = Combine(temp1, data);
            byte[] temp4 = new byte[1] { 0X00 };
            temp1 = Combine(temp1, temp4);
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);

            return request;
        }

        /// <summary>
        /// Same body as CreateFPVerifyRequest, but with a four-byte big-endian length, so the
        /// header before the data is seven bytes.
        /// </summary>
        public static byte[] CreateFPVerifyRequestiMFAST(byte[] data, byte command)
        {

            byte[] request = null;
            byte[] temp0 = new byte[] { 0x02 };
            byte[] temp1 = new byte[7];
            temp1[0] = 0x02;
            byte[] tmp = BitConverter.GetBytes(data.Length + 2 + 1);
            temp1[1] = tmp[3];
            temp1[2] = tmp[2];
            temp1[3] = tmp[1];
            temp1[4] = tmp[0];
            temp1[5] = command;
            temp1[6] = 0xFF;
            temp1 = Combine(temp1, data);
            byte[] temp4 = new byte[1] { 0X00 };
            temp1 = Combine(temp1, temp4);
            byte[] temp2 = CalCheck(temp1);
            Array.Reverse(temp2);
            byte[] temp3 = new byte[] { 0x03 };
            request = Combine(Combine(Combine(temp0, temp1), temp2), temp3);

            return request;
        }

        /// <summary>
        /// Queries WMI for Win32_SerialPort instances and returns their DeviceID values (such as
        /// "COM3") in enumeration order. The array is sized from the collection's Count before
        /// filling.
        /// </summary>
        public static string[] GetActivePorts()
        {
            int i = 0;
            ManagementObjectCollection comList = null;
            ManagementObjectSearcher comSearcher = new ManagementObjectSearcher("Select * from Win32_SerialPort");
            comList = comSearcher.Get();
            string[] toReturn = new string[comList.Count];
            foreach (ManagementObject obj in comList)
            {
                toReturn[i++] = obj["DeviceID"].ToString();
            }
            return toReturn;
        }

        /// <summary>
        /// Computes a CRC-16 over data bit by bit, most significant bit first, with polynomial
        /// 0x1021, a zero start value and no final XOR. It returns four uppercase hex digits.
        /// </summary>
        private static string CRC16_0x1021(byte[] data) 
        {  
            string ret = string.Empty;  
            int reg = 0x0000; 
            int poly = 0x1021;  
            
                foreach (byte by in data)  
                {  
                    for (int i = 0; i < 8; i++)  
                    {  
                        // Each data bit is XORed with the register's top bit (bit 15); when they
                        // differ, the polynomial is applied after the shift.
                        bool bit = ((by >> (7 - i) & 1) == 1);  
                        bool c15 = ((reg >> 15 & 1) == 1);  
                        // reg is an int, so shifting lets bits above 15 accumulate. They never
                        // feed back into the lower 16 bits, so the mask at the end removes them
                        // without changing the result.
                        reg <<= 1;  
                        if (c15 ^ bit) reg ^= poly;  
                    }  
                }  
                
                reg &= 0xffff;
                // DecToHex returns an empty string for 0, so the left padding is what turns a zero
                // CRC into "0000" and short values such as 0x1A into "001A".
                ret = DecToHex(reg).PadLeft(4, '0'); 
            return ret;  
        }

        /// <summary>
        /// Builds an uppercase hex string by repeatedly dividing by 16 and prepending each
        /// remainder digit. Zero and negative inputs return an empty string.
        /// </summary>
        private static string DecToHex(int decim)
        {
            //convert to hexa decimal 
            string hexa = string.Empty;
            int dec = decim;
            // Example: 0x1A2 produces remainders 2, A and 1, giving "1A2".
            while (dec >= 0x1)
            {
                int h = dec % 16;
                dec = dec / 16;
                hexa = h.ToString("X") + hexa;
            }
            return hexa;

        }

        /// <summary>
        /// Converts each pair of hex characters into one byte, in order, accepting upper or lower
        /// case. An odd-length string makes the final Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] hexTobyte(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Returns two lowercase hex digits per byte; an empty array gives an empty string.
        /// </summary>
        public static string byteTohex(byte[] bytedata)
        {
            StringBuilder hex = new StringBuilder(bytedata.Length * 2);
            foreach (byte b in bytedata)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Builds a 33-byte packet of 0x02, a 30-byte command and a native CRC, sends it with
        /// GetResponseDecKeyKaifa, and returns that method's result. keyLen must be at most 24 for
        /// the data to fit in indexes 6 to 29.
        /// </summary>
        public static byte[] Get_Des_EncDec_Data(byte[] data, int keyLen, byte deskey_index, byte[] encrypted_data, byte enc_mode, string port)
        {
            byte[] request = new byte[33];
            byte[] Key_Exchanger = new byte[6] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] STX = new byte[] { 0x02 };
            byte[] CMD = new byte[30];
            CMD[0] = 0xB6;
            CMD[1] = 0x06;
            CMD[2] = 0x00;
            // The length byte covers deskey_index, enc_mode and the data. With the 24-byte input
            // used by the ETMK1 builder, it is 26 and the data exactly fills the command.
            CMD[3] = Convert.ToByte(keyLen + 2);
            CMD[4] = deskey_index;
            CMD[5] = enc_mode;
            for (int i = 6; i <= keyLen + 5; i++)
            {
                CMD[i] = data[i - 6];
            }
            byte[] crc = new byte[2];
            // The CRC is computed over all 30 command bytes, including any unused zero padding.
            KaifaWrapper.Crc16CCITT(CMD, CMD.Length, crc);

            request = Combine(Combine(STX, CMD), crc);
            return GetResponseDecKeyKaifa(port, request);
        }

        /// <summary>
        /// Writes the request, waits 5 seconds, then reads one command byte, two result bytes, a
        /// two-byte big-endian length, the data and two CRC bytes. It returns the data without its
        /// first byte, or null if any step throws.
        /// </summary>
        public static byte[] GetResponseDecKeyKaifa(string portName, byte[] bytes)
        {

            byte[] outPut = null;

            SerialPort _serialPort = null;
            try
            {
                _serialPort = new SerialPort();
                _serialPort.PortName = portName;
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteTimeout = 10000;

                _serialPort.Open();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Write(bytes, 0,bytes.Length);

                byte[] CMD = new byte[1];
                byte[] OUT_RESULT = new byte[2];
                byte[] LNE = new byte[2];

                Thread.Sleep(5000);
                _serialPort.Read(CMD, 0, 1);
                _serialPort.Read(OUT_RESULT, 0, 2);
                _serialPort.Read(LNE, 0, 2);
                // A zero length leads to an array size of -1 in the next copy step. That throws,
                // and the catch turns it into a null return.
                int Length = ConvertToInt(LNE);

                byte[] DATA = new byte[Length];
                _serialPort.Read(DATA, 0, Length);
                // The first data byte is dropped; only the bytes after it are returned.
                byte[] data_array1 = new byte[DATA.Length - 1];
                Array.Copy(DATA, 1, data_array1, 0, DATA.Length - 1);

                byte[] CRC = new byte[2];

                _serialPort.Read(CRC, 0, 2);
                outPut = (data_array1.ToArray());
            }
            catch (Exception e)
            {
            }
            finally
            {
                _serialPort.Close();
            }
            return outPut;
        }
    }

}
