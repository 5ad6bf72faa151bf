/*
 * Encrypts and decrypts UTF-8 text with RSA and carries the ciphertext as Base64. EncryptData and
 * DecryptData first rebuild the shared rsa provider through AssignParameter on a named
 * machine-level key container, then load the key from the XML string they are given. Decrypt
 * instead works with a provider the caller supplies.
 */
using System;
using System.Text;
using System.Security.Cryptography;


namespace ftrScanCom.Utils
{
    public static class Cryptography
    {
        /// <summary>
        /// Shared by all callers and replaced on each AssignParameter call.
        /// </summary>
        public static RSACryptoServiceProvider rsa;

        public static void AssignParameter()
        {

            CspParameters cspParams = new CspParameters(1);
            cspParams.KeyContainerName = "KeyContainer";
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.ProviderName = "Microsoft Strong Cryptographic Provider";
            rsa = new RSACryptoServiceProvider(cspParams);
        }

        /// <summary>
        /// Receives String ///
        /// RSA Encrypt String
        /// </summary>
        /// <param name="data2Encrypt"></param>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string EncryptData(string data2Encrypt, string xmlString)
        {
            AssignParameter();
            rsa.FromXmlString(xmlString);

            byte[] plainBytes = UTF8Encoding.UTF8.GetBytes(data2Encrypt);
            // false selects PKCS#1 v1.5 padding, so the plaintext may be at most the key length
            // minus 11 bytes, e.g. 117 UTF-8 bytes for a 1024-bit key.
            byte[] encryptedBytes = rsa.Encrypt(plainBytes, false);

            return Convert.ToBase64String(encryptedBytes);
        }
        
        /// <summary>
        /// Receives String ///
        /// RSA Decrypt String
        /// </summary>
        /// <param name="data2Decrypt"></param>
        /// <param name="privatekey"></param>
        /// <returns></returns>
        public static string DecryptData(string data2Decrypt, string privatekey)
        {
            AssignParameter();
            
            byte[] encryptedBytes = Convert.FromBase64String(data2Decrypt);
            
            // The XML must contain the private parameters for the Decrypt call below to succeed.
            rsa.FromXmlString(privatekey);
            byte[] plainBytes = rsa.Decrypt(encryptedBytes, false);
            
            string plainText = UTF8Encoding.UTF8.GetString(plainBytes);
            return plainText.Substring(0, plainText.Length);
        }

        public static string Decrypt(string data2Decrypt, RSACryptoServiceProvider rsp)
        {
            AssignParameter();

            byte[] encryptedBytes = Convert.FromBase64String(data2Decrypt);
            // Decryption goes through rsp, not the shared field, so rsp must already hold the
            // private key.
            byte[] plainBytes = rsp.Decrypt(encryptedBytes, false);

            string plainText = UTF8Encoding.UTF8.GetString(plainBytes);
            return plainText.Substring(0, plainText.Length);
        }
    }



}
