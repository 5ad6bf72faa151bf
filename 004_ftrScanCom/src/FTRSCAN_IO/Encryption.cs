using System.Security.Cryptography;

namespace FTRSCAN_IO
{
    public static class Encryption
    {
        /// <summary>
        /// Encrypts capture files at rest with the data protection key of the user the program
        /// runs as, so only that user on this machine can read them back.
        /// </summary>
        public static byte[] BinaryEncrypt(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }
    }
}
