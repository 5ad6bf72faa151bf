using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using ftrScanCom.Utils;

namespace ftrScanCom
{
    /// <summary>
    /// The PID (the captured finger's ISO template, or an OTP) encrypted for the server: a new
    /// AES-256 session key (ECB, PKCS7) encrypts the PID and its SHA-256 hash, and the server's
    /// RSA key (PKCS#1 v1.5) encrypts the session key; all in Base64.
    /// </summary>
    public partial class ftrScanClass
    {
        private string encryptedSessionKey;
        private string encryptedPidHash;
        private string encryptedPidBlock;

        /// <summary>
        /// The scanner EnrollFP uses, a device type of the USB VID/PID table of the service: 1
        /// Futronic, 3 PB510, 4 Morpho, 6 DigitalPersona U.are.U; the other types have no scanner
        /// wrapper here.
        /// </summary>
        public void SetFpDeviceType(int deviceType)
        {
            fpDeviceType = deviceType;
        }

        /// <summary>Captures a finger on the Morpho scanner: its ISO template in Base64.</summary>
        public string GetFpTemplateFromMarpho()
        {
            return GetFpTemplateFromMorpho()[0];
        }

        /// <summary>Encrypts the ISO template (Base64) as the PID for the holder of the RSA key (XML).</summary>
        public void GetEncryptedFPTemplate(string isoTemplate, string rsaPublicKeyXml)
        {
            EncryptPid(isoTemplate, rsaPublicKeyXml);
        }

        /// <summary>
        /// Encrypts the OTP as the PID for the server's certificate (cert/ifis_server.crt beside
        /// the program) and returns the encrypted PID.
        /// </summary>
        public string GetEncryptedOTP(string otp)
        {
            EncryptPid(otp, ServerCertificate().PublicKey.Key.ToXmlString(false));
            return encryptedPidBlock;
        }

        /// <summary>The session key of the last PID, encrypted with the server's RSA key.</summary>
        public string GetEncryptedSessionKey()
        {
            return encryptedSessionKey;
        }

        /// <summary>The SHA-256 hash of the last PID, encrypted with the session key (the HMAC).</summary>
        public string GetEncryptedPid()
        {
            return encryptedPidHash;
        }

        /// <summary>The last PID, encrypted with the session key.</summary>
        public string GetEncryptedPidBlock()
        {
            return encryptedPidBlock;
        }

        /// <summary>The certificate identifier: the server certificate's expiry date, yyyyMMdd.</summary>
        public string GetCi()
        {
            return Convert.ToDateTime(ServerCertificate().GetExpirationDateString()).ToString("yyyyMMdd");
        }

        private void EncryptPid(string pid, string rsaPublicKeyXml)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.ECB;
                encryptedSessionKey = Convert.ToBase64String(CryptographyHelper.RSAEncrypt(aes.Key, rsaPublicKeyXml));
                encryptedPidBlock = Convert.ToBase64String(Encrypt(aes, Encoding.UTF8.GetBytes(pid)));
                encryptedPidHash = Convert.ToBase64String(Encrypt(aes, CryptographyHelper.ComputeBinaryHash(pid, SHA256.Create())));
            }
        }

        private static byte[] Encrypt(Aes aes, byte[] data)
        {
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        private static X509Certificate2 ServerCertificate()
        {
            return new X509Certificate2(Path.Combine(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "cert"), "ifis_server.crt"));
        }
    }
}
