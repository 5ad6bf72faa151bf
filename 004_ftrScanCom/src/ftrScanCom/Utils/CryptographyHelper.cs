using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Collections;

namespace ftrScanCom.Utils
{
    public static class CryptographyHelper
    {
        /// Encrypt a byte array into a byte array using a RSA key
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, String xmlString)
        {
            // Only CryptographicException is turned into a null result, so callers must check for
            // null. Other exceptions propagate.
            try
            {
                byte[] encryptedData;
                // Create a new instance of RSACryptoServiceProvider.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {

                    //Import the RSA Key information. This only needs
                    //toinclude the public key information.
                    RSA.FromXmlString(xmlString);

                    //Encrypt the passed byte array with PKCS#1 v1.5 padding.  
                    encryptedData = RSA.Encrypt(DataToEncrypt, false);
                }
                return encryptedData;
            }
            catch (CryptographicException)
            {
                return null;
            }

        }

        /// Decrypt a byte array using a RSA key
        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            // A CryptographicException is written to the console and yields null.
            try
            {
                byte[] decryptedData;
                //Create a new instance of RSACryptoServiceProvider.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {

                    //Import the RSA Key information. This needs
                    //to include the private key information.
                    RSA.ImportParameters(RSAKeyInfo);

                    //Decrypt the passed byte array and specify OAEP padding.  
                    //OAEP padding is only available on Microsoft Windows XP or
                    //later.  
                    decryptedData = RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
                }
                return decryptedData;
            }
            //Catch and display a CryptographicException  
            //to the console.
            catch (CryptographicException e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }

        }

        /// <summary>
        /// key size parametrized
        /// inputString: base64 string
        /// </summary>
        /// <param name="dwKeySize"></param>
        /// <param name="inputString"></param>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string DecryptString(string inputString, int dwKeySize, string xmlString)
        {
            // The input is a run of base64 blocks, each encoding exactly one RSA ciphertext of
            // dwKeySize / 8 bytes, as written by EncryptString.
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
            rsaCryptoServiceProvider.FromXmlString(xmlString);

            // This is the base64 length of one ciphertext. For example, 1024 bits gives 128 bytes;
            // 128 % 3 = 2, so the length is 42 * 4 + 4 = 172 chars. 2048 bits gives 85 * 4 + 4 =
            // 344 chars.
            int base64BlockSize = dwKeySize / 8 % 3 != 0 ?
            (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
            // Integer division means trailing characters short of a full block are ignored. Empty
            // input yields an empty string.
            int iterations = inputString.Length / base64BlockSize;

            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < iterations; i++)
            {
                byte[] encryptedBytes = Convert.FromBase64String(
                     inputString.Substring(base64BlockSize * i, base64BlockSize));


                // Be aware the RSACryptoServiceProvider reverses the order of encrypted bytes. It does this after encryption and before decryption.
                // If you do not require compatibility with Microsoft Cryptographic API (CAPI) and/or other vendors.
                // Comment out the next line and the corresponding one in the EncryptString function.
                Array.Reverse(encryptedBytes);
                // true selects OAEP padding, which must match the Encrypt call in EncryptString.
                arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
            }

            // UTF-32 must match the encoding EncryptString used, since block boundaries may split
            // a character's 4 bytes.
            return Encoding.UTF32.GetString(
                 arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
        }

        /// <summary>
        /// key size parametrized
        /// inputString: string
        /// </summary>
        /// <param name="dwKeySize"></param>
        /// <param name="inputString"></param>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string EncryptString(string inputString, int dwKeySize, string xmlString)
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider
                 = new RSACryptoServiceProvider(dwKeySize);
            rsaCryptoServiceProvider.FromXmlString(xmlString);
            int keySize = dwKeySize / 8;


            // UTF-32 makes every character 4 bytes. For example, 30 characters become 120 bytes.
            byte[] bytes = Encoding.UTF32.GetBytes(inputString);

            //The hash function in use by the .NET RSACryptoServiceProvider here is SHA1
            int maxLength = keySize - 42;
            int dataLength = bytes.Length;
            int iterations = dataLength / maxLength;
            StringBuilder stringBuilder = new StringBuilder();
            // The loop runs iterations + 1 times. Input that is an exact multiple of maxLength,
            // including empty input, ends with a zero-length block that is still encrypted and
            // appended.
            for (int i = 0; i <= iterations; i++)
            {
                // The final block takes the remainder. For example, 120 bytes with maxLength 86
                // give blocks of 86 and 34 bytes.
                byte[] tempBytes = new byte[
                     (dataLength - maxLength * i > maxLength) ? maxLength :
                     dataLength - maxLength * i];
                Buffer.BlockCopy(bytes, maxLength * i, tempBytes, 0,
                tempBytes.Length);
                // true selects OAEP; DecryptString must decrypt with the same padding, key size
                // and byte reversal.
                byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempBytes, true);
		       // Be aware the RSACryptoServiceProvider reverses the order of encrypted bytes after encryption and before decryption.
                // If you do not require compatibility with Microsoft Cryptographic API (CAPI) and/or other vendors.
                // Comment out the next line and the corresponding one in the DecryptString function.
			Array.Reverse(encryptedBytes);
                stringBuilder.Append(
                     Convert.ToBase64String(encryptedBytes));
            }

            return stringBuilder.ToString();
        }



        /// symmetric encryption
        private static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Rijndael.Create defaults to CBC mode with PKCS7 padding. Key must be 16, 24 or 32
            // bytes and IV 16 bytes.
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Close flushes the final padded block into ms, so it must come before ToArray.
            cs.Close();
            return ms.ToArray();
        }

        /// symmetric encryption
        internal static string Encrypt(string clearText, string Password)
        {
            // Encoding.Unicode is UTF-16 little-endian, 2 bytes per character.
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
           new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
 0x00, 0x00, 0x00, 0x00, 0x00});
            // pdb.GetBytes continues one derived stream. The first 32 bytes are the key and the
            // next 16 the IV, so swapping the calls changes both. The same password always gives
            // the same key and IV.
            byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }


        static internal string ComputeHash(string input, HashAlgorithm algorithm)
        {
            Byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            Byte[] hash = algorithm.ComputeHash(inputBytes);
            // The result is uppercase hex pairs separated by hyphens, e.g. "0A-1B-FF".
            return BitConverter.ToString(hash);
        }

        static public byte[] ComputeBinaryHash(string input, HashAlgorithm algorithm)
        {
            Byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            return algorithm.ComputeHash(inputBytes);
        }

        static public byte[] ComputeBinaryHash(byte[] inputBytes, HashAlgorithm algorithm)
        {
            return algorithm.ComputeHash(inputBytes);
        }
    }
}
