namespace ftrScanCom.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Structure to hold the TR-31 key block needed by the TR31 function.
    /// </summary>
    internal struct Key_Block
    {
        /// <summary>
        /// The 16 bytes header of the TR-31 key block.
        /// The buffer is POINTER, that has to be allocated in the memory.
        /// </summary>
        public IntPtr header;

        /// <summary>
        /// The 32 bytes encrypted key in ascii hexadecimal string, is located after the header block.
        /// The buffer is POINTER, that has to be allocated in the memory.
        /// </summary>
        public IntPtr enc_key_ascii;

        /// <summary>
        /// The 8 bytes MAC of the header block and encrypted key block, is located after the encrypted key block.
        /// The buffer is POINTER, that has to be allocated in the memory.
        /// </summary>
        public IntPtr mac_ascii;
    }

    /// <summary>
    /// Provides all the Kaifa functions that the ftrScanAPI uses as
    /// a generalized class wrapper
    /// </summary>
    internal static class KaifaWrapper
    {
        /// <summary>
        /// The Kaifa API file name string as const
        /// </summary>
        private const string KAIFA_API = "Kaifa";

        /// <summary>
        /// This function is used in creation of one TR-31 key block. 
        /// The value of len can be 8, 16, 24 or 32. When the value of len is 8, some blanks will be padded to let the length of the plaintext key with 16 bytes.
        /// </summary>
        /// <param name="header">The TR-31 key block header in ASCII</param>
        /// <param name="key_to_send">The plaintext Data Encryption Key (DEK. which is loaded by the function: sdk_set_key.)</param>
        /// <param name="len">The key length in decimal numbers: 8,16,24 or 32.</param>
        /// <param name="Key_Block_Protection_Key">The Key Block Protection Key (KBPK) in plaintext. which is agreed upon by both sides TR-31 operation.</param>
        /// <param name="header_ascii">Pointer to the 32 bytes header of the TR-31 key block in ASCII.</param>
        /// <param name="enc_key_ascii">Pointer to the encrypted key in ASCII (The length is 2 times of the length of key to be denoted in decimal numbers.).</param>
        /// <param name="mac_ascii">Pointer to the 16 bytes MAC of the header block and encrypted key block in ASCII.</param>
        /// <param name="padded_data">The 8 bytes data padded to the key when it needs padding. Typically all zero.</param>
        /// <param name="mode">The encrypting/decrypting mode. The valid values are: MODE_ENC or MODE_DEC</param>
        /// <returns>0 for success, others for errors</returns>
        [DllImport(KAIFA_API, EntryPoint = "TR31", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int TR31(
            byte[] header, 
            byte[] key_to_send, 
            int len, 
            byte[] Key_Block_Protection_Key, 
            IntPtr header_ascii, 
            IntPtr enc_key_ascii, 
            IntPtr mac_ascii, 
            byte[] padded_data, 
            int mode);

        /// <summary>
        /// 3DES Encryption or decryption based on the flag given.
        /// </summary>
        /// <param name="indatabuf">The source data buffer.</param>
        /// <param name="length">The length of the data in bytes. It only can be 8 bytes at a time.</param>
        /// <param name="keybuf">The DES key. 8 bytes for DES and 16 bytes for 3DES.</param>
        /// <param name="outdatabuf">The resultung data.</param>
        /// <param name="type">The flag indicating enc or dec.</param>
        /// <returns>0 for success, others for error.</returns>
        [DllImport(KAIFA_API, EntryPoint = "sdk_3des_ecb", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int sdk_3des_ecb(byte[] indatabuf, int length, byte[] keybuf, IntPtr outdatabuf, int type);

        /// <summary>
        /// This function can be used to calculate the Key Check Value (KCV) for a key.
        /// </summary>
        /// <param name="kcv">Pointer to the key check value in hexadecimal (3 bytes).</param>
        /// <param name="key_buffer">The key (8 bytes or 16 bytes) for which to calculate the check value.</param>
        /// <param name="key_length">The key length.</param>
        /// <returns>0 for success, others for errors.</returns>
        [DllImport(KAIFA_API, EntryPoint = "KCV_calc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int KCV_calc(IntPtr kcv, byte[] key_buffer, int key_length);

        /// <summary>
        /// This function is used to calculate a CRC16 checksum on a data stream.
        /// </summary>
        /// <param name="pbyDataIn">The data string stream.</param>
        /// <param name="dwDataLen">The length of data stream.</param>
        /// <param name="abyCrcOut">The output buffer for the result.</param>
        [DllImport(KAIFA_API, EntryPoint = "Crc16CCITT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern void Crc16CCITT(byte[] pbyDataIn, int dwDataLen, byte[] abyCrcOut);

        /// <summary>
        /// This is a test function used to test the Kaifa dll can be used
        /// from another language environment
        /// </summary>
        /// <param name="a">First number to sum</param>
        /// <param name="b">Second number to sum</param>
        /// <param name="res">Pointer to the result of the sum</param>
        /// <returns>0 for success, others for errors.</returns>
        [DllImport(KAIFA_API, EntryPoint = "sum", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int sum(int a, int b, ref int res);
    }
}
